// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and Graphics: textures keep real pixels; nothing is drawn.
namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        internal int w, h;
        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private static Texture2D white;
        private readonly Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = height;
            pixels = new Color32[width * height];
        }

        public bool isReadable { get; private set; } = true;

        public static Texture2D whiteTexture
        {
            get
            {
                if (white != null) return white;
                white = new Texture2D(4, 4) { name = "UnityWhite" };
                for (int i = 0; i < 16; i++) white.pixels[i] = new Color32(255, 255, 255, 255);
                return white;
            }
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * w + x] = color;
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors) => System.Array.Copy(colors, pixels, pixels.Length);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    block[j * blockWidth + i] = pixels[(y + j) * w + x + i];
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[(y + j) * w + x + i] = colors[j * blockWidth + i];
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            // Only the readable flag changes, and pixel reads and writes still work afterwards
            // here; Unity throws on pixel access to a texture no longer readable.
            if (makeNoLongerReadable) isReadable = false;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            w = width;
            h = height;
        }

        public void Release() { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Empty here, leaving dest unchanged; Unity draws source through mat into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }
}
