using UnityEngine;

/// <summary>
/// Rescales a texture's pixels into a new texture of the asked size.
/// </summary>
public class TextureScale2
{
    public enum ImageFilterMode
    {
        Nearest,
        Bilinear
    }

    public static Texture2D ResizeTexture(Texture2D source, ImageFilterMode filterMode, int newWidth, int newHeight)
    {
        Color32[] src = source.GetPixels32();
        int w = source.width;
        int h = source.height;
        Color32[] dst = new Color32[newWidth * newHeight];
        float ratioX = (float)w / newWidth;
        float ratioY = (float)h / newHeight;

        for (int y = 0; y < newHeight; y++)
        {
            for (int x = 0; x < newWidth; x++)
            {
                // Centre of the new texel, in source texels.
                float sx = (x + 0.5f) * ratioX - 0.5f;
                float sy = (y + 0.5f) * ratioY - 0.5f;
                if (filterMode == ImageFilterMode.Nearest)
                {
                    int nx = Mathf.Clamp(Mathf.FloorToInt(sx + 0.5f), 0, w - 1);
                    int ny = Mathf.Clamp(Mathf.FloorToInt(sy + 0.5f), 0, h - 1);
                    dst[x + y * newWidth] = src[nx + ny * w];
                }
                else
                {
                    int x0 = Mathf.Clamp(Mathf.FloorToInt(sx), 0, w - 1);
                    int y0 = Mathf.Clamp(Mathf.FloorToInt(sy), 0, h - 1);
                    int x1 = Mathf.Min(x0 + 1, w - 1);
                    int y1 = Mathf.Min(y0 + 1, h - 1);
                    float fx = Mathf.Clamp(sx - x0, 0f, 1f);
                    float fy = Mathf.Clamp(sy - y0, 0f, 1f);
                    Color32 bottom = Lerp(src[x0 + y0 * w], src[x1 + y0 * w], fx);
                    Color32 top = Lerp(src[x0 + y1 * w], src[x1 + y1 * w], fx);
                    dst[x + y * newWidth] = Lerp(bottom, top, fy);
                }
            }
        }

        Texture2D result = new Texture2D(newWidth, newHeight);
        result.SetPixels32(dst);
        result.Apply();
        return result;
    }

    static Color32 Lerp(Color32 a, Color32 b, float t)
    {
        return new Color32(
            (byte)(a.r + (b.r - a.r) * t + 0.5f),
            (byte)(a.g + (b.g - a.g) * t + 0.5f),
            (byte)(a.b + (b.b - a.b) * t + 0.5f),
            (byte)(a.a + (b.a - a.a) * t + 0.5f));
    }
}
