// Stand-in for the Unity engine (UnityEngine), not the engine itself: textures hold real pixels
// (row 0 is the bottom row, as in Unity); PNG and JPG decoding and PNG encoding hand on to
// StbImageSharp and StbImageWriteSharp. Resources.Load reads Resources/NAME.png beside the program.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D keeps its pixels as a flat Color array, clamped on every write. Loading and
    /// encoding flip the rows to and from the top-first order of the image libraries.
    /// </summary>
    public class Object
    {
        public string name;
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.format = format;
            Allocate(width, height);
        }

        void Allocate(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        static int Wrap(int value, int size) { return ((value % size) + size) % size; }

        /// <summary>
        /// Out-of-range coordinates always repeat around the texture; Unity's Texture2D has a
        /// wrapMode that can clamp them instead, which this stub lacks.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Wrap(y, height) * width + Wrap(x, width)]; }
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) { pixels[y * width + x] = Clamp(color); }
        }

        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
            {
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + width + " or " + y + " + " + blockHeight + " > " + height + ")");
            }
            Color[] block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++) { Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth); }
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < pixels.Length) { throw new ArgumentException("Array size must be at least width*height"); }
            for (int i = 0; i < pixels.Length; i++) { pixels[i] = Clamp(colors[i]); }
        }

        /// <summary>Like an 8-bit texture, a channel holds values from 0 to 1.</summary>
        static Color Clamp(Color c) { return new Color(Clamp01(c.r), Clamp01(c.g), Clamp01(c.b), Clamp01(c.a)); }
        static float Clamp01(float f) { return f < 0 ? 0 : f > 1 ? 1 : f; }

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color Lerp(Color a, Color b, float t) { return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }
            return Lerp(Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx), Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx), ty);
        }

        /// <summary>Pixels live on the CPU only, so there is nothing to upload.</summary>
        public void Apply() { }

        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            Allocate(image.Width, image.Height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * 4;
                    data[i] = ToByte(c.r); data[i + 1] = ToByte(c.g); data[i + 2] = ToByte(c.b); data[i + 3] = ToByte(c.a);
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        static byte ToByte(float f) { return (byte)Math.Round(Clamp01(f) * 255); }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            if (!File.Exists(file)) { return null; }
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(file));
            // The whole path becomes the name, while in Unity a loaded asset is named by its file
            // name alone (Load("ui/bg") gives "bg").
            texture.name = path;
            return texture;
        }

        public static void UnloadUnusedAssets() { }
    }
}
