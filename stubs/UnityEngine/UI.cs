// Stand-in for UnityEngine.UI: Graphic, MaskableGraphic, Text, Image, RawImage, Selectable, Button, Slider,
// InputField and ContentSizeFitter as plain components holding their fields; nothing is drawn.
// GridLayoutGroup is the only layout computed, and ScrollRect the only drag.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;

        [SerializeField] float m_FillAmount = 1f;

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Stand-in feed: the player presses the button (the host's click on a listener-wired button).</summary>
        public void Press() { if (interactable) onClick.Invoke(); }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue = 0f;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }

        // Clamped to [minValue, maxValue]; a change is sent to onValueChanged.
        public float value { get { return m_Value; } set { Set(value); } }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    // A finger that goes down inside the view, while the scroll view is on, drags the content up and
    // down with it; the content's top stays at or above the view's top, and its lowest child's bottom
    // at or below the view's bottom when the list is taller than the view.
    public class ScrollRect : MonoBehaviour
    {
        public bool vertical = true;
        public Vector2 velocity;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }

        bool dragging;
        float lastY;

        void LateUpdate()
        {
            if (content == null || viewport == null) return;
            float move = 0f;
            if (Input.touchCount == 0 || Input.touches[0].phase == TouchPhase.Ended) dragging = false;
            else
            {
                Touch touch = Input.touches[0];
                float y = Camera.main.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, 0f)).y;
                if (touch.phase == TouchPhase.Began) dragging = vertical && RectTransformUtility.RectangleContainsScreenPoint(viewport, touch.position, Camera.main);
                else if (dragging) move = y - lastY;
                lastY = y;
            }

            var corners = new Vector3[4];
            viewport.GetWorldCorners(corners);
            float viewBottom = corners[0].y, viewTop = corners[1].y;
            content.GetWorldCorners(corners);
            float top = corners[1].y, bottom = top;
            foreach (RectTransform child in content)
            {
                if (!child.gameObject.activeSelf) continue;
                child.GetWorldCorners(corners);
                bottom = Math.Min(bottom, corners[0].y);
            }
            move = Math.Min(move, Math.Max(viewTop - top, viewBottom - bottom));
            move = Math.Max(move, viewTop - top);
            if (move != 0f) content.position = content.position + new Vector3(0f, move, 0f);
        }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
    }

    // Each frame, before it is drawn, sets its active children to its cell size in rows from its
    // upper left corner, as many a row as its width holds; children being destroyed are left out.
    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize = new Vector2(100f, 100f);

        void LateUpdate()
        {
            Rect area = ((RectTransform)transform).rect;
            int columns = Math.Max(1, (int)(area.width / cellSize.x)), i = 0;
            foreach (RectTransform child in transform)
            {
                if (!child.gameObject.activeSelf || EngineLoop.pendingDestroys.Contains(child.gameObject)) continue;
                child.sizeDelta = cellSize;
                child.localPosition = new Vector3(area.xMin + (i % columns + child.pivot.x) * cellSize.x, area.yMax - (i / columns + 1 - child.pivot.y) * cellSize.y, 0f);
                i++;
            }
        }
    }
}
