using UnityEngine;

internal class USavePicToAlbumUnsupported : IUSavePicToAlbum
{
#region public func

    public void SavePictureToAlbum(string filename)
    {
        var message = "USavePicToAlbum is not supported on this platform.";
        Debug.Log(message);
    }
    
#endregion
}
