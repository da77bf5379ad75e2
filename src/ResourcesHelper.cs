/*
 * Keeps static caches of sprites and textures keyed by resource path or folder path. It fills them
 * from Unity Resources or from PNG files on disk, and it saves, copies and removes user texture
 * files. The scene instance set in Awake runs the coroutines that disk loads and saves need, so
 * static methods that use instance must run after Awake. In userTexturesList, each folder maps to
 * loaded textures and, for disk folders, a name-to-file index. GetTextureOnUserFolder uses that
 * index to load one file lazily and reports the result through a notification, named
 * SetmodelRenders by default.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ResourcesHelper : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. Static wrappers use it to start coroutines, so it is null before this
    /// component wakes.
    /// </summary>
    public static ResourcesHelper instance;

    /// <summary>
    /// Keyed by Resources path; each entry maps sprite names to sprites.
    /// </summary>
    public static IDictionary<string, AppSprites> spritesList = new Dictionary<string, AppSprites>();
    /// <summary>
    /// Cache for GetU3dResourcesTexture. Only textures that were found are stored, so a missing
    /// name is looked up again on every call.
    /// </summary>
    public static IDictionary<string, Texture2D> texturesList = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Keyed by folder path or Resources path, and shared by resource loads, disk loads, saves and
    /// removals.
    /// </summary>
    public static IDictionary<string, AppUserTextures> userTexturesList = new Dictionary<string, AppUserTextures>();

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Indexes every PNG under texturePath, subfolders included, by file name without extension,
    /// and loads none of them. An empty or missing folder leaves the cache untouched. Otherwise the
    /// entry for texturePath is replaced, which drops any textures already loaded into it.
    /// </summary>
    public static void LoadUserTexturesName(string texturePath) {

        AppUserTextures ud = new AppUserTextures();
        List<string> files = instance.GetFilesNameOnUserFolder(texturePath);

        if (files.Count > 0)
        {
            foreach (string file in files)
            {
                // Of two files of one name in different subfolders, the last one found is kept.
                ud.texturesName[Path.GetFileNameWithoutExtension(file)] = file;
            }
            if (userTexturesList.ContainsKey(texturePath))
            {
                userTexturesList[texturePath] = ud;
            }
            else
            {
                userTexturesList.Add(texturePath, ud);
            }
        }
    }
    #region Load Pic 
    /// <summary>
    /// Load Sprite methods
    /// </summary>
    /// <param name="path"></param>
    public static void LoadAllResourseSprite(string path)
    {
        // Loads only once per path. An empty folder still gets an entry, so it is not searched
        // again.
        if (!spritesList.ContainsKey(path))
        {
            UnityEngine.Object[] tempObject;
            AppSprites appSprites = new AppSprites();
            tempObject = Resources.LoadAll(path, typeof(Sprite));
            if (tempObject.Length > 0)
            {
                foreach (Sprite t in tempObject)
                {
                    // Dictionary.Add throws if two sprites in the folder share a name.
                    appSprites.sprites.Add(t.name, t);
                }
            }
            spritesList.Add(path, appSprites);
        }
    }
    #endregion

    #region Load Texture Pic

    public static void LoadAllResourseTexture(string path)
    {

        // This shares userTexturesList with the disk loaders, so a path already filled by another
        // loader is skipped here.
        if (!userTexturesList.ContainsKey(path)) {
            UnityEngine.Object[] tempObject;

            AppUserTextures ud = new AppUserTextures();

            tempObject = Resources.LoadAll(path, typeof(Texture2D));
            if (tempObject.Length > 0)
            {
                foreach (Texture2D t in tempObject)
                {
                    ud.textures.Add(t.name, t);
                }
            }
            userTexturesList.Add(path, ud);
        }
    }

    /// <summary>
    /// Loads only the active entries of AppLocalData.defaultTextureData, each by its textureName
    /// under path. It marks the folder isDefault, so RemoveTexture deactivates entries there
    /// instead of deleting files.
    /// </summary>
    public static void LoadAllResourcesTextureByPath(string path) {
        if (!userTexturesList.ContainsKey(path)) {
            Texture2D tempObject;

            AppUserTextures ud = new AppUserTextures();
            int countLen = 0;
            foreach (KeyValuePair<string, DefaultTexturesData> entry in AppLocalData.defaultTextureData)
            {
                if (entry.Value.active)
                {
                    tempObject = Resources.Load<Texture2D>(Path.Combine(path, entry.Value.textureName));
                    if (tempObject != null) {
                        // The counter is checked before it rises and grows only for textures
                        // found, so once it passes 200 further matches are skipped. Missing files
                        // don't count.
                        if (countLen <= 200)
                        {
                            ud.textures.Add(tempObject.name, tempObject);
                            ud.isDefault = true;
                        }
                        countLen++;
                    }
                }
            }
            userTexturesList.Add(path, ud);
        }
    }

    /// <summary>
    /// Example: "denim" loads Resources/textures/denim on the first call, and later calls return
    /// the cached texture. A missing name returns null.
    /// </summary>
    public static Texture2D GetU3dResourcesTexture(string textureName)
    {
        Texture2D t;
        if (!texturesList.ContainsKey(textureName))
        {
            t = Resources.Load<Texture2D>("textures/" + textureName);
            if (t != null)
            {
                texturesList.Add(textureName, t);
            }
        }
        else
        {
            t = texturesList[textureName];
        }
        return t;
    }
    /// <summary>
    ///  resource texture, falling back to loaded user textures
    /// </summary>
    /// <param name="textureName"></param>
    /// <returns></returns>
    public static Texture2D GetTexture(string textureName)
    {
        // Built-in resources win. Otherwise the first folder in userTexturesList holding the name
        // supplies it, in the dictionary's enumeration order.
        Texture2D t = GetU3dResourcesTexture(textureName);

        if (t == null) {
            t = GetUserTexture(textureName);
        }

        return t;

    }

    /// <summary>
    /// Search errors such as a missing folder are printed, and an empty list is returned;
    /// LoadUserTexturesName treats that as nothing to index.
    /// </summary>
    List<string> GetFilesNameOnUserFolder(string directory)
    {
        List<string> files = new List<string>();
        try
        {
            files.AddRange(Directory.GetFiles(directory, "*.png", SearchOption.AllDirectories));
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }

        return files;
    }

    #endregion
    public static Sprite TextureToSprite(Texture2D aTexture)
    {
        // The sprite covers the whole texture with its pivot at the center.
        return Sprite.Create(aTexture, new Rect(0.0f, 0.0f, aTexture.width, aTexture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Read user defined textures from Folder
    /// </summary>
    public static void LoadAllUserTexture(string path) {
        // Textures appear in the cache only as each load coroutine finishes, not when this
        // returns.
        instance.ReadUserTexturesFromDisk(path);
    }

    //internal textures 
    public static Texture2D GetUserTexture(string path, string textureName) {
        // Looks in one folder only, and returns null when the folder or the name is absent.
        Texture2D t = null;

        if (userTexturesList.ContainsKey(path) && userTexturesList[path].textures.ContainsKey(textureName)) {

            t = userTexturesList[path].textures[textureName];
        }

        return t;
    }

    public static Texture2D GetUserTexture(string textureName)
    {
        Texture2D t = null;
        foreach(KeyValuePair<string, AppUserTextures> entry in userTexturesList)
        {
            if (entry.Value.textures.ContainsKey(textureName)) {
                t = entry.Value.textures[textureName];
                return t;
            }
        }
        return t;
    }

    /// <summary>
    ///  add a texture to one folder
    /// </summary>
    /// <param name="path"></param>
    /// <param name="t"></param>
    public static void AddUserTexture(string path, Texture2D t) {

        // A folder that already holds more than 200 textures is left as it is.
        if (userTexturesList.ContainsKey(path) && userTexturesList[path].textures.Count <= 200)
        {
            // Saving again under the same name swaps in the new texture.
            if (userTexturesList[path].textures.ContainsKey(t.name))
            {
                userTexturesList[path].textures[t.name] = t;
            }
            else
            {
                userTexturesList[path].textures.Add(t.name, t);
            }
        }
        else if (!userTexturesList.ContainsKey(path)) {
            // A folder not cached yet starts with this texture alone, and isDefault is not set
            // here.
            AppUserTextures ud = new AppUserTextures();
            ud.textures.Add(t.name, t);
            userTexturesList.Add(path, ud);
        }
    }

    //external textures
    public static void GetTextureOnUserFolder(string tName, string actionCallBack = "SetmodelRenders")
    {
        // Set when any folder's name index holds tName. Every matching folder starts its own load,
        // so several notifications can follow.
        bool callBackBool = false;
        foreach (AppUserTextures ud in userTexturesList.Values)
        {
            if (ud.texturesName.ContainsKey(tName))
            {       
                instance.PGetTextureOnUserFolder(ud.texturesName[tName], tName, actionCallBack);
                callBackBool = true;
            }
        }
        //if main model does not contain the texture,then use default texture to replace it。
        if (!callBackBool)
        {
            // With no match, the callback gets the current model's default texture at once.
            ObserverNotificationCenter.Instance.PostNotify(actionCallBack, tName, ModelsManager.instance.GetModelDefaultTexture(AppLocalData.currModelId));
        }
    }
    //external textures
    private void PGetTextureOnUserFolder(string file, string tName, string actionCallBack)
    {
        // Passing userTexturesList as output caches the loaded texture under the file's folder.
        StartCoroutine(LoadUserTextureFromDisk(file, userTexturesList, tName, actionCallBack));
    }

    #region Create Sticker
    private void ReadUserTexturesFromDisk(string path)
    {   
        // Creating the folder when absent makes a first run find no files instead of throwing.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // Only the top folder is read, unlike LoadUserTexturesName, which searches subfolders.
        string[] files = Directory.GetFiles(path, "*.png");
        int count = 0;
        foreach (string file in files)
        {  //max 200 item
            // Files past the limit are counted but not loaded, and GetFiles order decides which
            // ones are kept.
            if (count <= 200)
            {
                StartCoroutine(LoadUserTextureFromDisk(file, userTexturesList));
            }
            count++;
        }
    }

    #endregion

    #region Save Texture 

    public static void OnSaveTextureToUserFolder(Texture2D input, string afilename, string path)
    {
        instance.SaveTextureToUserFolder(input, afilename, path);
    }

    private void SaveTextureToUserFolder(Texture2D input, string afilename, string path) {
        StartCoroutine(SaveTexture(input, afilename, path));
    }

    IEnumerator SaveTexture(Texture2D texture, string afilename, string path)
    {

        // Encoding happens before the frame wait. Naming the texture makes AddUserTexture cache it
        // under afilename.
        byte[] bytes = texture.EncodeToPNG();
        texture.name = afilename;
        yield return new WaitForEndOfFrame();

        // Example: afilename "red" with path P writes P/red.png, replacing any file of that name.
        string filename = Path.Combine(path, afilename + ".png");
        try
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            System.IO.File.WriteAllBytes(filename, bytes);
            // The cache changes only after the write succeeds. On error, the exception is logged
            // and the cache stays as it was.
            AddUserTexture(path, texture);
        }
        catch (Exception e)
        {
            Debug.LogError("IEnumerator SaveImage: " + e);
        }
    }

    /// <summary>
    /// Decodes one file and caches it under the folder path from Path.GetDirectoryName. If that
    /// folder already holds the name, the earlier texture is kept.
    /// </summary>
    IEnumerator LoadUserTextureFromDisk(string path, IDictionary<string, AppUserTextures> output)
    {
        string url = "file://" + path;
        WWW www = new WWW(url);
        yield return www;
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(www.bytes))
        {
            Debug.LogError("Failed to load texture url:" + url);

        }
        else {

            string dirName = Path.GetDirectoryName(path);
            texture.name = Path.GetFileNameWithoutExtension(path);
            if (output.ContainsKey(dirName))
            {
                if (!output[dirName].textures.ContainsKey(texture.name))
                {
                    output[dirName].textures.Add(texture.name, texture);
                }
            }
            else
            {
                AppUserTextures ud = new AppUserTextures();
                ud.textures.Add(texture.name, texture);
                ud.isDefault = false;
                output.Add(dirName, ud);
            }
        }
    }

    /// <summary>
    /// Works like the two-argument form, but posts actionCallBack with tName in both branches: the
    /// loaded texture on success, or the current model's default texture when decoding fails.
    /// </summary>
    IEnumerator LoadUserTextureFromDisk(string path, IDictionary<string, AppUserTextures> output, string tName, string actionCallBack = "SetmodelRenders")
    {
        string url = "file://" + path;
        WWW www = new WWW(url);
        yield return www;
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(www.bytes))
        {
            texture = ModelsManager.instance.GetModelDefaultTexture(AppLocalData.currModelId);
            ObserverNotificationCenter.Instance.PostNotify(actionCallBack, tName, texture);
            Debug.LogError("Failed to load texture url:" + url);
        }
        else {

            string dirName = Path.GetDirectoryName(path);
            texture.name = Path.GetFileNameWithoutExtension(path);
            if (output.ContainsKey(dirName))
            {
                if (!output[dirName].textures.ContainsKey(texture.name))
                {
                    output[dirName].textures.Add(texture.name, texture);
                }
            }
            else
            {
                AppUserTextures ud = new AppUserTextures();
                ud.textures.Add(texture.name, texture);
                ud.isDefault = false;
                output.Add(dirName, ud);
            }
            ObserverNotificationCenter.Instance.PostNotify(actionCallBack, tName, texture);
        }
    }

    #endregion
    #region Default  textures

    public static void CopyDefaultFmlForder(string dFolder) {
        instance.CopyDefaultFolder(dFolder);
    }

    /// <summary>
    /// Writes each texture cached under the "textures" key as a PNG into dFolder under
    /// userTextureSavePath, one coroutine per texture. Nothing happens if that key was never
    /// loaded.
    /// </summary>
    private void CopyDefaultFolder(string dFolder)
    {
        string dUrl = Path.Combine(AppLocalData.userTextureSavePath, dFolder);
        if (userTexturesList.ContainsKey("textures"))
        {
            foreach (KeyValuePair<string, Texture2D> entry in userTexturesList["textures"].textures)
            {
                // SaveTexture also adds each copy to the cache under dUrl.
                StartCoroutine(SaveTexture(entry.Value, entry.Value.name, dUrl));
            }
        }
    }
    #endregion
    #region Remove Actions
    /// <summary>
    /// In a default folder, the entry is deactivated in defaultTextureData and persisted; in a user
    /// folder, the PNG is deleted. The last call tries the file delete in every case, and it does
    /// nothing when no file exists.
    /// </summary>
    public static void RemoveTexture(string path,string textureName) {

        if (userTexturesList.ContainsKey(path) && userTexturesList[path].textures.ContainsKey(textureName)) {
            if (userTexturesList[path].isDefault)
            {
                RemoveDefaultTexture(path, textureName);
            }
            else {            
                RemoveUserTexture(path, textureName);
            }
        }
        RemoveUserTexture(path, textureName);
    }

    //user define Folder
    public static void RemoveUserFolderTextures(string FolderName) {
        // Deletes the folder with all its subfolders. userTexturesList is not touched here.
        string dUrl = Path.Combine(AppLocalData.userTextureSavePath, FolderName);
        if (Directory.Exists(dUrl))
        {         
            Directory.Delete(dUrl, true);
        }
    }
    #endregion

    #region remove texture in disk
    /// <summary>
    /// The cache is updated only when the file exists and its folder is cached.
    /// </summary>
    private static void RemoveUserTexture(string path, string textureName)
    {
        // path is the folder key, so the file is path/textureName.png.
        string fileName = Path.Combine(path, textureName + ".png");
        if (File.Exists(fileName))
        {
            File.Delete(fileName);
            if (userTexturesList.ContainsKey(path))
            {
                userTexturesList[path].textures.Remove(textureName);
            }
        }
    }

    private static void RemoveDefaultTexture(string path, string textureName)
    {
        // A name missing from defaultTextureData leaves both the data and the cache unchanged.
        if (AppLocalData.defaultTextureData.ContainsKey(textureName))
        {
            AppLocalData.defaultTextureData[textureName].active = false;
            AppLocalData.SaveDTexturesData();
            userTexturesList[path].textures.Remove(textureName);
        }
    }
    #endregion

    public static void RemoveDesignSreenShot(string fileName) {

        // fileName comes without an extension, and ".png" is appended. A missing file is ignored.
        string dUrl = Path.Combine(AppLocalData.designPreviewSavePath, fileName+".png");
        if (File.Exists(dUrl))
        {
            File.Delete(dUrl);
        }
        
    }
}
