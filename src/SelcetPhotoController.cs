/*
 * Lets the user pick an image through the Unimgpicker plugin or a native open-file dialog and
 * rejects files of 20 MB or more. The chosen file is decoded into a texture and posted as a
 * Completed notice with the raw bytes and the file extension. The photo selection canvas then
 * closes. Start and OnDestroy pair the picker subscription, so the handler goes away with this
 * object.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System;
using UnityEngine;

public class SelcetPhotoController : MonoBehaviour
{
    void Start()
    {
        Kakera.Unimgpicker.Instance.Completed += Completed;
    }

    void OnDestroy()
    {
        Kakera.Unimgpicker.Instance.Completed -= Completed;
    }

    /// <summary>
    /// Receives the picked path; only files under the size limit are loaded.
    /// </summary>
    private void Completed(string path)
    {
        FileInfo fi = new FileInfo(path);                          //读取图片大小
        if (ConvertBytesToMegabytes(fi.Length) >= 20)
        {
            UIManager.Instance.OpenTipsUI("每张图片最大20MB", null);
            return;
        }
        StartCoroutine(LoadImage(path));
    }
    public void OnPressShowPicker()
    {
        Kakera.Unimgpicker.Instance.Show("Select Image", "unimgpicker", 1024);
    }

    /// <summary>
    /// Same size check as Completed for a path from the native dialog; the 256 and 64 character
    /// buffers set how much the dialog may write back.
    /// </summary>
    private void EnterImage()
    {
        OpenFileName ofn = new OpenFileName();
        ofn.structSize = Marshal.SizeOf(ofn);
        ofn.filter = "All Files\0*.*\0\0";
        ofn.file = new string(new char[256]);
        ofn.maxFile = ofn.file.Length;
        ofn.fileTitle = new string(new char[64]);
        ofn.maxFileTitle = ofn.fileTitle.Length;
        ofn.initialDir = Application.dataPath;
        ofn.title = "Open Project";
        ofn.defExt = "JPG";                                     //显示文件的类型
                                                                //注意 一下项目不一定要全选 但是0x00000008项不要缺少
        ofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000200 | 0x00000008;
        if (WindowDll.GetOpenFileName(ofn))
        {
            FileInfo fi = new FileInfo(ofn.file);                          //读取图片大小
            if (ConvertBytesToMegabytes(fi.Length) >= 20)
            {
                UIManager.Instance.OpenTipsUI("每张图片最大20MB", null);
                return;
            }
            StartCoroutine(LoadImage(ofn.file));
        }
    }
    /// <summary>
    /// 转化单位
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    double ConvertBytesToMegabytes(long bytes)
    {
        // Rounds to two decimals before the comparison, e.g. 20,967,000 bytes is about 19.9957 and
        // rounds to 20.00, so it is rejected.
        return Math.Round((bytes / 1024f) / 1024f, 2);
    }
    private IEnumerator LoadImage(string path)
    {
        string url = "file://" + path;
        WWW www = new WWW(url);
        // The suffix is the last dot and the extension, e.g. ".png".
        string suffix = url.Substring(url.LastIndexOf("."));
        yield return www;
        // The 2 by 2 size is a placeholder that LoadImage replaces with the decoded image's size;
        // a failed decode is logged and leaves the canvas open.
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(www.bytes))
        {
            Debug.LogError("Failed to load texture url:" + url);
            yield break;
        }
        texture.name = Path.GetFileNameWithoutExtension(url);
        ObserverNotificationCenter.Instance.PostNotify("Completed", texture,www.bytes, suffix);
        OnClickCloseBtn();
    }

    public void OnClickCloseBtn()
    {
        UIManager.Instance.CloseUI(GlobalConstant.UIName.SelectPhotoCanvas);
    }
}
