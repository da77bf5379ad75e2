// Stand-in for the app's backend server (not the real server): template images and the 2D compose.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using BackendStandIn;

public partial class BackendServer
{
    // Each template gets a grey background with the garment outlined (backgroudImage), the garment
    // area alone on transparency (clotheImage, also its clotheThumbnail), and a preview (thumbnail).
    void MakeTemplateImages(Template t)
    {
        var shape = Shape(t.shape, t.width, t.height);
        t.bgFile = StoreFile(Png(t.width, t.height, g =>
        {
            g.Clear(Color.FromArgb(240, 240, 240));
            g.DrawPolygon(Pens.DimGray, shape);
        }), "bg.png");
        t.clotheFile = StoreFile(Png(t.width, t.height, g => g.FillPolygon(new SolidBrush(Color.FromArgb(176, 176, 176)), shape)), "clothe.png");
        t.thumbFile = StoreFile(Png(t.width, t.height, g =>
        {
            g.Clear(Color.FromArgb(240, 240, 240));
            g.FillPolygon(new SolidBrush(Color.FromArgb(176, 176, 176)), shape);
        }), "thumb.png");
    }

    static PointF[] Shape(string shape, int w, int h)
    {
        float[] p = shape == "dress"
            ? new[] { .40f, .10f, .60f, .10f, .62f, .35f, .80f, .90f, .20f, .90f, .38f, .35f }
            : new[] { .30f, .15f, .42f, .12f, .50f, .17f, .58f, .12f, .70f, .15f, .90f, .30f, .80f, .38f, .72f, .32f,
                      .72f, .85f, .28f, .85f, .28f, .32f, .20f, .38f, .10f, .30f };
        var points = new PointF[p.Length / 2];
        for (int i = 0; i < points.Length; i++) points[i] = new PointF(p[2 * i] * w, p[2 * i + 1] * h);
        return points;
    }

    static byte[] Png(int w, int h, Action<Graphics> draw)
    {
        using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
        {
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                draw(g);
            }
            return ToPng(bmp);
        }
    }

    static byte[] ToPng(Bitmap bmp)
    {
        using (var ms = new MemoryStream())
        {
            bmp.Save(ms, ImageFormat.Png);
            return ms.ToArray();
        }
    }

    static Bitmap Load(byte[] bytes, int w, int h)
    {
        using (var ms = new MemoryStream(bytes))
        using (var img = Image.FromStream(ms))
        {
            var bmp = new Bitmap(w > 0 ? w : img.Width, h > 0 ? h : img.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bmp)) g.DrawImage(img, 0, 0, bmp.Width, bmp.Height);
            return bmp;
        }
    }

    static byte[] Pixels(Bitmap b)
    {
        var d = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        var px = new byte[d.Stride * b.Height];
        Marshal.Copy(d.Scan0, px, 0, px.Length);
        b.UnlockBits(d);
        return px;
    }

    // The fabric is scaled by ratio (one tile = fabric size x ratio, template pixels), tiled from an
    // offset of rotateX/rotateY tiles (fractional part), and laid over the background wherever the
    // garment image is opaque.
    byte[] ComposeImage(Template t, byte[] fabricBytes, float ratio, float rotateX, float rotateY)
    {
        int w = t.width, h = t.height;
        if (ratio <= 0 || float.IsNaN(ratio) || float.IsInfinity(ratio)) ratio = 1;
        using (var bg = Load(files[t.bgFile].Data, w, h))
        using (var mask = Load(files[t.clotheFile].Data, w, h))
        using (var fabric = Load(fabricBytes, 0, 0))
        using (var layer = new Bitmap(w, h, PixelFormat.Format32bppArgb))
        {
            float tw = Math.Max(4f, fabric.Width * ratio), th = Math.Max(4f, fabric.Height * ratio);
            float x0 = -Frac(rotateX) * tw, y0 = -Frac(rotateY) * th;
            using (var g = Graphics.FromImage(layer))
                for (float y = y0; y < h; y += th)
                    for (float x = x0; x < w; x += tw)
                        g.DrawImage(fabric, x, y, tw, th);
            byte[] outPx = Pixels(bg), maskPx = Pixels(mask), fabPx = Pixels(layer);
            for (int i = 0; i < outPx.Length; i += 4)
            {
                int a = maskPx[i + 3];
                for (int c = 0; c < 3; c++) outPx[i + c] = (byte)((outPx[i + c] * (255 - a) + fabPx[i + c] * a) / 255);
                outPx[i + 3] = (byte)Math.Max(outPx[i + 3], a);
            }
            var d = bg.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(outPx, 0, d.Scan0, outPx.Length);
            bg.UnlockBits(d);
            return ToPng(bg);
        }
    }

    static float Frac(float v) => v - (float)Math.Floor(v);
}
