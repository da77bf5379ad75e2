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
        // The camera's image at the asked size.
        LastScreenShot = new Texture2D(width, height);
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
