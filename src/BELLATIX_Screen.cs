/*
 * Scales rectangles from a 480x800 layout to the current screen resolution.
 */
using UnityEngine;

public class BELLATIX_Screen {
    public static Rect Rect(float x, float y, float size_x, float size_y)
    {
        return new Rect(x * Screen.width / 480, y * Screen.height / 800, size_x * Screen.width / 480, size_y * Screen.height / 800);
    }
}
