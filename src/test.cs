/*
 * Test harness that composites a 2D template image with System.Drawing and shows the result in a
 * RawImage. Compose parses a fixed template JSON into Template2DList and starts Compose2D.
 * Compose2D downloads the model thumbnail, the clothing image and a background fabric, then
 * converts each Unity texture to a GDI+ Bitmap via PNG bytes. It blends the clothing with the
 * fabric, stretches the blend over the model bitmap and turns the result back into a Texture2D.
 * Timestamps logged after compositing and after the texture load time those steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using NetworkData;

public class test : MonoBehaviour
{
    public RawImage rawImage;
    public Texture2D bg;
    public Texture2D fab;
    public Texture2D cloth;

	void Start () {

        UnityEngine.Debug.Log(DateTime.Now);

	}

    private void Compose()
    {
	    
        string res =
            "{\"adminId\":null,\"backgroudImage\":\"93671555324118233.jpg\",\"clotheImage\":\"https://assets.example/4/19426101040982.png\",\"createTime\":1555324130000,\"genre1\":0,\"genre2\":0,\"id\":397,\"newId\":null,\"status\":0,\"templateName\":\"vip\",\"thumbnail\":\"https://assets.example/4/19426101329525.jpg\",\"updateTime\":null}";
        Template2DList t2DList =new Template2DList();
        
        // FromJsonOverwrite fills the existing object's serializable fields whose names match JSON
        // keys and ignores keys that match no field.
        JsonUtility.FromJsonOverwrite(res, t2DList);

        StartCoroutine(Compose2D(t2DList));
    }

	IEnumerator Compose2D(Template2DList template2D)
	{
		// Waits one frame before the downloads start.
		yield return null;


		// 加载模型图----先加载模型图 是因为模型图的大小决定了背景花（花大小经常改变策略）
		WWW modelWW = new WWW(template2D.thumbnail + "?x-oss-process=image/resize,l_450");
		yield return modelWW;
		// Each downloaded texture is re-encoded to PNG so System.Drawing can decode it, and
		// GetDrawImage returns an independent Bitmap.
		byte[] byteList = modelWW.texture.EncodeToPNG();
		Bitmap bitmap = GetDrawImage(byteList);

		// g draws onto the model bitmap, so the final image keeps the model image's size.
		System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);
		g.InterpolationMode = InterpolationMode.HighQualityBilinear;
		g.SmoothingMode = SmoothingMode.HighQuality;

		//加载衣服图
		WWW clotheWW = new WWW(template2D.clotheImage + "?x-oss-process=image/resize,l_450");
		yield return clotheWW;
		byte[] clotheByteList = clotheWW.texture.EncodeToPNG();
		Bitmap bitmap_clothe = GetDrawImage(clotheByteList);

		// 加载背景花
		WWW bgFabWW = new WWW("https://assets.example/dw/19422005263817.jpg?x-oss-process" +
		                      "=image/resize,l_450");
		    yield return bgFabWW;
        byte[] bgFabByteList = bgFabWW.texture.EncodeToPNG();
	    Bitmap bitmap_bgfab = GetDrawImage(bgFabByteList);
	    // The blend is whatever ImageClass.ImageFusion returns for the clothing and fabric bitmaps
	    // with the arguments shown; all inputs stay alive until the Dispose calls below.
	    Bitmap bg_clothe_join = ImageClass.ImageFusion(bitmap_clothe, bitmap_bgfab, 0, 0, 0.3f);

	    // The source rectangle is the whole blend and the destination is the whole model bitmap,
	    // so the blend is stretched to fit; for example, a 450×400 blend drawn over a 300×450
	    // model is scaled to 300×450.
	    g.DrawImage(bg_clothe_join,
	        new Rectangle(0, 0, bitmap.Width, bitmap.Height),
	        new Rectangle(0, 0, bg_clothe_join.Width, bg_clothe_join.Height), GraphicsUnit.Pixel);

	    // The PNG is encoded before disposal, and because newPng is a separate byte array, the
	    // GDI+ objects can be released before the texture loads it.
	    byte[] newPng = BitmapByte(bitmap);
	    UnityEngine.Debug.Log(DateTime.Now);

        // The initial size matches the bitmap, although LoadImage resizes the texture to the PNG
        // in any case.
        Texture2D t2d=new Texture2D(bitmap.Width,bitmap.Height);
        bitmap_bgfab.Dispose();
        bitmap.Dispose();
        bg_clothe_join.Dispose();
        bitmap_clothe.Dispose();
        g.Dispose();
	    t2d.LoadImage(newPng);
        t2d.Apply();
        UnityEngine.Debug.Log(DateTime.Now);
	    rawImage.texture = t2d;
	}
    /// <summary>
    /// 从字节数组获取Bitmap对象
    /// </summary>
    /// <param name="bytelist"></param>
    /// <returns></returns>
    public static System.Drawing.Bitmap GetDrawImage(byte[] bytelist)
    {
        System.IO.MemoryStream s = new System.IO.MemoryStream(bytelist);
        // A copy of the decoded image, so the bitmap no longer needs the stream once it is closed.
        System.Drawing.Bitmap stampBitmap = new Bitmap(System.Drawing.Image.FromStream(s));
        s.Close();
        return stampBitmap;
    }
    /// <summary>
    /// Bitmap转换成byte[]
    /// </summary>
    /// <param name="bitmap"></param>
    /// <returns></returns>
    public static byte[] BitmapByte(System.Drawing.Bitmap bitmap)
    {
        using (System.IO.MemoryStream s = new System.IO.MemoryStream())
        {
            bitmap.Save(s, System.Drawing.Imaging.ImageFormat.Png);
            byte[] bitmapdata = new byte[s.Length];
            // Save leaves the stream position at the end, so the position must return to 0 before
            // the bytes are read back.
            s.Seek(0, System.IO.SeekOrigin.Begin);
            // Convert.ToInt32 throws OverflowException for streams longer than int.MaxValue bytes;
            // otherwise the whole PNG is read in one call.
            s.Read(bitmapdata, 0, Convert.ToInt32(s.Length));
            return bitmapdata;
        }
    }
}
