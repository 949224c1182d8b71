/*
 * Keeps one current colour, set by Set, a palette entry or the sliders; Show copies it to the
 * sliders and swatch, and Apply hands it to the callback. Set shows the starting colour without
 * calling back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colour picker of StateDraw: a palette and red, green and blue sliders. Each change is shown and
/// handed to the callback given by Set.
/// </summary>
public class DialogColorPicker : MonoBehaviour
{
	public Color[] palette = new Color[]
	{
		Color.black, Color.white, Color.grey, Color.red, new Color(1f, 0.5f, 0f), Color.yellow,
		Color.green, Color.cyan, Color.blue, Color.magenta, new Color(0.5f, 0.25f, 0f), new Color(1f, 0.75f, 0.8f)
	};

	public Slider sliderRed;

	public Slider sliderGreen;

	public Slider sliderBlue;

	public Image imageColor;

	private Color color;

	private Action<Color> callback;

	public void Set(Color color, Action<Color> callback)
	{
		this.callback = callback;
		this.Show(color);
	}

	public void OnClick_Palette(int index)
	{
		// An index outside the palette is ignored, so neither the colour nor the callback changes.
		if (index < 0 || index >= this.palette.Length)
		{
			return;
		}
		this.Show(this.palette[index]);
		this.Apply();
	}

	public void OnSliderChange()
	{
		// Alpha is always 1 here, so an alpha given to Set is lost once a slider moves.
		this.color = new Color(this.sliderRed.value, this.sliderGreen.value, this.sliderBlue.value, 1f);
		this.imageColor.color = this.color;
		this.Apply();
	}

	private void Show(Color color)
	{
		this.color = color;
		this.sliderRed.value = color.r;
		this.sliderGreen.value = color.g;
		this.sliderBlue.value = color.b;
		this.imageColor.color = color;
	}

	private void Apply()
	{
		// Before Set, no callback is held, so changes are only shown.
		if (this.callback != null)
		{
			this.callback(this.color);
		}
	}
}
