using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    /// <summary>The inspector values of the creation screens: drawing, photo, crop, mask.</summary>
    static void WireCreation()
    {
        StateDraw draw = Find<StateDraw>();
        FillScreen(draw.transform);
        // The toolbar along the bottom of the screen, where strokes do not paint.
        draw.gameObjects_exclude = new[] { Rect(draw.transform, "toolbar", new Vector2(0, -810), new Vector2(1080, 300)) };

        StateCropPhoto crop = Find<StateCropPhoto>();
        FillScreen(crop.transform);
        crop.dots = new RectTransform[8];
        for (int i = 0; i < crop.dots.Length; i++)
        {
            crop.dots[i] = Rect(crop.transform, "dot_" + i, Vector2.zero, new Vector2(60, 60));
            crop.dots[i].gameObject.AddComponent<Image>();
        }
        crop.lines = new RectTransform[4];
        for (int i = 0; i < crop.lines.Length; i++)
        {
            crop.lines[i] = Rect(crop.transform, "line_" + i, Vector2.zero, Vector2.one);
        }
        crop.buttonLeft.anchoredPosition = new Vector2(-400, -850);
        crop.buttonRight.anchoredPosition = new Vector2(400, -850);
        crop.buttonBack.anchoredPosition = new Vector2(-400, 850);
        crop.buttonOK.anchoredPosition = new Vector2(400, 850);

        StateMaskPhoto mask = Find<StateMaskPhoto>();
        FillScreen(mask.transform);
        mask.imageMask.sizeDelta = mask.imageMove.sizeDelta = new Vector2(1024, 1024);
        mask.imageMask.anchoredPosition = mask.imageMove.anchoredPosition = new Vector2(0, 100);
        mask.sliderZoom.minValue = 1f;
        mask.sliderZoom.maxValue = 2f;
        mask.sliderZoom.value = 1f;
    }

    /// <summary>A screen covers the whole canvas: its centre is the screen's centre.</summary>
    static void FillScreen(Transform screen)
    {
        RectTransform rect = (RectTransform)screen;
        rect.sizeDelta = new Vector2(Screen.width, Screen.height);
        rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
    }

    static RectTransform Rect(Transform parent, string name, Vector2 position, Vector2 size)
    {
        RectTransform rect = (RectTransform)new GameObject(name).transform;
        rect.SetParent(parent, false);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }
}
