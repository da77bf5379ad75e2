/*
 * Static entry point for saving a picture to the album that forwards to the Android
 * implementation. Any exception is logged with the file name rather than rethrown.
 */
using System;
using UnityEngine;
public class USavePicToAlbum : MonoBehaviour
{

    #region public func

    public static void SavePictureToAlbum(String filename)
    {
        try
        {
            picToAlbum.SavePictureToAlbum(filename);
        }
        catch (Exception)
        {
            Debug.LogError("SavePictureToAlbum:  faild to save file: " + filename);
        }
        
    }
    #endregion

    #region property
    private static IUSavePicToAlbum picToAlbum = new USavePicToAlbumAndroid();
    #endregion
}
