/*
 * This is the Android implementation of IUSavePicToAlbum that USavePicToAlbum uses.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class USavePicToAlbumAndroid : IUSavePicToAlbum
{
#region constants

    public void SavePictureToAlbum(String filename)
    {
       
    }
    
#endregion
}
