// Stand-in for UnityEngine's textures and materials: Texture, Texture2D (real pixels; LoadImage reads PNG/JPG
// through StbImageSharp, EncodeToPNG writes through StbImageWriteSharp), TextureFormat, ImageConversion, Sprite,
// Shader, Material, WebCamTexture and WebCamDevice (a camera device reading its frames from an image file).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public abstract class Texture : Object
    {
    }

    // Pixels are kept as 8-bit RGBA, row by row from the bottom row up: (0, 0) is the bottom-left pixel.
    public class Texture2D : Texture
    {
        Color32[] pixels;
        int w, h;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mipChain arguments are ignored: pixels are always kept as 8-bit RGBA with
        /// no mipmaps, unlike Unity, which keeps the requested format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Allocate(width, height);
        }

        void Allocate(int width, int height)
        {
            w = width;
            h = height;
            pixels = new Color32[width * height];
        }

        public int width { get { return w; } }
        public int height { get { return h; } }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, w - 1);
            y = Mathf.Clamp(y, 0, h - 1);
            return pixels[x + y * w];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[x + y * w] = color;
        }

        public Color[] GetPixels() { return GetPixels(0, 0, w, h); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[i + j * blockWidth] = pixels[x + i + (y + j) * w];
            return result;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, w, h, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[x + i + (y + j) * w] = colors[i + j * blockWidth];
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < pixels.Length) throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
            Array.Copy(colors, pixels, pixels.Length);
        }

        void CheckBlock(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > w || y + blockHeight > h)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + w + " or " + y + " + " + blockHeight + " > " + h + ")");
        }

        // Reallocates the pixels: the contents are cleared.
        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        // There is no graphics card here: the pixels are already where they are read from.
        public void Apply() { }

        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null) return false;
            Allocate(image.Width, image.Height);
            for (int y = 0; y < h; y++)
            {
                int src = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++, src += 4)
                    pixels[x + y * w] = new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]);
            }
            return true;
        }

        // RGBA bytes, top row first, as image files hold them.
        byte[] TopDownBytes()
        {
            byte[] data = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                int dst = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++, dst += 4)
                {
                    Color32 c = pixels[x + y * w];
                    data[dst] = c.r; data[dst + 1] = c.g; data[dst + 2] = c.b; data[dst + 3] = c.a;
                }
            }
            return data;
        }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(TopDownBytes(), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(Texture2D tex) { return tex.EncodeToPNG(); }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// The texture, rect and pivot are ignored, so the sprite holds none of them, unlike
        /// Unity's, which keeps all three.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            textureOffsets = new Dictionary<string, Vector2>(source.textureOffsets);
        }

        public void SetTextureOffset(string name, Vector2 value) { textureOffsets[name] = value; }
    }

    /// <summary>
    /// Has no fields, unlike Unity's, which carries the device name and whether it faces front.
    /// </summary>
    public struct WebCamDevice
    {
    }

    // A camera device: its frames come from the image file named by GAME_CAMERA_IMAGE, a blank frame
    // without one. Like a phone's back camera, the sensor is mounted sideways: frames are landscape
    // (the image turned a quarter clockwise), and a portrait view turns them back.
    public class WebCamTexture : Texture
    {
        int requestedWidth, requestedHeight;
        Color32[] frame;
        int frameWidth, frameHeight;

        public static WebCamDevice[] devices
        {
            // Always lists one camera, unlike Unity, which lists the cameras present and can give
            // an empty array.
            get { return new WebCamDevice[] { new WebCamDevice() }; }
        }

        public WebCamTexture(int requestedWidth, int requestedHeight)
        {
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            frameWidth = requestedWidth;
            frameHeight = requestedHeight;
        }

        public bool isPlaying { get; private set; }

        public int width { get { return frameWidth; } }
        public int height { get { return frameHeight; } }

        /// <summary>
        /// The frame is built once per call and then never changes, unlike Unity, where new camera
        /// frames keep arriving while it plays.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
            string file = Environment.GetEnvironmentVariable("GAME_CAMERA_IMAGE");
            Texture2D image = new Texture2D(2, 2);
            if (!string.IsNullOrEmpty(file) && File.Exists(file) && image.LoadImage(File.ReadAllBytes(file)))
            {
                // frame(fx, fy) = image(fy, imageHeight - 1 - fx)
                Color32[] src = image.GetPixels32();
                frameWidth = image.height;
                frameHeight = image.width;
                frame = new Color32[frameWidth * frameHeight];
                for (int fy = 0; fy < frameHeight; fy++)
                    for (int fx = 0; fx < frameWidth; fx++)
                        frame[fx + fy * frameWidth] = src[fy + (image.height - 1 - fx) * image.width];
            }
            else
            {
                frameWidth = requestedWidth;
                frameHeight = requestedHeight;
                frame = new Color32[frameWidth * frameHeight];
                for (int i = 0; i < frame.Length; i++) frame[i] = new Color32(0, 0, 0, 255);
            }
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public Color32[] GetPixels32()
        {
            if (frame == null) return new Color32[frameWidth * frameHeight];
            return (Color32[])frame.Clone();
        }
    }
}
