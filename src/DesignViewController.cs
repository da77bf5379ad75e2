/*
 * Lists saved designs grouped by clothing category. On load it builds one menu button per
 * category, highlights the first, and fills the design list with that category's active designs.
 * Choosing a category moves the highlight marker and rebuilds the list. Each design preview gets
 * an edit button and a delete button. Edit stores the design's category, model and id in
 * AppLocalData and opens the main view; delete deactivates the design, removes its screenshot,
 * saves and rebuilds the list. The highlighted marker and current menu id are fields shared by the
 * menu and list builders, so the menu must be built before the first list load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DesignViewController : ViewController
{
    [Header("Clothes Category Menu")]
    [SerializeField]
    private Button clothesMenuBttnPrefab;
    [SerializeField]
    private GameObject clothesMenuContent;

    [Header("Design panels")]
    [SerializeField]
    private GameObject designPrevPrefab;
    [SerializeField]
    private GameObject designListContent;
    [SerializeField]
    private GameObject emptyPrevPrefab;

    /// <summary>
    /// Marker image of the highlighted category button. OnClothesMenuBttnClick hides it before
    /// switching, so LoadClothesMenu must set it before any click.
    /// </summary>
    private Image currClothMenuImage;
    private int currMenuID;

    protected override void AfterViewLoad()
    {
        sceneController.SetCurrentView(GlobalConstant.UIName.DesignViewCanvas);

        InitView();
    }

    protected override void BeforeViewUnload()
    {
        Resources.UnloadUnusedAssets();
    }

    protected override void OnBackView()
    {
        OnCloseView();
    }

    private void InitView()
    {
        // Runs first because it sets currMenuID to the first category's id, which the list load
        // uses. With no categories the id stays at its default of 0.
        LoadClothesMenu();
        LoadDesigns(currMenuID);
    }

    public void OnCloseView()
    {
        sceneController.LoadAppView(GlobalConstant.UIName.PersonalCenterViewCanvas);
    }

    public void OnKeepChange()
    {
        sceneController.LoadAppView(GlobalConstant.UIName.PersonalCenterViewCanvas);
    }

    private void LoadClothesMenu()
    {
        if(clothesMenuBttnPrefab != null && clothesMenuContent != null)
        {
            // Destroy is deferred to the end of the frame, so old buttons disappear then rather
            // than at once.
            ClearContentValues(clothesMenuContent);

            for(int i = 0; i < AppLocalData.categoryData.Count; i++)
            {
                // Declared inside the loop so each click handler captures its own category id.
                int itemId = AppLocalData.categoryData[i].id;
                Button bttn = Instantiate(clothesMenuBttnPrefab);
                bttn.transform.SetParent(clothesMenuContent.transform);
                bttn.transform.localScale = Vector3.one;
                bttn.GetComponentInChildren<Text>().text = AppLocalData.categoryData[i].title;
                // Index 1 takes the second Image found; the search includes the button's own
                // object, and this one is toggled as the selection marker.
                Image activeImage = bttn.GetComponentsInChildren<Image>()[1];

                // The first category starts selected and becomes the current menu id; every other
                // button starts with its marker hidden.
                if (i == 0)
                {
                    activeImage.gameObject.SetActive(true);
                    currClothMenuImage = activeImage;
                    currMenuID = itemId;
                }
                else
                {
                    activeImage.gameObject.SetActive(false);
                }

                bttn.onClick.AddListener(() => { OnClothesMenuBttnClick(itemId, activeImage); });
            }
        }
    }

    private void ClearContentValues(GameObject content)
    {
        foreach (Transform child in content.transform)
        {
            Destroy(child.gameObject);
        }
    }

    private void OnClothesMenuBttnClick(int itemId, Image activeImage)
    {
        currMenuID = itemId;
        currClothMenuImage.gameObject.SetActive(false);
        currClothMenuImage = activeImage;
        currClothMenuImage.gameObject.SetActive(true);

        LoadDesigns(itemId);
    }

    /// <summary>
    /// The parameter shadows the field of the same name, so the delete handlers below capture the
    /// category passed in.
    /// </summary>
    private void LoadDesigns(int currMenuID)
    {
        if(designListContent != null && designPrevPrefab != null)
        {
            ClearContentValues(designListContent);
            int designsFound = 0;

            for (int i = 0; i < AppLocalData.designData.Count; i++)
            {
                // Deleted designs stay in the data with active set to false; this filter is what
                // hides them.
                if(AppLocalData.designData[i].active && AppLocalData.designData[i].idCategory == currMenuID)
                {
                    designsFound += 1;

                    GameObject prev = Instantiate(designPrevPrefab);
                    prev.transform.SetParent(designListContent.transform);
                    prev.transform.localScale = Vector3.one;

                    string[] uniqueTextures = GetUniqueDesignTextures(AppLocalData.designData[i].textures);

                    DesignCompController designController = prev.GetComponent<DesignCompController>();
                    designController.Create(AppLocalData.designData[i].previewName, uniqueTextures, AppLocalData.designData[i].idModel);

                    // The first button found is wired to edit and the second to delete, so this
                    // follows the order of the prefab hierarchy.
                    Button[] actionBttns = prev.GetComponentsInChildren<Button>();
                    int designID = AppLocalData.designData[i].idDesign;

                    if (actionBttns != null)
                    {
                        actionBttns[0].onClick.AddListener(() => { OnEditDesignClick(designID); });
                        actionBttns[1].onClick.AddListener(() => { OnDeleteDesignClick(designID, currMenuID); });
                    }
                }
            }

            // With no matching design, a single placeholder with a fixed message is shown instead,
            // if its prefab is set.
            if (designsFound == 0 && emptyPrevPrefab != null)
            {
                GameObject emptyPrev = Instantiate(emptyPrevPrefab);
                emptyPrev.transform.SetParent(designListContent.transform);
                emptyPrev.transform.localScale = Vector3.one;
                emptyPrev.GetComponentInChildren<Text>().text = "这个分类没有设计";
            }
        }
    }

    /// <summary>
    /// Keeps one copy of each texture name except the three excluded ones; for example [a, wood, a,
    /// b] gives two entries, a and b. A null entry would make ContainsKey throw.
    /// </summary>
    private string[] GetUniqueDesignTextures(string[] textures)
    {
        IDictionary<string, string> currItems = new Dictionary<string, string>();

        foreach (string texture in textures)
        {
            if(!currItems.ContainsKey(texture) && texture != "wood" && texture != "Null" && texture != "yaodaiPic")
            {
                currItems.Add(texture, texture);
            }
        }

        string[] currItemsArray = new string[currItems.Count];
        int i = 0;

        foreach (string item in currItems.Values)
        {
             currItemsArray[i] = item;
             i++;
        }

        return currItemsArray;
    }

    private void OnDeleteDesignClick(int designID, int menuId)
    {
        if (AppLocalData.designData.ContainsKey(designID))
        {
            // Deletion is soft: the entry is only marked inactive. Its screenshot is removed and
            // the data saved before the list is rebuilt for the same category.
            AppLocalData.designData[designID].active = false;
            ResourcesHelper.RemoveDesignSreenShot(AppLocalData.designData[designID].previewName);
            AppLocalData.SaveDesigns();
            LoadDesigns(menuId);
        }
        else
        {
            Debug.LogError("Design id:" + designID + "not exist (DesignViewController: OnEditDesigntClick)");
        }
    }

    private void OnEditDesignClick(int designID)
    {
        if (AppLocalData.designData.ContainsKey(designID))
        {
            // Sets the shared current ids read by the main view, and resets the selected cloth
            // item to 0.
            AppLocalData.currCategoryId = AppLocalData.designData[designID].idCategory;
            AppLocalData.currModelId = AppLocalData.designData[designID].idModel;
            AppLocalData.currDesignId = designID;
            AppLocalData.currClothItemId = 0;

            sceneController.LoadMainView();
            UIManager.Instance.AvtiveMainCanvas(true);
        }
        else
        {
            Debug.LogError("Design id:" + designID + "not exist (DesignViewController: OnEditDesigntClick)");
        }
    }
}
