/*
 * Fallback IUSavePicToAlbum that only logs that saving is not supported on this platform.
 */
using UnityEngine;

internal class USavePicToAlbumUnsupported : IUSavePicToAlbum
{
#region public func

    public void SavePictureToAlbum(string filename)
    {
        Debug.Log("USavePicToAlbum is not supported on this platform.");
    }
    
#endregion
}
