using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Takes a camera's picture into LastScreenShot and writes it to
/// persistentDataPath/folder/name.png; Path is the file of the last one.
/// </summary>
public static class ScreenShot
{
    public static Texture2D LastScreenShot;

    public static string Path;

    public static void TakeScreenShot(string folder, string name, Camera camera)
    {
        TakeScreenShot(folder, name, Screen.width, Screen.height, camera);
    }

    public static void TakeScreenShot(string folder, string name, int width, int height, Camera camera)
    {
        // The camera renders into a texture of the asked size, which is read back.
        RenderTexture rt = new RenderTexture(width, height, 24);
        camera.targetTexture = rt;
        camera.Render();
        RenderTexture.active = rt;
        LastScreenShot = new Texture2D(width, height);
        LastScreenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        LastScreenShot.Apply();
        camera.targetTexture = null;
        RenderTexture.active = null;
        UnityEngine.Object.Destroy(rt);
        LastScreenShot.name = name;
        string dir = System.IO.Path.Combine(Application.persistentDataPath, folder);
        Directory.CreateDirectory(dir);
        Path = System.IO.Path.Combine(dir, name + ".png");
        File.WriteAllBytes(Path, LastScreenShot.EncodeToPNG());
    }

    //不带扩展名的截图名
    public static string ScreenShotName()
    {
        return DateTime.Now.ToString("yyyyMMddHHmmssfff");
    }
}
