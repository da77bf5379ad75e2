/// <summary>
/// This is the contract behind USavePicToAlbum for saving the named picture file to an album.
/// </summary>
internal interface IUSavePicToAlbum
{
    void SavePictureToAlbum(string filename);
}
