/*
 * Turns a cropped photo into a black-and-white mask, lets the user correct it by panning, zooming
 * and painting, and then saves the photo with the mask as its alpha. Init loads the cropped image
 * into croppedTexture, and ShowImage thresholds every pixel into finalTexture through
 * IsScanColorOK. Brightness slider changes set a timer, and Update rebuilds the mask once it
 * expires. Brush strokes go through DrawLine and DrawPointInLine into finalTexture, and
 * FixedUpdate uploads them. OnClickGO copies the mask into croppedTexture's alpha, writes
 * final.png and moves on to StateSkinning.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class StateMaskPhoto : StateProcess
{
	private const bool debug = false;

	/// <summary>
	/// Read by IsScanColorOK only in the ADD and REMOVE hue modes.
	/// </summary>
	public static float threshold_hue;

	/// <summary>
	/// Static, so the last chosen threshold outlives this state, and Init puts it back on the
	/// slider.
	/// </summary>
	public static float threshold_brightness = DEFAULT_BRIGHTNESS;

	private const float DEFAULT_BRIGHTNESS = 0.5f;

	public RawImage rawImage;

	public RawImage rawImageOriginal;

	public Slider sliderBrightness;

	public Text textSliderBrightness;

	public Image imageBrushAdd;

	public Image imageBrushRemove;

	public Image imageBrushRestore;

	public RectTransform imageMove;

	/// <summary>
	/// Screen rectangle of the pannable image. It is refreshed after every translate or scale
	/// because touch-to-texel mapping in Update depends on it.
	/// </summary>
	private Rect screenMove;

	public Slider sliderZoom;

	/// <summary>
	/// NORMAL makes a drag pan the image; the other modes make a drag paint into the mask.
	/// </summary>
	private enum BRUSH_MODE
	{
		NORMAL,
		ADD,
		REMOVE,
		RESTORE,
		COUNT
	}

	private float timer = -1f;

	private const float DELAY = 0.5f;


	/// <summary>
	/// The source photo loaded in Init. OnClickGO overwrites its alpha in place before encoding it.
	/// </summary>
	private Texture2D croppedTexture;

	/// <summary>
	/// The mask, where white pixels become transparent and black pixels are kept. It is created
	/// once in ShowImage and reused by later rebuilds.
	/// </summary>
	private Texture2D finalTexture;

	public Transform handleSliderBrightness;

	public RectTransform imageMask;

	/// <summary>
	/// Fixed viewport rectangle; touches outside it neither paint nor pan.
	/// </summary>
	private Rect screenMask;

	/// <summary>
	/// Set by painting and cleared in FixedUpdate, so Apply runs at most once per fixed step
	/// instead of once per stroke segment.
	/// </summary>
	private bool needChange;

	/// <summary>
	/// -1 means no previous stroke point; the first touch frame only records its position.
	/// </summary>
	private int prev_x;

	private int prev_y;

	private StateMaskPhoto.BRUSH_MODE brushMode;

	public enum HUE_MODE
	{
		UNACTIVE,
		ADD,
		REMOVE,
		COUNT
	}

	public static StateMaskPhoto.HUE_MODE hueMode;

	public ArianeZone arianeZone;

	public override void Init()
	{
		// Falls back to the last saved final image. Pixels that an earlier pass made transparent
		// (alpha below 0.5) then come out white in the mask again.
		Scenario.instance.filenameCropped = (Scenario.instance.filenameCropped ?? Scenario.instance.filenameFinal);
		if (Scenario.instance.filenameCropped == null)
		{
			Debug.LogError("No filenameCropped");
			StateMachine.SetState(typeof(StateMenu));
		}
		else
		{
			this.croppedTexture = Utility.LoadImage(Data.cacheDirectory + Scenario.instance.filenameCropped);
			if (this.croppedTexture == null)
			{
				StateMachine.SetState(typeof(StateMenu));
			}
			else
			{
				this.rawImageOriginal.texture = this.croppedTexture;
				this.timer = -1f;
				this.ShowImage();
				this.sliderBrightness.value = StateMaskPhoto.threshold_brightness;
				this.Refresh();
				this.arianeZone.Refresh();
				// Both rectangles are cached here, and Update needs them before any touch is
				// handled.
				this.screenMask = Utility.GetScreenRect(this.imageMask);
				this.screenMove = Utility.GetScreenRect(this.imageMove);
				if (Tutorial.instance.IsAvailable(Tutorial.TUTORIAL_TYPE.BRIGHTNESS))
				{
					Vector3 start = this.handleSliderBrightness.position;
					// The hint hand points toward the middle of the slider: right when the
					// threshold is 0.5 or less, left otherwise.
					Vector3 target = this.handleSliderBrightness.position + ((StateMaskPhoto.threshold_brightness <= 0.5f) ? Vector3.right : Vector3.left);
					HandMoveTo.Create(-1f, start, target, "Modify brightness");
				}
			}
		}
	}

	public void Update()
	{
		if (Input.GetButtonDown("Cancel"))
		{
			this.OnClickCancel();
		}
		// Debounce for the brightness slider. OnSliderChange sets the timer DELAY (0.5 s) ahead,
		// and -1 means no rebuild is pending.
		if (this.timer > 0f && this.timer < Time.time)
		{
			this.ShowImage();
		}
		// Drags paint while a brush is active and pan the image otherwise.
		if (this.brushMode != StateMaskPhoto.BRUSH_MODE.NORMAL)
		{
			Color brushColor;
			switch (this.brushMode)
			{
			case StateMaskPhoto.BRUSH_MODE.ADD:
				// ADD paints black (kept) and REMOVE paints white (transparent). RESTORE ignores
				// this colour because DrawPointInLine recomputes each pixel from the photo.
				brushColor = Color.black;
				break;
			case StateMaskPhoto.BRUSH_MODE.REMOVE:
				brushColor = Color.white;
				break;
			case StateMaskPhoto.BRUSH_MODE.RESTORE:
				brushColor = Color.black;
				break;
			default:
				brushColor = Color.green;
				break;
			}
			if (InputInterface.Clic())
			{
				if (this.screenMask.Contains(InputInterface.position()))
				{
					Vector3 touch = InputInterface.position();
					Vector2 texel;
					// Example: screenMove.x=100, width=500, texture width 1000, touch x=350 gives
					// (250/500)*1000 = texel 500.
					texel.x = (touch.x - this.screenMove.x) / this.screenMove.width * this.finalTexture.width;
					texel.y = (touch.y - this.screenMove.y) / this.screenMove.height * this.finalTexture.height;
					int x = (int)texel.x;
					int y = (int)texel.y;
					// Segments are drawn only from the second frame of a stroke onward.
					if (this.prev_x != -1)
					{
						this.DrawLine(this.finalTexture, x, y, this.prev_x, this.prev_y, brushColor);
						this.needChange = true;
					}
					this.prev_x = x;
					this.prev_y = y;
				}
			}
			else
			{
				this.prev_x = -1;
			}
		}
		else if (InputInterface.Clic())
		{
			if (this.screenMask.Contains(InputInterface.position()))
			{
				// Drag delta is scaled by the same 1/190 factor that Remap uses, and Remap then
				// pulls the image back over the viewport.
				Vector2 delta = InputInterface.deltaPosition() / 190f;
				this.imageMove.Translate(delta);
				this.screenMove = Utility.GetScreenRect(this.imageMove);
				this.Remap();
			}
		}
		else
		{
			this.prev_x = -1;
		}
	}

	public void Remap()
	{
		// Moves the image back so it covers screenMask on every side. Example: screenMove.xMin=120
		// and screenMask.xMin=100 give shift.x = -20/190.
		Vector2 shift = Vector2.zero;
		if (this.screenMove.xMin > this.screenMask.xMin)
		{
			shift.x += (this.screenMask.xMin - this.screenMove.xMin) / 190f;
		}
		if (this.screenMove.xMax < this.screenMask.xMax)
		{
			shift.x += (this.screenMask.xMax - this.screenMove.xMax) / 190f;
		}
		if (this.screenMove.yMin > this.screenMask.yMin)
		{
			shift.y += (this.screenMask.yMin - this.screenMove.yMin) / 190f;
		}
		if (this.screenMove.yMax < this.screenMask.yMax)
		{
			shift.y += (this.screenMask.yMax - this.screenMove.yMax) / 190f;
		}
		this.imageMove.Translate(shift);
		this.screenMove = Utility.GetScreenRect(this.imageMove);
	}

	public void Refresh()
	{
		// The active brush button turns red and the others turn brown.
		this.imageBrushAdd.color = ((this.brushMode == StateMaskPhoto.BRUSH_MODE.ADD) ? Color.red : Game.instance.brown);
		this.imageBrushRemove.color = ((this.brushMode == StateMaskPhoto.BRUSH_MODE.REMOVE) ? Color.red : Game.instance.brown);
		this.imageBrushRestore.color = ((this.brushMode == StateMaskPhoto.BRUSH_MODE.RESTORE) ? Color.red : Game.instance.brown);
	}

	public void FixedUpdate()
	{
		if (this.needChange)
		{
			this.finalTexture.Apply();
			this.needChange = false;
		}
	}

	private void ShowImage()
	{
		// Rebuilds the whole mask from the photo, which discards any brush strokes. GetPixels is
		// row-major, so pixel (i, j) is at i + j*width.
		int width = this.croppedTexture.width;
		int height = this.croppedTexture.height;
		Color[] pixels = this.croppedTexture.GetPixels();
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				PW_Color color = new PW_Color(pixels[i + j * width]);
				if (StateMaskPhoto.IsScanColorOK(color))
				{
					pixels[i + j * width] = Color.white;
				}
				else
				{
					pixels[i + j * width] = Color.black;
				}
			}
		}
		// The dimensions come from croppedTexture, which does not change while this state is
		// active.
		if (this.finalTexture == null)
		{
			this.finalTexture = new Texture2D(width, height);
		}
		this.finalTexture.SetPixels(pixels);
		this.finalTexture.Apply();
		this.rawImage.texture = this.finalTexture;
		this.timer = -1f;
	}

	public override void Exit()
	{
	}

	public void OnClickBack()
	{
		StateMachine.SetState(typeof(StateCropPhoto));
	}

	public void OnClickCancel()
	{
		// The prompt depends on whether the flow began in StateDetailMonster. On confirm it
		// reloads that monster, returns to the starting state and clears the scenario.
		DYM_Dialog.Send((Scenario.instance.previousState != typeof(StateDetailMonster)) ? Local.Get("Cancel your monster?") : Local.Get("Cancel your edition?"), DYM_Dialog.TYPE.YES_NO, delegate()
		{
			if (Scenario.instance.previousState == typeof(StateDetailMonster))
			{
				Scenario.instance.monster.body.Reset();
				Scenario.instance.monster.Load();
			}
			StateMachine.SetState(Scenario.instance.previousState, Scenario.instance.monster);
			Scenario.instance.Clear();
		});
	}

	public void OnClickDefault()
	{
		this.sliderBrightness.value = StateMaskPhoto.DEFAULT_BRIGHTNESS;
	}

	public void OnClickGO()
	{
		// Both arrays have the same length because finalTexture was created at croppedTexture's
		// size. White or low-alpha mask pixels give alpha 0, and all others give alpha 1.
		Color[] pixels = this.croppedTexture.GetPixels();
		Color[] maskPixels = this.finalTexture.GetPixels();
		for (int i = 0; i < pixels.Length; i++)
		{
			if (maskPixels[i] == Color.white || maskPixels[i].a < 0.5f)
			{
				pixels[i].a = 0f;
			}
			else
			{
				pixels[i].a = 1f;
			}
		}
		this.croppedTexture.SetPixels(pixels);
		this.croppedTexture.Apply();
		byte[] bytes = ImageConversion.EncodeToPNG(this.croppedTexture);
		Scenario.instance.filenameFinal = "final.png";
		// Removes any earlier final.png before writing the new one to the cache.
		File.Delete(Data.cacheDirectory + Scenario.instance.filenameFinal);
		File.WriteAllBytes(Data.cacheDirectory + Scenario.instance.filenameFinal, bytes);
		if (Scenario.instance.monster != null)
		{
			// The monster's cached body is dropped and its body reset, so skinning starts from the
			// new image.
			Scenario.instance.monster.RemoveBodyCache();
			DYM_Body body = Scenario.instance.monster.body;
			if (body != null)
			{
				body.Reset();
			}
		}
		StateMachine.SetState(typeof(StateSkinning));
	}

	public void OnSliderChangeBrightness()
	{
		// Shows the slider position as a share of its range, so range 0..1 at 0.35 reads "35%".
		this.textSliderBrightness.text = Mathf.InverseLerp(this.sliderBrightness.minValue, this.sliderBrightness.maxValue, this.sliderBrightness.value).ToString("0%");
		this.OnSliderChange();
	}

	private void OnSliderChange()
	{
		// Any brightness change leaves brush mode, so the next drag pans.
		this.SetMode(StateMaskPhoto.BRUSH_MODE.NORMAL);
		// Schedules a rebuild only when the value actually changed; otherwise any pending one is
		// cancelled.
		if (StateMaskPhoto.threshold_brightness != this.sliderBrightness.value)
		{
			this.timer = Time.time + StateMaskPhoto.DELAY;
			StateMaskPhoto.threshold_brightness = this.sliderBrightness.value;
		}
		else
		{
			this.timer = -1f;
		}
	}

	private void SetMode(StateMaskPhoto.BRUSH_MODE mode)
	{
		this.brushMode = mode;
		this.Refresh();
	}

	public void OnClickDownOriginal()
	{
		// Toggles the displayed texture between the photo and the mask.
		if (this.rawImage.texture == this.croppedTexture)
		{
			this.rawImage.texture = this.finalTexture;
		}
		else
		{
			this.rawImage.texture = this.croppedTexture;
		}
	}

	public void OnClickBrushAdd()
	{
		// Pressing the active brush button again returns to NORMAL.
		if (this.brushMode != StateMaskPhoto.BRUSH_MODE.ADD)
		{
			this.SetMode(StateMaskPhoto.BRUSH_MODE.ADD);
		}
		else
		{
			this.SetMode(StateMaskPhoto.BRUSH_MODE.NORMAL);
		}
	}

	public void OnClickBrushRemove()
	{
		if (this.brushMode != StateMaskPhoto.BRUSH_MODE.REMOVE)
		{
			this.SetMode(StateMaskPhoto.BRUSH_MODE.REMOVE);
		}
		else
		{
			this.SetMode(StateMaskPhoto.BRUSH_MODE.NORMAL);
		}
	}

	public void OnClickBrushRestore()
	{
		if (this.brushMode != StateMaskPhoto.BRUSH_MODE.RESTORE)
		{
			this.SetMode(StateMaskPhoto.BRUSH_MODE.RESTORE);
		}
		else
		{
			this.SetMode(StateMaskPhoto.BRUSH_MODE.NORMAL);
		}
	}

	/// <summary>
	/// True means the pixel becomes white, that is transparent. Alpha below 0.5 counts in every
	/// mode. UNACTIVE needs L above threshold_brightness, ADD also accepts h within 0.2 of
	/// threshold_hue, and REMOVE needs both h further than 0.2 from threshold_hue and L above the
	/// threshold. For example, with a threshold of 0.5, L=0.7 passes in UNACTIVE. Any other mode
	/// returns false.
	/// </summary>
	public static bool IsScanColorOK(PW_Color color)
	{
		switch (StateMaskPhoto.hueMode)
		{
		case StateMaskPhoto.HUE_MODE.UNACTIVE:
			return color.L > StateMaskPhoto.threshold_brightness || color.a < 0.5f;
		case StateMaskPhoto.HUE_MODE.ADD:
			return Mathf.Abs(color.h - StateMaskPhoto.threshold_hue) < 0.2f || color.L > StateMaskPhoto.threshold_brightness || color.a < 0.5f;
		case StateMaskPhoto.HUE_MODE.REMOVE:
			return (Mathf.Abs(color.h - StateMaskPhoto.threshold_hue) > 0.2f && color.L > StateMaskPhoto.threshold_brightness) || color.a < 0.5f;
		default:
			return false;
		}
	}

	/// <summary>
	/// Integer line stepping with doubled deltas that stamps a square brush at each step. Each call
	/// stamps its start point, which is the newest touch point; the previous point was stamped by
	/// the previous call. The loop stops one step short of x1,y1.
	/// </summary>
	private void DrawLine(Texture2D texture, int x0, int y0, int x1, int y1, Color color)
	{
		int dy = y1 - y0;
		int dx = x1 - x0;
		int stepX;
		int stepY;
		if (dy < 0)
		{
			dy = -dy;
			stepY = -1;
		}
		else
		{
			stepY = 1;
		}
		if (dx < 0)
		{
			dx = -dx;
			stepX = -1;
		}
		else
		{
			stepX = 1;
		}
		dy <<= 1;
		dx <<= 1;
		float error = 0f;
		// Half-width of the brush square shrinks as zoom grows, so it stays about the same size on
		// screen: zoom 1 gives 16 and zoom 3 gives 6.
		int sizePoint = (int)(21f - 5f * this.sliderZoom.value);
		this.DrawPointInLine(texture, x0, y0, color, sizePoint);
		// Steps along the longer axis so no gaps appear along it.
		if (dx > dy)
		{
			error = dy - (dx >> 1);
			while (Mathf.Abs(x0 - x1) > 1)
			{
				if (error >= 0f)
				{
					y0 += stepY;
					error -= dx;
				}
				x0 += stepX;
				error += dy;
				this.DrawPointInLine(texture, x0, y0, color, sizePoint);
			}
		}
		else
		{
			error = dx - (dy >> 1);
			while (Mathf.Abs(y0 - y1) > 1)
			{
				if (error >= 0f)
				{
					x0 += stepX;
					error -= dy;
				}
				y0 += stepY;
				error += dx;
				this.DrawPointInLine(texture, x0, y0, color, sizePoint);
			}
		}
	}

	public void OnZoomChange()
	{
		// After rescaling, the screen rectangle is refreshed and Remap re-clamps the image;
		// painting is switched off.
		this.imageMove.transform.localScale = Vector3.one * this.sliderZoom.value;
		this.screenMove = Utility.GetScreenRect(this.imageMove);
		this.Remap();
		this.SetMode(StateMaskPhoto.BRUSH_MODE.NORMAL);
	}

	private void DrawPointInLine(Texture2D texture, int x0, int y0, Color color, int sizePoint)
	{
		// Covers x0-size to x0+size-1 on each axis, clipped to the texture. RESTORE re-thresholds
		// those photo pixels with the current settings, which undoes strokes there.
		for (int i = Mathf.Max(0, x0 - sizePoint); i < Mathf.Min(texture.width, x0 + sizePoint); i++)
		{
			for (int j = Mathf.Max(0, y0 - sizePoint); j < Mathf.Min(texture.height, y0 + sizePoint); j++)
			{
				if (this.brushMode == StateMaskPhoto.BRUSH_MODE.RESTORE)
				{
					PW_Color photoColor = new PW_Color(this.croppedTexture.GetPixel(i, j));
					if (StateMaskPhoto.IsScanColorOK(photoColor))
					{
						texture.SetPixel(i, j, Color.white);
					}
					else
					{
						texture.SetPixel(i, j, Color.black);
					}
				}
				else
				{
					texture.SetPixel(i, j, color);
				}
			}
		}
	}
}
