using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Last screen of the photo creation: final.png (the photo with the mask in its alpha) becomes
/// the monster's FULL_BODY member, skinned on a skeleton whose joints are found in the opaque
/// region. OK saves the monster and shows it in its detail screen.
/// </summary>
public class StateSkinning : StateProcess
{
	private const bool debug = false;

	public RawImage rawImage;

	public Transform monsterPosition;

	public InputField inputFieldName;

	// Joints in texture pixels, in the order of Animate's FULL_BODY bones: hips, chest, head,
	// left hand, right hand, left foot, right foot.
	[HideInInspector]
	public Vector2[] joints;

	private DYM_Monster monster;

	private GameObject monsterObject;

	private bool generated;

	public override void Init()
	{
		BackgroundService.instance.SetBackground(0, 0.6f, 2f);
		this.generated = false;
		this.monster = StateCreateMonster.GetScenarioMonster();
		string finalFilename = Data.cacheDirectory + Scenario.instance.filenameFinal;
		Texture2D texture = Utility.LoadImage(finalFilename);
		if (texture == null)
		{
			StateMachine.SetState(typeof(StateMaskPhoto));
			return;
		}
		this.rawImage.texture = texture;
		this.inputFieldName.text = this.monster.name;
		this.joints = FindJoints(texture);

		if (!Directory.Exists(Data.cacheDirectory + this.monster.id))
		{
			Directory.CreateDirectory(Data.cacheDirectory + this.monster.id);
		}
		this.monster.body.Reset();
		DYM_Member member = this.monster.body.CreateMember(MEMBERS_TYPE.FULL_BODY);
		File.Copy(finalFilename, member.GetTextureFilename(), true);
		this.monster.avatar = null;

		this.monsterObject = new GameObject("Skinning" + this.monster.id);
		this.monsterObject.transform.SetParent(this.monsterPosition, false);
		Animate animate = this.monsterObject.AddComponent<Animate>();
		// A mask that kept nothing gives no mesh: there is no monster in the picture.
		this.generated = member.Generate(animate, this) && member.mesh.subMeshList.Count > 0;
		if (!this.generated)
		{
			DYM_Dialog.Send(Local.Get("Cannot make a monster of this picture."), DYM_Dialog.TYPE.MESSAGE);
		}
	}

	public override void Exit()
	{
		if (this.monsterObject != null)
		{
			UnityEngine.Object.Destroy(this.monsterObject);
		}
		this.monsterObject = null;
	}

	/// <summary>
	/// The head at the top of the opaque box, the chest and hips below it on its middle line, the
	/// hands at the opaque pixels farthest left and right above the hips, the feet at the lowest
	/// opaque pixels of each half.
	/// </summary>
	private static Vector2[] FindJoints(Texture2D texture)
	{
		int width = texture.width;
		int height = texture.height;
		Color32[] pixels = texture.GetPixels32();
		int minX = width, maxX = -1, minY = height, maxY = -1;
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				if (pixels[x + y * width].a > 127)
				{
					minX = Mathf.Min(minX, x);
					maxX = Mathf.Max(maxX, x);
					minY = Mathf.Min(minY, y);
					maxY = Mathf.Max(maxY, y);
				}
			}
		}
		if (maxX < 0)
		{
			minX = 0; maxX = width - 1; minY = 0; maxY = height - 1;
		}
		float cx = (minX + maxX) * 0.5f;
		float h = maxY - minY;
		Vector2 hips = new Vector2(cx, minY + 0.45f * h);
		Vector2 handL = new Vector2(maxX + 1, 0);
		Vector2 handR = new Vector2(minX - 1, 0);
		Vector2 footL = new Vector2(minX, minY);
		Vector2 footR = new Vector2(maxX, minY);
		bool foundFootL = false, foundFootR = false;
		for (int y = minY; y <= maxY; y++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				if (pixels[x + y * width].a <= 127)
					continue;
				if (y >= hips.y && x < handL.x) handL = new Vector2(x, y);
				if (y >= hips.y && x > handR.x) handR = new Vector2(x, y);
				if (!foundFootL && x < cx) { footL = new Vector2(x, y); foundFootL = true; }
				if (!foundFootR && x >= cx) { footR = new Vector2(x, y); foundFootR = true; }
			}
		}
		if (debug)
			Debug.Log("FindJoints: box " + minX + "," + minY + " " + maxX + "," + maxY);
		return new Vector2[]
		{
			hips,
			new Vector2(cx, minY + 0.7f * h),
			new Vector2(cx, minY + 0.9f * h),
			handL,
			handR,
			footL,
			footR
		};
	}

	public void OnClickOK()
	{
		if (this.generated)
		{
			StateCreateMonster.SaveMonster(this.monster, this.inputFieldName.text);
		}
	}

	public void OnClickBack()
	{
		StateMachine.SetState(typeof(StateMaskPhoto));
	}

	public void Update()
	{
		if (Input.GetButtonDown("Cancel"))
		{
			this.OnClickBack();
		}
	}
}
