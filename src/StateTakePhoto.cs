/*
 * Captures or chooses the source image for a monster and hands it to the crop state through
 * Scenario.instance.filenameOriginal, a path relative to Data.cacheDirectory. The live camera, an
 * online sample gallery and the device picker each end in that same hand-off. Init starts the
 * webcam, Update leaves the state if the feed stops, and Exit releases it. Photos are rotated to
 * portrait, and mirrored on one device model, before being saved as PNG.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class StateTakePhoto : StateProcess {
	const bool debug = false;

	WebCamTexture webcamTexture;
	public RawImage ecranWebCam;
	public ArianeZone arianeZone;
	bool reverseScreen;

	public GameObject browseDialog;
	public Transform browseContent;
	public Transform browseButton;
	public Button browseButtonPrefab;

	public override void Init()
	{
		// A scale of -1 on both axes turns the preview by 180 degrees; the same flag also switches
		// the pixel mapping in GetTexture2D.
		if(SystemInfo.deviceModel.Contains("LGE Nexus 5X")) {		// eg SystemInfo.deviceModel: "samsung SM-G930F" ; "Google Pixel"
			reverseScreen = true;
			ecranWebCam.transform.localScale = new Vector3(-1, -1, 1);
		}

		if(AndroidNativeInterface.instance.AutorizeCameraPermissions()) {
			WebCamDevice[] devices = WebCamTexture.devices;
			if(devices.Length > 0) {
				// The requested size is only a hint, so OnClickPhoto reads the real width and
				// height from the texture.
				webcamTexture = new WebCamTexture(1024, 1024);		// Square texture ( DYM standard)
				ecranWebCam.texture = webcamTexture;
				webcamTexture.Play();
			}
		}

		arianeZone.Refresh();

		browseDialog.SetActive(false);

		if(Tutorial.instance.IsAvailable(Tutorial.TUTORIAL_TYPE.BROWSE)) {
			HandMoveTo.Create(5f, browseButton.position + new Vector3(0, -0.3f, 0), "Browse online files");
		}
	}

	public void ReloadCamera ( ) {
		WebCamDevice[] devices = WebCamTexture.devices;
		if(devices.Length > 0) {
			webcamTexture = new WebCamTexture(1024, 1024);		// Square texture ( DYM standard)
			ecranWebCam.texture = webcamTexture;
			webcamTexture.Play();
		}
	}

	public void Update()
	{
		if(Input.GetButtonDown("Cancel")) {
			OnClickCancel();
		}

		// Android - when returning from Storage permission, your Webcamtexture has changed...
		if(webcamTexture != null && !webcamTexture.isPlaying) {
			// A texture that was created but no longer plays sends the user back to the creation
			// method choice.
			Debug.Log("Can't start camera");
			StateMachine.SetState(typeof(StateSelectCreationMethod));
		}
	}

	public override void Exit()
	{
		// Stopping releases the camera; the null check covers Init finding no device or no
		// permission.
		if(webcamTexture != null)
			webcamTexture.Stop();
		webcamTexture = null;
	}

	// Buttons

	public void OnClickBack() {
		StateMachine.SetState(typeof(StateSelectCreationMethod));
	}

	public void OnClickCancel() {
		DYM_Dialog.Send(Local.Get(	Scenario.instance.previousState == typeof(StateDetailMonster) ? "Cancel your edition?" : "Cancel your monster?"),
			DYM_Dialog.TYPE.YES_NO, delegate ( ){
				// Coming from the detail screen, the monster's body is reset and reloaded so the
				// abandoned edit is discarded.
				if(Scenario.instance.previousState == typeof(StateDetailMonster)) {
					Scenario.instance.monster.body.Reset();
					Scenario.instance.monster.Load();
				}
				StateMachine.SetState(Scenario.instance.previousState, Scenario.instance.monster);
				// Clear runs after SetState has already received the monster reference.
				Scenario.instance.Clear();
			}
		);
	}

	public void OnClickPhoto() {
		if(webcamTexture == null) {
			DYM_Dialog.Send("Oups! No camera detected!");
			return;
		}

		Texture2D texture = GetTexture2D(
			webcamTexture.GetPixels32(),
			webcamTexture.width,
			webcamTexture.height,
			reverseScreen
		);

		byte[] pngData = texture.EncodeToPNG();
		Destroy(texture);
		// Each capture overwrites the same cache file.
		string filename = "photo.png";

		BinaryWriter binary = new BinaryWriter(new FileStream(Data.cacheDirectory + filename, FileMode.Create));
		binary.Write(pngData);
		binary.Close();

		Scenario.instance.filenameOriginal = filename;
		StateMachine.SetState(typeof(StateCropPhoto));
	}

	static Texture2D GetTexture2D(Color32[] pixels, int previousWidth, int previousHeight, bool reversed) {
		// Width and height swap because the image is turned to portrait. Example: a 4x3 feed gives
		// a 3x4 texture.
		int width = previousHeight;

		// flip and turn to portrait mode
		int height = previousWidth;
		Texture2D texture = new Texture2D(width, height);

		if(reversed) {
			Color32[] newPixels = new Color32[width * height];
			for(int x = 0; x < width; ++x) {
				for(int y = 0; y < height; ++y) {
					// Mirrored mapping: destination (width-1-x, y) takes source column y of row x,
					// so with width 3 destination (2,0) takes source pixel 0.
					newPixels[width - x - 1 + y * width] = pixels[y + x * height];
				}
			}
			texture.SetPixels32(newPixels);
		} else {
			Color32[] newPixels = new Color32[width * height];
			for(int x = 0; x < width; ++x) {
				for(int y = 0; y < height; ++y) {
					// Destination (x, y) takes source column height-1-y of row x; with height 4,
					// destination (0,0) takes source pixel 3.
					newPixels[x + y * width] = pixels[height - y - 1 + x * height];
				}
			}
			texture.SetPixels32(newPixels);
		}

		texture.Apply();
		return texture;
	}

	void OnLoad (string filename)
	{
		Scenario.instance.filenameOriginal = filename;


		// On re-enregistre l'image en local, sous forme de PNG.
		if(File.Exists(Data.cacheDirectory+"samples/" + filename)) {
			// The sample file is rewritten only when one of that name already exists, using the
			// Resources texture of the same name re-encoded as PNG.
			Texture2D texture = Resources.Load<Texture2D>(filename);
			byte[] pngData = texture.EncodeToPNG();
			BinaryWriter binary = new BinaryWriter(new FileStream(Data.cacheDirectory+"samples/" + filename, FileMode.Create));
			binary.Write(pngData);
			binary.Close();
		}

		StateMachine.SetState(typeof(StateCropPhoto));
	}

	public void OnClickOnline () {
		browseDialog.SetActive(true);
		Tutorial.instance.Use(Tutorial.TUTORIAL_TYPE.BROWSE);
		StartCoroutine(BrowseOnline());
	}

	public IEnumerator BrowseOnline () {
		if(!Directory.Exists(Data.cacheDirectory+"samples"))
			Directory.CreateDirectory(Data.cacheDirectory+"samples");

		// Old buttons are destroyed so repeated openings do not stack duplicates.
		foreach(Transform t in browseContent) {
			Destroy(t.gameObject);
		}

		string skeletonFilename = Data.cacheDirectory+"samples/skeleton.png";
		// The skeleton preset is copied out of Resources once, so it can be loaded from disk like
		// any other sample.
		if(!File.Exists(skeletonFilename)) {
			Texture2D skeletonTexture = Resources.Load("skeleton") as Texture2D;
			File.WriteAllBytes(skeletonFilename, skeletonTexture.EncodeToPNG());
		}

		AddBrowseButton("skeleton.png");
		// While the skeleton tutorial is pending, only the preset is shown and the online listing
		// is not fetched.
		if(Tutorial.instance.IsAvailable(Tutorial.TUTORIAL_TYPE.SKELETON)) {
			HandMoveTo.Create(2f, browseDialog.transform.position + new Vector3(-1.8f, 0.35f, 0), "Select the preset");
		} else {
			
		// Parcours un répertoire HTTP et recherch <a href="qqchose.png">
		WWW www = new WWW("http://www.sample-images.example/samples/");
		yield return www;
		if(www.error != null) {
			Debug.Log("No Internet?");
			// Without a response, the dialog keeps only the skeleton button.
			yield break;
		}

		// Récupère la liste des fichiers PNG déjà en local
		System.Collections.Generic.IEnumerable<string> enumerableList = Directory.EnumerateFiles(Data.cacheDirectory+"samples/", "*.png");
		System.Collections.Generic.List<string> filesList = new System.Collections.Generic.List<string>(enumerableList);
		int lenPath = (Data.cacheDirectory + "samples/").Length;

		// Ajoute des bouttons pour les fichiers déjà en local
		foreach(string filename in filesList) {
			// The equality compares full paths.
			if(filename.Equals(skeletonFilename)) continue;
			AddBrowseButton(filename.Substring(lenPath));
		}

		string source = www.text;
		System.Collections.Generic.List<string> filenames = new System.Collections.Generic.List<string>();
		while(true) {		// Horrible mais la seule solution dans Unity?
			int closeCaret = source.IndexOf(".png<", 0);		// fileName.png</a>
			if(closeCaret >= 0) {
				int prevOpenCaret = source.LastIndexOf(">", closeCaret);		// <a href=="XXXX.png</a>
				if(prevOpenCaret >= 0) {
					// The substring runs from just after the '>' through ".png". Example: '>' at
					// 10 and ".png<" at 14 give start 11 and length 7, the seven characters of
					// "cat.png".
					string filename = source.Substring(prevOpenCaret+1, closeCaret-prevOpenCaret+3);
					filenames.Add(filename);
					// Cutting three characters past the match moves the next search beyond this
					// link.
					source = source.Substring(closeCaret+3);

					// Vérifie que le fichier n'est pas déjà en local
					string localFilename = Data.cacheDirectory+"samples/" + filename;

					// Files already in the cache got their button above, so only missing ones are
					// downloaded, each getting a button once its download succeeds.
					if(!filesList.Contains(localFilename)) {
						DownloadService.instance.RequestDownload("http://www.sample-images.example/samples/"+filename, localFilename, delegate ( bool success ) {
							if(success) AddBrowseButton(filename);
						});
					}
					continue;
				}
			}
			break;
		}
		
		}
	}

	Transform AddBrowseButton (string filename) {
		Button button = Instantiate(browseButtonPrefab, browseContent);
		// The listener captures this filename and passes it with the "samples/" prefix, relative
		// to the cache directory.
		button.onClick.AddListener(delegate() {
			Tutorial.instance.Use(Tutorial.TUTORIAL_TYPE.SKELETON);
			browseDialog.SetActive(false);
			OnPickImage("samples/"+filename);
		});
		RawImage img = button.GetComponentInChildren<RawImage>();
		img.texture = Utility.LoadImage(Data.cacheDirectory+"samples/"+filename);
		return img.transform;
	}

	public void OnPickImage(string filename) {
		Scenario.instance.filenameOriginal = filename;
		StateMachine.SetState(typeof(StateCropPhoto));
	}

	public void OnClickBrowse() {
		// Browsing opens only if the storage permission check returns true.
		if(AndroidNativeInterface.instance.AutorizeStoragePermissions()) {
			Browse();
		}
	}

	void Browse() {
		AndroidNativeInterface.instance.PickImage();
	}

	/// <summary>
	/// Result from the native image picker.
	/// </summary>
	public void OnGetFilename ( bool success, string filename ) {
		if(!success) return;

		// Move the file personnal file system...
		int lastSep = filename.LastIndexOfAny(new char[] { '\\', '/' });
		// Either separator kind is stripped; with no separator lastSep is -1 and the whole name is
		// kept.
		string cleanFilename = filename.Substring(lastSep+1);
		// An existing cached file with the same name is reused rather than overwritten.
		if(!File.Exists(Data.cacheDirectory + cleanFilename))
			File.Copy(filename, Data.cacheDirectory + cleanFilename);

		OnPickImage(cleanFilename);
	}
}
