using System.Drawing;
using System.Drawing.Imaging;

public static class ImageClass
{
    /// <summary>
    /// Draws the fabric over the cloth at (x, y) with the given opacity (0 to 1) and returns the
    /// result as a new bitmap of the cloth's size.
    /// </summary>
    public static Bitmap ImageFusion(Bitmap cloth, Bitmap fabric, int x, int y, float alpha)
    {
        Bitmap result = new Bitmap(cloth.Width, cloth.Height);
        using (Graphics g = Graphics.FromImage(result))
        using (ImageAttributes attributes = new ImageAttributes())
        {
            g.DrawImage(cloth, 0, 0, cloth.Width, cloth.Height);
            ColorMatrix matrix = new ColorMatrix();
            matrix.Matrix33 = alpha;
            attributes.SetColorMatrix(matrix);
            g.DrawImage(fabric, new Rectangle(x, y, fabric.Width, fabric.Height), 0, 0, fabric.Width, fabric.Height, GraphicsUnit.Pixel, attributes);
        }
        return result;
    }
}
