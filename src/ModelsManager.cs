/*
 * Loads a garment model prefab under a fixed anchor transform, keeps the live instance per model
 * id, and edits its renderers: textures, tiling, HSV colours, swapping garment variants, and
 * copying a stored design in and out of AppLocalData.designData. Most methods look up modelPool
 * with AppLocalData.currModelId, so one of the LoadDesign overloads must have built that model
 * first, or the lookup throws KeyNotFoundException. Textures that ResourcesHelper cannot return at
 * once are requested from the user folder and arrive later through the "SetmodelRenders"
 * notification. Two click modes share the renderers. Bump-colour mode and scale mode each add an
 * EventTrigger and a MeshCollider, and mark selections by swapping to a material renamed
 * "outLined". Tags such as "ChangeTexture" decide which parts later texture and colour calls
 * affect.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Scene singleton reached through the static instance field. Awake needs modelPosition assigned in
/// the inspector, and the models list is indexed directly by model id.
/// </summary>
public class ModelsManager : MonoBehaviour
{
    /// <summary>
    /// Maps a model id to the instance InstatiateModel last created for it. ClearCurrDesign
    /// destroys the objects but leaves the entries, so an entry can point at a destroyed object
    /// until that id is instantiated again.
    /// </summary>
    private IDictionary<int, GameObject> modelPool = new Dictionary<int, GameObject>();
    /// <summary>
    /// Set in Awake with no check, so if several components exist the one that woke last is kept.
    /// </summary>
    public static ModelsManager instance;
    public List<ModelsEditorData> models;
    private GameObject newModel;
    /// <summary>
    /// Returns the last object InstatiateModel created, whatever AppLocalData.currModelId holds
    /// now.
    /// </summary>
    public GameObject CurrModel {
        get{
            return newModel;
        }
    }
    [SerializeField]    
    private Transform modelPosition;
    [SerializeField]
    private Material defaulMaterial;
    [SerializeField]
    private Material outLinedMaterial;
    /// <summary>
    /// The anchor's pose at Awake; ResetModelPosition writes it back to undo RotateModel.
    /// </summary>
    private Vector3 initModelPos;
    private Quaternion initModelRot;
    /// <summary>
    /// Copy of a "yaodai" renderer's material, taken in SetBumpColorMaterial before its colour is
    /// randomised and its texture cleared. It is the material put back on "yaodai" parts when bump
    /// mode ends. If several such renderers exist, only the last copy is kept.
    /// </summary>
    private Material yaodaiMaterial;
    /// <summary>
    /// Static flag that gates OnPointerClickDelegate. Only the IsBumpColor setter turns it on;
    /// ChangeBumpColorTexture and CancelBumpColor turn it off.
    /// </summary>
    private static bool isBumpColor;
    /// <summary>
    /// Number of renderers currently wearing the outline material in bump mode. Clicks move it up
    /// or down, SelectAllModelItemsBumpColor sets it to the number outlined, and
    /// ChangeBumpColorTexture tests it against zero.
    /// </summary>
    private int bumpColorCount;
    /// <summary>
    /// Renderers of the current model keyed by GameObject name, rebuilt by GetModelRenders. Design
    /// cloth item names are looked up here, so two renderers with the same name make Dictionary.Add
    /// throw.
    /// </summary>
    private IDictionary<string,Renderer> modelRenders = new Dictionary<string,Renderer>();
    /// <summary>
    /// Texture and tiling of each eligible renderer, saved by name when bump mode is set up. They
    /// are restored when the mode ends, because SetBumpColorMaterial clears the live texture.
    /// </summary>
    private IDictionary<string,Texture> modelRenderTextures = new Dictionary<string,Texture>();
    private IDictionary<string,Vector2> modelRenderMaterialScale = new Dictionary<string,Vector2>();
    public static bool IsBumpColor
    {
        get
        {
            return isBumpColor;
        }
        set
        {
            isBumpColor = value;
        }
    }
    void Awake ()
    {
        instance = this;
        initModelPos = modelPosition.position;
        initModelRot = modelPosition.rotation;
        // Registers the handler that receives late-loaded textures. LoadDesign(int) passes the
        // same name to ResourcesHelper.GetTextureOnUserFolder.
        ObserverNotificationCenter.Instance.AddObserver(this, "SetmodelRenders", new ObserverNotificationCenter.NotifiHandlerParams(SetmodelRenders));
    }
    void OnDestroy()
    {
        // Unregisters so that no notification reaches this component after it is destroyed.
        ObserverNotificationCenter.Instance.RemoveObserver(this, "SetmodelRenders");
    }
    
    /// <summary>
    /// Hides or shows the anchor, and with it every model instance parented under it.
    /// </summary>
    public void SetActiveModel(bool active)
    {
        modelPosition.gameObject.SetActive(active);
    }
    /// <summary>
    /// Does nothing if the current model has no pooled instance. Otherwise it gives the texture to
    /// the model's TextureTilingController and to every material of every renderer tagged
    /// "ChangeTexture", inactive ones included. It then refreshes tiling.
    /// </summary>
    public void ChangeCurrentModelTexture(Texture2D texture)
    {
        if (modelPool.ContainsKey(AppLocalData.currModelId))
        {
            Renderer[] Renders = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>(true);
            modelPool[AppLocalData.currModelId].GetComponentInChildren<TextureTilingController>().texture = texture;
            if (Renders != null)
            {
                foreach (Renderer render in Renders)
                {
                    if (render.gameObject.tag == "ChangeTexture") 
                    {
                        if (render.materials.Length > 0)
                        {
                            foreach(Material mat in render.materials)
                            {
                                // Renderer.materials hands back this renderer's own material
                                // instances, so the texture changes only on this renderer and not
                                // on a shared asset.
                                mat.mainTexture = texture;
                            }
                        }
                    }
                }
                
                // Reads the controller's current textureToMeshZ and writes it straight back. The
                // only effect is RefreshTiling running for the new texture.
                ChangeTextureTiling(GetCurrentModelScale());
            }
        }
    }

       /// <summary>
       /// Targets one part by its name in modelRenders, so GetModelRenders must have run for this
       /// model. An unknown name still updates the tiling controller's texture, but no material
       /// changes. Unlike the one-argument overload, this one does not refresh tiling.
       /// </summary>
       public void ChangeCurrentModelTexture(string ClothItemName, Texture2D texture)
    {
        if (modelPool.ContainsKey(AppLocalData.currModelId))
        {
           
            modelPool[AppLocalData.currModelId].GetComponentInChildren<TextureTilingController>().texture = texture;

            if(modelRenders.ContainsKey(ClothItemName))
            {
                modelRenders[ClothItemName].material.mainTexture = texture;
            }
        }
    }

     /// <summary>
     /// Sets the texture-to-mesh ratio on the first TextureTilingController found under the current
     /// model and makes it recompute tiling. There is no pool check here, so the current model must
     /// exist.
     /// </summary>
     public void ChangeTextureTiling(float value)
     {
        
        modelPool[AppLocalData.currModelId].GetComponentInChildren<TextureTilingController>().textureToMeshZ = value;
        modelPool[AppLocalData.currModelId].GetComponentInChildren<TextureTilingController>().RefreshTiling();

     }
     public float GetCurrentModelScale()
     {
        return modelPool[AppLocalData.currModelId].GetComponentInChildren<TextureTilingController>().textureToMeshZ;
     }

     /// <summary>
     /// Colour comes from Color.HSVToRGB with each component from 0 to 1. For example, hue 0,
     /// saturation 1 and value 1 give (1, 0, 0), pure red. The branch is chosen by
     /// AppLocalData.currClothItemId, but the group searched is the one named by the clothItemId
     /// argument. With a current cloth item selected, only that group is tinted. With none selected
     /// (id 0), every active "ChangeTexture" part is tinted.
     /// </summary>
     public void ChangeColorClothItem(int clothItemId,float hue,float Saturation,float value)
     {
         if (modelPool[AppLocalData.currModelId].transform.childCount > 0)
         {
           if(AppLocalData.currClothItemId != 0)
           {
                // Transform.Find with a plain name looks only at direct children. A group is
                // therefore a child of the model root named modelsClothItemInternalName followed
                // by the id, for example the prefix plus "3" for id 3.
                Transform clothItem = modelPool[AppLocalData.currModelId].transform.Find(AppLocalData.modelsClothItemInternalName + clothItemId);
                    if (clothItem != null)
                    {
                        int chilCount = clothItem.childCount;
                        for (int y = 0; y < chilCount ; y++)
                        {
                            // Only the variant currently shown in the group is tinted. Hidden
                            // variants keep their colour.
                            if(clothItem.GetChild(y).gameObject.activeSelf)
                            {
                                Renderer render = clothItem.GetChild(y).gameObject.GetComponent<Renderer>();
                                if(render != null)
                                {
                                    render.material.color = Color.HSVToRGB(hue,Saturation,value);
                                }
                            }
                        }
                    }
           }
           else
           {
                // Without includeInactive, objects inactive in the hierarchy are left out.
                Renderer[] Renders = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>();
                foreach (Renderer render in Renders)
                {
                    if (render.tag == "ChangeTexture" && render.gameObject.activeSelf) 
                    {
                        foreach(Material mat in render.materials)
                        {
                            mat.color = Color.HSVToRGB(hue,Saturation,value);
                        }
                    }
                }
           }

         }
     }
    /// <summary>
    /// The model id is also the index into the models list. Any earlier instance for the id is
    /// replaced in the pool but not destroyed here; callers run ClearCurrDesign first.
    /// </summary>
    private void InstatiateModel(int modelID)
    {
         newModel = Instantiate(models[modelID].prefab, modelPosition);
         newModel.transform.SetParent(modelPosition);
        if (!modelPool.ContainsKey(modelID))
        {
            modelPool.Add(modelID,newModel);
        }
        else
        {
            modelPool[modelID] = newModel;
        }
        
        // Tags each renderer with its cloth item id so that scale-mode clicks can find the clicked
        // part's group.
        SetRenderClothItemDataCompnt(modelID);
    }
    public void SetmodelRenders(object [] objs)
    {
        System.String TextureName = (System.String)objs[0];
        // The sender supplies the texture name at index 0 and the texture at index 1. If index 1
        // is not a Texture2D, the waiting parts get a null texture.
        Texture2D t = objs[1] as Texture2D;
        // Only names recorded for the current model are served: both LoadDesign overloads clear
        // this map before they rebuild the model, and LoadDesign(int) fills it.
        if (m_design_UnloadTextures.ContainsKey(TextureName))
        {
            foreach(System.String clothItem in m_design_UnloadTextures[TextureName])
            {
                modelRenders[clothItem].material.mainTexture = t;
            }
        }
    }
    /// <summary>
    /// Maps a texture name that was missing during LoadDesign(int) to the names of the parts
    /// waiting for it. One request per name serves every part that shares it.
    /// </summary>
    IDictionary<string,List<System.String>> m_design_UnloadTextures = new Dictionary<string, List<string>>();
    /// <summary>
    /// Builds the model for AppLocalData.currModelId, not for the design's own model id. For a
    /// stored design, every renderer is hidden first, then each listed cloth item is shown and
    /// given its colour, tiling and texture from the parallel arrays at the same index i. An id
    /// with no stored design gets the bare model with its default texture.
    /// </summary>
    public void LoadDesign(int designID)
    {
        // Destroy is deferred to the end of the frame, so the old instance still exists for a
        // moment. The following steps reach only the new instance, through modelPool.
        ClearCurrDesign();
        m_design_UnloadTextures.Clear();
        if (AppLocalData.designData.ContainsKey(designID))
        {
            
            InstatiateModel(AppLocalData.currModelId);
            // Passing false hides every part, so only the cloth items the design lists become
            // visible again.
            GetModelRenders(false);
            if(modelRenders.Count > 0)
            {
                Texture2D texture = ResourcesHelper.GetTexture(AppLocalData.designData[designID].textures[0]);
                for (int i = 0; i < AppLocalData.designData[designID].clothItems.Length; i++)
                {
                    System.String modelName = AppLocalData.designData[designID].clothItems[i];
                    if (modelRenders.ContainsKey(modelName))
                    {
                        modelRenders[modelName].gameObject.SetActive(true);
                        // Parts with these three tags are shown but keep their prefab colour and
                        // texture; the design's values for them are ignored.
                        if(modelRenders[modelName].gameObject.tag != "zhuangrentai" && modelRenders[modelName].gameObject.tag != "jinshu" && modelRenders[modelName].gameObject.tag != "yaodai")
                        {
                             modelRenders[modelName].material.color = new Color(AppLocalData.designData[designID].colorR[i],
                                                                                AppLocalData.designData[designID].colorG[i],
                                                                                AppLocalData.designData[designID].colorB[i]
                                                                                ,AppLocalData.designData[designID].colorA[i]);
                            modelRenders[modelName].material.mainTextureScale = new Vector2(AppLocalData.designData[designID].textureScale_x[i],AppLocalData.designData[designID].textureScale_y[i]);
                            texture = ResourcesHelper.GetTexture(AppLocalData.designData[designID].textures[i]);
                            if(texture != null)
                            {
                            modelRenders[modelName].material.mainTexture = texture;
                            }
                            
                            else
                            {
                             // A missing texture is queued under its name so that SetmodelRenders
                             // can apply it when it arrives.
                             if (m_design_UnloadTextures.ContainsKey(AppLocalData.designData[designID].textures[i]))
                                m_design_UnloadTextures[AppLocalData.designData[designID].textures[i]].Add(modelName);
                                else
                                {
                                    List<System.String> modelNames = new List<string>();
                                    modelNames.Add(modelName);
                                    m_design_UnloadTextures.Add(AppLocalData.designData[designID].textures[i],modelNames);
                                }
                            }
                           
                            
                        }
                    }
                }
                // Requests each missing name once. The reply is routed back through the
                // "SetmodelRenders" notification registered in Awake.
                foreach(System.String t_design in m_design_UnloadTextures.Keys)
                {
                      ResourcesHelper.GetTextureOnUserFolder(t_design, "SetmodelRenders");
                      
                }
            }
        }
        else
        {
             InstatiateModel(AppLocalData.currModelId);
             ChangeCurrentModelTexture(models[AppLocalData.currModelId].defaultTexture);
        }
    }

    /// <summary>
    /// Makes the design current: category, design and model ids are copied into AppLocalData. The
    /// cloth item selection is reset to 0, so colour changes then apply to the whole model.
    /// Clearing m_design_UnloadTextures makes late textures from an earlier LoadDesign(int) be
    /// ignored.
    /// </summary>
    public void LoadDesign(DesignData designData)
    {
        AppLocalData.currCategoryId = designData.idCategory;
        AppLocalData.currClothItemId = 0;
        AppLocalData.currDesignId = designData.idDesign;
        AppLocalData.currModelId = designData.idModel;
        ClearCurrDesign();
        m_design_UnloadTextures.Clear();
       InstatiateModel(designData.idModel);
        GetModelRenders(false);
        if(modelRenders.Count > 0)
        {
            Texture2D t = ResourcesHelper.GetTexture(designData.textures[0]);
            
            // Falls back to the model's default texture when the design's first texture cannot be
            // loaded, so "ChangeTexture" parts never stay blank.
            t = t ?? models[designData.idModel].defaultTexture;
            ChangeCurrentModelTexture(t);

            // Every listed part is coloured and tiled, with no tag exclusions. A part whose
            // texture is not found keeps whatever ChangeCurrentModelTexture gave it; nothing is
            // queued for later loading.
            for (int i = 0; i < designData.clothItems.Length; i++)
            {
                System.String modelName = designData.clothItems[i];
                if (modelRenders.ContainsKey(modelName))
                {
                    modelRenders[modelName].gameObject.SetActive(true);
                    modelRenders[modelName].material.color = new Color(designData.colorR[i],
                                                                       designData.colorG[i],
                                                                       designData.colorB[i],
                                                                       designData.colorA[i]);
                    // Written after ChangeCurrentModelTexture refreshed the tiling, so this
                    // per-part scale is the one left on the material.
                    modelRenders[modelName].material.mainTextureScale = new Vector2(designData.textureScale_x[i],designData.textureScale_y[i]);
                    t = ResourcesHelper.GetTexture(designData.textures[i]);
                    if(t != null)
                    {
                        modelRenders[modelName].material.mainTexture = t;
                    }
                }
            }
        }
    }
    public void SaveDesign(string aPreviewName)
    {
        // Saves only while the main view is showing (recorded as FabricCanvas while that panel is
        // on it). In any other view the call does nothing, including the write to storage.
        if (SceneController.CurView == GlobalConstant.UIName.MainViewCanvas || SceneController.CurView == GlobalConstant.UIName.FabricCanvas)
        {
            // Only renderers active in the hierarchy are captured. The arrays are parallel, and
            // index i of each describes the same renderer. For example, three active renderers
            // give three entries in textures, clothItems, every colour array and both scale
            // arrays.
            Renderer[] Renders = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>();
            if (Renders != null)
            {
                System.String[] textures = new System.String[Renders.Length];
                System.String[] clothItems = new System.String[Renders.Length];
                float[] textureScalesX = new float[Renders.Length];
                float[] textureScalesY = new float[Renders.Length];
                float[] colorsR = new float[Renders.Length];
                float[] colorsG = new float[Renders.Length];
                float[] colorsB = new float[Renders.Length];
                float[] colorsA = new float[Renders.Length];
                for (int i = 0; i < Renders.Length; i++)
                {
                    // A renderer without materials leaves null names and zero values at its index.
                    // A material without _Color stores colour (0, 0, 0, 0).
                    if (Renders[i].materials.Length > 0)
                    {
                        // The texture's name is stored, not the texture, so loading the design
                        // later resolves it again through ResourcesHelper.GetTexture. "Null" marks
                        // a part that had no texture.
                        textures[i] = Renders[i].material.mainTexture != null ? Renders[i].material.mainTexture.name : "Null";
                        clothItems[i] = Renders[i].name;
                        textureScalesX[i] = Renders[i].material.mainTextureScale.x;
                        textureScalesY[i] = Renders[i].material.mainTextureScale.y;
                        if (Renders[i].material.HasProperty("_Color"))
                        {
                            colorsR[i] = Renders[i].material.color.r;
                            colorsG[i] = Renders[i].material.color.g;
                            colorsB[i] = Renders[i].material.color.b;
                            colorsA[i] = Renders[i].material.color.a;
                        }
                    }
                }
                // An existing entry keeps its id, category and model fields, and everything else
                // is overwritten. Otherwise a new entry is built from the current AppLocalData
                // ids.
                if (AppLocalData.designData.ContainsKey(AppLocalData.currDesignId))
                {
                    AppLocalData.designData[AppLocalData.currDesignId].textures = textures;
                    AppLocalData.designData[AppLocalData.currDesignId].clothItems = clothItems;
                    AppLocalData.designData[AppLocalData.currDesignId].colorR = colorsR;
                    AppLocalData.designData[AppLocalData.currDesignId].colorG = colorsG;
                    AppLocalData.designData[AppLocalData.currDesignId].colorB = colorsB;
                    AppLocalData.designData[AppLocalData.currDesignId].colorA = colorsA;
                    AppLocalData.designData[AppLocalData.currDesignId].previewName = aPreviewName;
                    AppLocalData.designData[AppLocalData.currDesignId].textureScale_x = textureScalesX;
                    AppLocalData.designData[AppLocalData.currDesignId].textureScale_y = textureScalesY;
                    AppLocalData.designData[AppLocalData.currDesignId].active = true;
                }
                else
                {
                    DesignData designData = new DesignData
                    {
                        idDesign = AppLocalData.currDesignId,
                        idCategory = AppLocalData.currCategoryId,
                        idModel = AppLocalData.currModelId,
                        textures = textures,
                        clothItems = clothItems,
                        colorR = colorsR,
                        colorB = colorsB,
                        colorG = colorsG,
                        colorA = colorsA,
                        previewName = aPreviewName,
                        textureScale_x = textureScalesX,
                        textureScale_y = textureScalesY,
                        active = true
                    };
                    AppLocalData.designData.Add(AppLocalData.currDesignId, designData);
                }
            }
            // Writes all designs, including the one just updated, to storage.
            AppLocalData.SaveDesigns();
        }
        
    }
    /// <summary>
    /// Captures the model the same way SaveDesign does, but without the view check. Nothing is
    /// stored, and the preview name is left empty.
    /// </summary>
    public DesignData GetCurrentDesign()
    {
        Renderer[] Renders = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>();
            if (Renders != null)
            {
                System.String[] textures = new System.String[Renders.Length];
                System.String[] clothItems = new System.String[Renders.Length];
                float[] textureScalesX = new float[Renders.Length];
                float[] textureScalesY = new float[Renders.Length];
                float[] colorsR = new float[Renders.Length];
                float[] colorsG = new float[Renders.Length];
                float[] colorsB = new float[Renders.Length];
                float[] colorsA = new float[Renders.Length];
                for (int i = 0; i < Renders.Length; i++)
                {
                    if (Renders[i].materials.Length > 0)
                    {
                        textures[i] = Renders[i].material.mainTexture != null ? Renders[i].material.mainTexture.name : "Null";
                        clothItems[i] = Renders[i].name;
                        textureScalesX[i] = Renders[i].material.mainTextureScale.x;
                        textureScalesY[i] = Renders[i].material.mainTextureScale.y;
                        
                        if (Renders[i].material.HasProperty("_Color"))
                        {
                            colorsR[i] = Renders[i].material.color.r;
                            colorsG[i] = Renders[i].material.color.g;
                            colorsB[i] = Renders[i].material.color.b;
                            colorsA[i] = Renders[i].material.color.a;
                        }
                    }
                }

                return new DesignData
                {
                    idDesign = AppLocalData.currDesignId,
                    idCategory = AppLocalData.currCategoryId,
                    idModel = AppLocalData.currModelId,
                    textures = textures,
                    clothItems = clothItems,
                    colorR = colorsR,
                    colorB = colorsB,
                    colorG = colorsG,
                    colorA = colorsA,
                    previewName = string.Empty,
                    textureScale_x = textureScalesX,
                    textureScale_y = textureScalesY,
                    active = true
                };
            }
            return null;
    }
    /// <summary>
    /// Destroys every instance under the anchor. Iterating the transform while destroying is fine
    /// because Destroy takes effect only at the end of the frame.
    /// </summary>
    public void ClearCurrDesign()
    {
        foreach(Transform child in modelPosition.transform)
        {
            Destroy(child.gameObject);
        }
    }
    
    /// <summary>
    /// Includes inactive renderers, so every part of the prefab is indexed, and then sets every
    /// part to the requested active state.
    /// </summary>
    private void GetModelRenders(bool active)
    {
        modelRenders.Clear();
        Renderer[] renderers = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>(true);
        if (renderers != null)
        {
           
            foreach (Renderer render in renderers)
            {
                
                modelRenders.Add(render.name, render);
                render.gameObject.SetActive(active);
            }
        }
     }
    /// <summary>
    /// Switches a cloth item group to the variant named clothItemName. Every direct child of the
    /// group is hidden. The texture and tiling of the last shown child that has a renderer and is
    /// not tagged "yaodai" are carried to the new variant and to its children, except those tagged
    /// "yaodai" or "jinshu". If no child has that name, the group is left with every variant
    /// hidden.
    /// </summary>
    public void SwapClothItem(int clothItemId,string clothItemName)
    {
       
        if (modelPool[AppLocalData.currModelId].transform.childCount > 0)
        {
            Transform clothItem = modelPool[AppLocalData.currModelId].transform.Find(AppLocalData.modelsClothItemInternalName + clothItemId);
            if (clothItem != null)
            {
                // Looked up before the loop hides the children; Transform.Find also finds inactive
                // children.
                Transform clothType = clothItem.Find(clothItemName);
                int chilCount = clothItem.childCount;
                Texture pre_texture = null;
                Vector2 pre_textureScale = new Vector2();// Para que mantenga las texturas y las escalas de texturas cuando se cambia la vestimenta
                for (int y = 0; y < chilCount ; y++)
                 {
                     if(clothItem.GetChild(y).gameObject.activeSelf)
                     {
                         Renderer render = clothItem.GetChild(y).gameObject.GetComponent<Renderer>();
                        if(render != null && render.gameObject.tag != "yaodai")
                        {
                            pre_texture = render.material.mainTexture;
                            pre_textureScale = render.material.mainTextureScale;
                        }
                     }
                     clothItem.GetChild(y).gameObject.SetActive(false);
                     
                 }
                if (clothType != null)
                {
                    clothType.gameObject.SetActive(true);
                    if(clothType.gameObject.tag != "yaodai" && clothType.gameObject.tag != "jinshu")
                    {
                        Renderer childrenRender = clothType.gameObject.GetComponent<Renderer>();
                        // Nothing is carried over when no visible textured variant was found
                        // before the swap.
                        if(childrenRender != null && pre_texture != null)
                        {
                            childrenRender.material.mainTexture = pre_texture;
                            childrenRender.material.mainTextureScale = pre_textureScale;
                        }
                    }
                   
                   if (clothType.childCount > 0)
                   {
                        foreach(Transform t in clothType)
                        {
                            if (t.gameObject.tag != "yaodai" && t.gameObject.tag != "jinshu" && pre_texture != null)
                            {
                                t.gameObject.GetComponent<Renderer>().material.mainTexture = pre_texture;
                                t.gameObject.GetComponent<Renderer>().material.mainTextureScale = pre_textureScale;
                            }
                            t.gameObject.SetActive(true);
                        }
                   }
                    
                }
            }
        }
    }
    /// <summary>
    /// Puts the anchor back to the position and rotation captured in Awake.
    /// </summary>
    public void ResetModelPosition()
    {
        
           modelPosition.position = initModelPos;
           modelPosition.rotation = initModelRot;
       
    }
    /// <summary>
    /// Prepares bump-colour mode on every renderer, inactive ones included, except those tagged
    /// "zhuangrentai", "jinshu" or "UnTiling". Each part gets a click trigger and a mesh collider
    /// so pointer clicks can hit it. Its texture and tiling are saved, and it shows a random colour
    /// with no texture. Clicks do nothing until IsBumpColor is set to true.
    /// </summary>
    public void SetModelBumpColorCompnt()
    {
        Renderer[] renderers = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>(true);
        if (renderers != null)
        {
            modelRenderTextures.Clear();
            modelRenderMaterialScale.Clear();
            bumpColorCount = 0;
            foreach (Renderer render in renderers)
            {
                 if (render.gameObject.tag != "zhuangrentai"
                    && render.gameObject.tag != "jinshu" && render.gameObject.tag != "UnTiling") //El zhuangrentai y jin shu no se pueden seleccionar  
                {
                  SetBumpColorModelEvents(render);
                  SetBumpColorMeshCollider(render);
                  SetBumpColorMaterial(render);
                }
            }
        }
    }
    /// <summary>
    /// Toggles one part between selected (outline material, white) and unselected (default
    /// material, new random colour), keeping bumpColorCount in step. The material's name "outLined"
    /// is the only record of selection. Tiling is saved first and written back, because swapping
    /// the material would otherwise reset it.
    /// </summary>
    private void OnPointerClickDelegate(PointerEventData data,Renderer modelItemRender)
    {
        if (isBumpColor)
        {
           Vector2 pre_Scale = modelItemRender.material.mainTextureScale;

            if(modelItemRender.material.name != "outLined")
            {
                // Reading .material right after assigning it gives this renderer its own instance,
                // so the rename and colour change do not alter the shared outline asset.
                modelItemRender.material = outLinedMaterial;
                modelItemRender.material.name = "outLined";
                modelItemRender.material.color = Color.white;
                 bumpColorCount++;
            }
            else
            {
                modelItemRender.material = defaulMaterial;
                modelItemRender.material.color = AppLocalData.RandomColor(1f, 1f, false);
                 bumpColorCount--;
            }
            modelItemRender.material.mainTextureScale = pre_Scale;
            
        }
    }
    /// <summary>
    /// A renderer that already has an EventTrigger, for instance from SetScaleModelEvents, gets no
    /// bump listener. Triggers are never removed here, only colliders.
    /// </summary>
    private void SetBumpColorModelEvents(Renderer render)
    {
        if (render.gameObject.GetComponent<EventTrigger>() == null)
        {
            render.gameObject.AddComponent<EventTrigger>();
            Renderer modelItemRender = render;
            EventTrigger trigger = render.gameObject.GetComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            // The listener captures this renderer, so each part's trigger reports itself.
            entry.callback.AddListener(delegate (BaseEventData data) { OnPointerClickDelegate((PointerEventData)data,modelItemRender); });
            trigger.triggers.Add(entry);
        }
    }
    private void SetBumpColorMeshCollider(Renderer render)
    {
        if (render.gameObject.GetComponent<MeshCollider>() == null)
        {
            render.gameObject.AddComponent<MeshCollider>();
        }
    }
    /// <summary>
    /// Must run while the part still shows its own material; the saved texture and tiling are what
    /// CancelBumpColor and SaveBumpColorSelection put back. Dictionary.Add throws if two eligible
    /// parts share a name.
    /// </summary>
    private void SetBumpColorMaterial(Renderer render)
    {
        if (render.gameObject.tag == "yaodai")
        {
            yaodaiMaterial = new Material(render.material);
        }
        modelRenderTextures.Add(render.name, render.material.mainTexture);
        modelRenderMaterialScale.Add(render.name, render.material.mainTextureScale);
        render.material.color = AppLocalData.RandomColor(1f, 1f, false);
        render.material.mainTexture = null;
    }
    /// <summary>
    /// Ends bump mode by applying t to the selected parts. When nothing is selected it is the same
    /// as CancelBumpColor.
    /// </summary>
    public void ChangeBumpColorTexture(Texture2D t)
    {
        if (bumpColorCount > 0)
        {
            Renderer[] renderers = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>(true);
            if (renderers != null)
            {
               foreach (Renderer render in renderers)
               {
                   if (render.gameObject.tag != "zhuangrentai" 
                        && render.gameObject.tag != "jinshu" 
                        && render.gameObject.tag != "UnTiling") //El zhuangrentai and jinshu no se pueden usar
                   {
                       // The tiling from before SaveBumpColorSelection is written back last, so it
                       // overrides the saved scale restored inside that method.
                       Vector2 pre_Scale = render.material.mainTextureScale;
                       SaveBumpColorSelection(render, t);
                       render.material.mainTextureScale = pre_Scale;
                       RemoveBumpColorMeshCollider(render);
                   }
               }
            }
            isBumpColor = false;
        }
        else
        {
             CancelBumpColor();
        }
       
    }
    /// <summary>
    /// A selected part is tagged "ChangeTexture" and given t. ChangeCurrentModelTexture then
    /// applies t to every part with that tag, so it runs once for each selected part. An unselected
    /// part is tagged "UnChangeTexture" unless it is "yaodai", and gets its saved texture and
    /// tiling back. These tags decide which parts later texture and colour calls affect.
    /// </summary>
    private void SaveBumpColorSelection(Renderer render, Texture2D t)
    {
        if (render.material.name == "outLined")
        {
            render.material = defaulMaterial;
            render.gameObject.tag = "ChangeTexture";
            ChangeCurrentModelTexture(t);
        }
        else
        {
            if (render.gameObject.tag == "yaodai")
            {
                render.material = yaodaiMaterial;
            }
            else
            {
                render.gameObject.tag = "UnChangeTexture";
                render.material = defaulMaterial;
            }
            if (modelRenderTextures.ContainsKey(render.name))
            {
                render.material.mainTexture = modelRenderTextures[render.name];
                render.material.mainTextureScale = modelRenderMaterialScale[render.name];
            }
        }
    }
    /// <summary>
    /// Puts every eligible part back to its material and the texture and tiling saved at setup. It
    /// removes colliders and turns the mode off. Tags and click triggers stay as they were, and
    /// bumpColorCount is not reset. A part with no saved entry keeps the default material without a
    /// texture.
    /// </summary>
    public void CancelBumpColor()
    {
        Renderer[] renderers = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>(true);
        if (renderers != null)
        {
            foreach (Renderer render in renderers)
            {
                if (render.gameObject.tag != "zhuangrentai"
                    && render.gameObject.tag != "jinshu"
                    && render.gameObject.tag != "UnTiling") //El zhuangrentai and jinshu no se pueden usar
                {
                    if (render.gameObject.tag == "yaodai")
                    {
                        render.material = yaodaiMaterial;
                    }
                    else
                    {
                        render.material = defaulMaterial;
                    }
                    if (modelRenderTextures.ContainsKey(render.name))
                    {
                        render.material.mainTexture = modelRenderTextures[render.name];
                        render.material.mainTextureScale = modelRenderMaterialScale[render.name];
                    }
                    RemoveBumpColorMeshCollider(render);
                }
            }
        }
       
        isBumpColor = false;
    }

    /// <summary>
    /// Without a collider, pointer clicks no longer reach the part, even though its EventTrigger
    /// stays.
    /// </summary>
    private void RemoveBumpColorMeshCollider(Renderer render)
    {
        if (render.gameObject.GetComponent<MeshCollider>() != null)
        {
            Destroy(render.gameObject.GetComponent<MeshCollider>());
        }
    }
    
    /// <summary>
    /// Outlines every active eligible part and sets bumpColorCount to the number outlined. Inactive
    /// parts are skipped.
    /// </summary>
    public void SelectAllModelItemsBumpColor()
    {
        Renderer[] renderers = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>();
        if (renderers != null)
        {
            bumpColorCount = 0;
            foreach (Renderer render in renderers)
            {
                if (render.gameObject.tag != "zhuangrentai"
                             && render.gameObject.tag != "jinshu" && render.gameObject.tag != "UnTiling") //El zhuangrentai and jin shu no se pueden seleccionar 
                 {
                     Vector2 pre_Scale = render.material.mainTextureScale;
                    render.material = outLinedMaterial;
                    render.material.name = "outLined";
                    render.material.color = Color.white;
                    bumpColorCount++;
                    render.material.mainTextureScale = pre_Scale;
                 }
            }
        }
    }

    /// <summary>
    /// Returns every active eligible part to the default material with a random colour and sets the
    /// count to zero. Saved textures are not restored here.
    /// </summary>
    public void UnSelectAllModelItemsBumpColor()
    {
        Renderer[] renderers = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>();
        if (renderers != null)
        {
            bumpColorCount = 0;
            foreach (Renderer render in renderers)
            {
                if (render.gameObject.tag != "zhuangrentai"
                             && render.gameObject.tag != "jinshu" && render.gameObject.tag != "UnTiling") //El zhuangrentai and jin shu no se pueden seleccionar 
                 {
                     Vector2 pre_Scale = render.material.mainTextureScale;
                    render.material = defaulMaterial;
                    render.material.color = AppLocalData.RandomColor(1f, 1f, false);
                    render.material.mainTextureScale = pre_Scale;
                    
                 }
            }
        }
    }

    /// <summary>
    /// Sets the anchor's world Y angle in degrees and keeps X and Z. For example, 90 turns the
    /// model to face 90 degrees about the vertical axis, whatever it faced before.
    /// </summary>
    public void RotateModel(float value)
    {
            modelPosition.eulerAngles = new Vector3(modelPosition.eulerAngles.x, value, modelPosition.eulerAngles.z);
    }
    public void MoveModelAxis(float value)
    {
    }

    /// <summary>
    /// Collects one texture per distinct texture name from parts whose own active flag is set,
    /// skipping "yaodai", "jinshu" and "zhuangrentai". When several parts share a name, the first
    /// renderer found supplies the entry. Throws if modelId has no pooled instance.
    /// </summary>
    public IDictionary<string, Texture> GetModelTexturesForMagazine(int modelId) 
    {
        // The magazine view hides the model first, so its inactive tree is searched for the shown parts.
        Renderer[] renderers = modelPool[modelId].GetComponentsInChildren<Renderer>(true);
        IDictionary<string, Texture> textures = new Dictionary<string, Texture>();
        if (renderers != null)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].gameObject.activeSelf && renderers[i].materials.Length > 0 
                    && renderers[i].material != null
                    && renderers[i].material.mainTexture != null
                    && renderers[i].gameObject.tag != "yaodai"
                    && renderers[i].gameObject.tag != "jinshu"
                    && renderers[i].gameObject.tag != "zhuangrentai" 
                    && !textures.ContainsKey(renderers[i].material.mainTexture.name))
                {
                    textures.Add(renderers[i].material.mainTexture.name,renderers[i].material.mainTexture);
                }
            }
        }
        return textures;
    
    }

    /// <summary>
    /// The model id is the index into the models list.
    /// </summary>
    public Texture2D GetModelDefaultTexture(int modelId)
    {
        return models[modelId].defaultTexture;
    }
    /// <summary>
    /// Prepares scale mode on every renderer, inactive ones included, with no tag filter: a click
    /// trigger plus a mesh collider so clicks can hit it.
    /// </summary>
    public void SetModelScaleCompnt()
    {
        Renderer[] renderers = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>(true);
        if (renderers != null)
        {
            foreach (Renderer render in renderers)
            {
                 //Set events
                 SetScaleModelEvents(render);
                 //Set collider
                 SetScaleMeshCollider(render);
            }
        }
    }
    /// <summary>
    /// Ends scale mode by removing colliders and reverting outline materials. Click triggers and
    /// AppLocalData.currClothItemId are left as they are.
    /// </summary>
    public void RemoveModelScaleCompnt()
    {
        Renderer[] renderers = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>(true);
        if (renderers != null)
        {
            foreach (Renderer render in renderers)
            {
                //Remove collider
                RemoveScaleMeshCollider(render);
                RemoveOutLineMaterials();
            }
        }
    }
    private void SetScaleModelEvents(Renderer render)
    {
        if (render.gameObject.GetComponent<EventTrigger>() == null)
        {
            render.gameObject.AddComponent<EventTrigger>();
            Renderer modelItemRender = render;
            EventTrigger trigger = render.gameObject.GetComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            entry.callback.AddListener(delegate (BaseEventData data) { OnPointerScaleClickDelegate((PointerEventData)data, modelItemRender); });
            trigger.triggers.Add(entry);
        }
    }
    /// <summary>
    /// Selects a whole cloth item group when one of its parts is clicked; it is not gated by any
    /// mode flag. Example: first click on a part of group 3 with nothing selected outlines all of
    /// group 3 and sets the current id to 3. A second click on it clears the outlines and outlines
    /// group 3 again, so it stays selected. A clicked part without RenderClothItemData only clears
    /// the old selection.
    /// </summary>
    private void OnPointerScaleClickDelegate(PointerEventData data, Renderer modelItemRender)
    {
        if (AppLocalData.currClothItemId != 0) //Reset clotItem outline material
        {
            RemoveOutLineMaterials();
        }
        RenderClothItemData clothItem = modelItemRender.gameObject.GetComponent<RenderClothItemData>();
        if (clothItem != null)
        {
           // The id stored by SetCompnt leads back to the group, which is a direct child of the
           // model root.
           Transform clothItemParent = modelPool[AppLocalData.currModelId].transform.Find(AppLocalData.modelsClothItemInternalName + clothItem.clothItemId);
           Renderer[] renders = clothItemParent.GetComponentsInChildren<Renderer>(true);
           foreach (Renderer render in renders)
           {
               SetOutLineMaterial(render);
           }
           AppLocalData.currClothItemId = clothItem.clothItemId;
        }
    }
    /// <summary>
    /// Toggles between the outline and default materials. Unlike the bump-mode toggle, texture and
    /// tiling are kept, so the part still shows its fabric while selected.
    /// </summary>
    private void SetOutLineMaterial(Renderer modelItemRender)
    {
        Vector2 pre_Scale = modelItemRender.material.mainTextureScale;
        Texture tmp_Texture = modelItemRender.material.mainTexture;
        if (modelItemRender.material.name != "outLined")
        {
            modelItemRender.material = outLinedMaterial;
            modelItemRender.material.name = "outLined";
        }
        else
        {
            modelItemRender.material = defaulMaterial;
        }
        modelItemRender.material.mainTextureScale = pre_Scale;
        modelItemRender.material.mainTexture = tmp_Texture;
    }
    /// <summary>
    /// Reverts every renderer wearing an "outLined" material to the default material, inactive
    /// parts included. Its texture and tiling are carried across the swap. Other renderers get the
    /// same texture and tiling written back.
    /// </summary>
    private void RemoveOutLineMaterials()
    {
        Renderer[] renderers = modelPool[AppLocalData.currModelId].GetComponentsInChildren<Renderer>(true);
        if (renderers != null)
        {
            foreach (Renderer render in renderers)
            {
                Vector2 pre_Scale = render.material.mainTextureScale;
                Texture tmp_Texture = render.material.mainTexture;
                if (render.material.name == "outLined")
                {
                    render.material = defaulMaterial;
                    render.material.mainTextureScale = pre_Scale;
                }
                render.material.mainTextureScale = pre_Scale;
                render.material.mainTexture = tmp_Texture;
            }
        }
    }
    /// <summary>
    /// A collider is needed for pointer clicks to hit the part; one that already exists is reused.
    /// </summary>
    private void SetScaleMeshCollider (Renderer render)
    {
        if (render.gameObject.GetComponent<MeshCollider>() == null)
        {
            render.gameObject.AddComponent<MeshCollider>();
        }
    }
    private void RemoveScaleMeshCollider(Renderer render)
    {
        if (render.gameObject.GetComponent<MeshCollider>() != null)
        {
            Destroy(render.gameObject.GetComponent<MeshCollider>());
        }
    }
    /// <summary>
    /// For each cloth item in AppLocalData.clothItemsData, finds its group under the model and
    /// marks the renderers below with the group's id. Ids with no matching group are skipped.
    /// </summary>
    private void SetRenderClothItemDataCompnt(int modelID)
    {
        for (int i = 0; i < AppLocalData.clothItemsData.Count; i++)
           {
              int clothItemId = AppLocalData.clothItemsData[i].elementid;
              Transform clothItem = modelPool[modelID].transform.Find(AppLocalData.modelsClothItemInternalName + clothItemId);
              if (clothItem != null)
              {
                  //add components and set 
                  SetCompnt(clothItem.gameObject, clothItemId);
              }
           }
    }
    /// <summary>
    /// Only renderers that lack the component get one, so a renderer already marked keeps its first
    /// id.
    /// </summary>
    private void SetCompnt(GameObject clothItem,int clothItemId)
    {
        Renderer[] renderers = clothItem.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer render in renderers)
        {
            if (render.gameObject.GetComponent<RenderClothItemData>() == null)
            {
                render.gameObject.AddComponent<RenderClothItemData>();
                RenderClothItemData data = render.gameObject.GetComponent<RenderClothItemData>();
                data.clothItemId = clothItemId;
            }
        }
    }
    /// <summary>
    /// Returns the parts listed by the group's UnderwearItemController, or null when the current
    /// model has no group for that id. The group object is expected to carry that controller.
    /// </summary>
    public Renderer[] GetUnderwearRenders(int clothItemId)
    {
        Transform underwear = modelPool[AppLocalData.currModelId].transform.Find(AppLocalData.modelsClothItemInternalName + clothItemId);
        return underwear != null ? underwear.gameObject.GetComponent <UnderwearItemController>().UnderwearItems : null;
    }
}
