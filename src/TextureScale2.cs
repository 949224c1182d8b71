/*
 * Resizes a texture by nearest neighbour. Each new texel copies the source texel nearest its
 * centre, and the pixels are uploaded into a new texture.
 */
using UnityEngine;

/// <summary>
/// Rescales a texture's pixels into a new texture of the asked size.
/// </summary>
public class TextureScale2
{
    public enum ImageFilterMode
    {
        Nearest
    }

    public static Texture2D ResizeTexture(Texture2D source, ImageFilterMode filterMode, int newWidth, int newHeight)
    {
        Color32[] src = source.GetPixels32();
        int w = source.width;
        int h = source.height;
        Color32[] dst = new Color32[newWidth * newHeight];
        // Source texels per new texel. Example: width 4 scaled to 2 gives a ratio of 2; new x 0
        // maps to sx 0.5 and picks source x 1, and new x 1 maps to sx 2.5 and picks source x 3.
        float ratioX = (float)w / newWidth;
        float ratioY = (float)h / newHeight;

        for (int y = 0; y < newHeight; y++)
        {
            for (int x = 0; x < newWidth; x++)
            {
                // Centre of the new texel, in source texels.
                float sx = (x + 0.5f) * ratioX - 0.5f;
                float sy = (y + 0.5f) * ratioY - 0.5f;
                // Adding 0.5 before flooring rounds to the nearest texel. The clamp keeps edge
                // texels inside the source.
                int nx = Mathf.Clamp(Mathf.FloorToInt(sx + 0.5f), 0, w - 1);
                int ny = Mathf.Clamp(Mathf.FloorToInt(sy + 0.5f), 0, h - 1);
                dst[x + y * newWidth] = src[nx + ny * w];
            }
        }

        Texture2D result = new Texture2D(newWidth, newHeight);
        result.SetPixels32(dst);
        result.Apply();
        return result;
    }
}
