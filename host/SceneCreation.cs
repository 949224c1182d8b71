using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    /// <summary>The inspector values of the creation screens: drawing, photo, crop, mask.</summary>
    static void WireCreation()
    {
        // The canvas is drawn through the game's camera, which sees the screens centred on it.
        Game game = Find<Game>();
        game.canvas.renderMode = RenderMode.ScreenSpaceCamera;
        game.canvas.worldCamera = game.myCamera;
        // The finger's motion between frames, which the crop, mask and drawing screens read.
        game.gameObject.AddComponent<InputInterface>();

        // The drawing screen covers the screen; strokes do not paint on its toolbar along the bottom.
        StateDraw draw = Find<StateDraw>();
        ((RectTransform)draw.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        draw.sizeSlider.minValue = 1f;
        draw.sizeSlider.maxValue = 20f;
        draw.sizeSlider.onValueChanged.AddListener(value => draw.OnSliderChangeStrokeSize());
        // The colour picker's red, green and blue sliders make its colour.
        DialogColorPicker picker = draw.dialogColorPicker;
        foreach (Slider slider in new[] { picker.sliderRed, picker.sliderGreen, picker.sliderBlue })
            slider.onValueChanged.AddListener(value => picker.OnSliderChange());
        draw.gameObjects_exclude = new[] { CreationRect(draw.transform, "toolbar", new Vector2(0, -810), new Vector2(1080, 300)) };

        // The preset buttons of the body editor show their shapes.
        StateCreateMonster create = Find<StateCreateMonster>();
        create.rawImageShapes = Children(create.transform, "rawImageShape", 3, t => t.gameObject.AddComponent<RawImage>());

        // A browse button shows its picture.
        StateTakePhoto take = Find<StateTakePhoto>();
        CreationRect(take.browseButtonPrefab.transform, "picture", Vector2.zero, new Vector2(200, 200)).gameObject.AddComponent<RawImage>();

        // The crop frame's eight handles (corners even, edge middles odd) and four lines; the buttons
        // in the screen's corners.
        StateCropPhoto crop = Find<StateCropPhoto>();
        Replace(ref crop.mainCamera, game.myCamera);
        crop.dots = new RectTransform[8];
        for (int i = 0; i < crop.dots.Length; i++)
        {
            crop.dots[i] = CreationRect(crop.transform, "dot_" + i, Vector2.zero, new Vector2(60, 60));
            crop.dots[i].gameObject.AddComponent<Image>();
        }
        crop.lines = new RectTransform[4];
        for (int i = 0; i < crop.lines.Length; i++)
        {
            crop.lines[i] = CreationRect(crop.transform, "line_" + i, Vector2.zero, Vector2.one);
        }
        crop.buttonLeft.anchoredPosition = new Vector2(-400, -850);
        crop.buttonRight.anchoredPosition = new Vector2(400, -850);
        crop.buttonBack.anchoredPosition = new Vector2(-400, 850);
        crop.buttonOK.anchoredPosition = new Vector2(400, 850);

        // The mask: the picture over the painted area; the zoom slider from 1 to 2.
        StateMaskPhoto mask = Find<StateMaskPhoto>();
        mask.imageMask.sizeDelta = mask.imageMove.sizeDelta = new Vector2(1024, 1024);
        mask.imageMask.anchoredPosition = mask.imageMove.anchoredPosition = new Vector2(0, 100);
        mask.sliderZoom.minValue = 1f;
        mask.sliderZoom.maxValue = 2f;
        mask.sliderZoom.onValueChanged.AddListener(value => mask.OnZoomChange());
        mask.sliderBrightness.onValueChanged.AddListener(value => mask.OnSliderChangeBrightness());
    }

    /// <summary>A new child of parent at that position and size.</summary>
    static RectTransform CreationRect(Transform parent, string name, Vector2 position, Vector2 size)
    {
        RectTransform rect = (RectTransform)new GameObject(name).transform;
        rect.SetParent(parent, false);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }
}
