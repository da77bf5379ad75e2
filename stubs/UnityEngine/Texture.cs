// Stand-in for Unity's engine (UnityEngine): textures with real pixels, sprites and materials.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int w, h;
        public int width => w;
        public int height => h;
    }

    public class Texture2D : Texture
    {
        internal int[] argb; // rows top to bottom

        public Texture2D(int width, int height)
        {
            w = Math.Max(1, width); h = Math.Max(1, height);
            argb = new int[w * h];
            for (int i = 0; i < argb.Length; i++) argb[i] = -1;
        }
        internal Texture2D(Texture2D src) { w = src.w; h = src.h; argb = (int[])src.argb.Clone(); }
        internal static Texture2D Blank(string name) => new Texture2D(4, 4) { name = name };

        public bool LoadImage(byte[] data)
        {
            try
            {
                using (var ms = new MemoryStream(data))
                using (var img = Image.FromStream(ms))
                using (var bmp = new Bitmap(img))
                {
                    var d = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    var px = new int[bmp.Width * bmp.Height];
                    for (int y = 0; y < bmp.Height; y++) Marshal.Copy(d.Scan0 + y * d.Stride, px, y * bmp.Width, bmp.Width);
                    bmp.UnlockBits(d);
                    w = bmp.Width; h = bmp.Height; argb = px;
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        public byte[] EncodeToPNG()
        {
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                var d = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < h; y++) Marshal.Copy(argb, y * w, d.Scan0 + y * d.Stride, w);
                bmp.UnlockBits(d);
                using (var ms = new MemoryStream()) { bmp.Save(ms, ImageFormat.Png); return ms.ToArray(); }
            }
        }

        // Copies a block of the active render texture, x and y counted from the bottom as in Unity.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < rt.w && sy < rt.h && dx < w && dy < h)
                        argb[(h - 1 - dy) * w + dx] = rt.argb[(rt.h - 1 - sy) * rt.w + sx];
                }
        }

        /// <summary>
        /// Both do nothing here. In Unity, Apply uploads pixel changes to the GPU and Compress
        /// converts the texture to a compressed format.
        /// </summary>
        public void Apply() { }
        public void Compress(bool highQuality) { }

        // For the host: the pixel at (x, y), y counted from the bottom as in Unity.
        public Color GetPixel(int x, int y) => Color.FromArgb(argb[(h - 1 - Math.Min(Math.Max(y, 0), h - 1)) * w + Math.Min(Math.Max(x, 0), w - 1)]);
    }

    // A camera's target. There is no renderer, so what a camera renders into it stays blank.
    public class RenderTexture : Texture
    {
        internal int[] argb;
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            w = Math.Max(1, width); h = Math.Max(1, height);
            argb = new int[w * h];
        }
    }

    public class Sprite : Object
    {
        Texture2D tex;
        public Texture2D texture => tex;
        internal static Sprite Of(Texture2D t) => new Sprite { tex = t, name = t?.name ?? "" };
        /// <summary>
        /// Ignores rect and pivot and leaves the name unset, so the sprite always covers the whole
        /// texture. Unity's Sprite.Create uses only the given rect of the texture and keeps the
        /// pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { tex = texture };
    }

    public class Material : Object
    {
        internal Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        internal Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>(), offsets = new Dictionary<string, Vector2>();
        internal Color col = Color.white;

        internal Material() { }
        public Material(Material source)
        {
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            scales = new Dictionary<string, Vector2>(source.scales);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            col = source.col;
        }

        public Texture mainTexture { get => textures.TryGetValue("_MainTex", out var t) ? t : null; set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Color color { get => col; set => col = value; }
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Vector2 GetTextureScale(string name) => scales.TryGetValue(name, out var v) ? v : new Vector2(1, 1);
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var v) ? v : new Vector2(0, 0);
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        /// <summary>
        /// Gives true for every name that starts with an underscore or already has a texture or
        /// scale set. Unity answers from the material's shader instead.
        /// </summary>
        public bool HasProperty(string name) => name.StartsWith("_") || textures.ContainsKey(name) || scales.ContainsKey(name);
    }
}
