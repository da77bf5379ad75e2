/*
 * Lets the user pick pattern sprites for the parts of the current model. The menu lists the
 * model's cloth items. Choosing one loads the sprites stored under a resource path built from the
 * current category, the item's folder name and the model id, with one button per sprite. Pressing
 * a sprite button swaps it onto the model and turns the model around when the item is flagged
 * turnBack. Opening and closing the view reset camera zoom and model position, and closing either
 * keeps or discards the changes through the scene controller before showing the main canvas again.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailsViewController : ViewController {
    [Header("Cloth item Menu")]
    [SerializeField]
    private Button clothItemMenuBttnPrefab;
    [SerializeField]
    private GameObject clothItemMenuContent;

    [Header("Cloth Item")]
    [SerializeField]
    private Button clothItemBttnPrefab;
    [SerializeField]
    private GameObject clothItemListContent;

    /// <summary>
    /// Id of the cloth item whose sprites are listed. The menu builder sets it to the first valid
    /// item, and menu clicks update it.
    /// </summary>
    private int currMenuID;
    private Image currClothItemMenuImage;

    protected override void AfterViewLoad() {
        sceneController.SetCurrentView(GlobalConstant.UIName.DetailsCanvas);

        InitView();
    }

    /// <summary>
    /// Undoes this view's model and camera adjustments and records it as the last active view
    /// before unused assets are released.
    /// </summary>
    protected override void BeforeViewUnload() {
        sceneController.ModelsManager.ResetModelPosition();
        sceneController.SetLastActiveView(GlobalConstant.UIName.DetailsCanvas);
        sceneController.ResetCameraZoom();

        Resources.UnloadUnusedAssets();
    }

    protected override void OnBackView() {
        this.OnCloseView();
    }

    private void InitView() {
        this.LoadClothItemMenu();
        this.LoadClothItems(currMenuID);
        sceneController.ResetCameraZoom();
        sceneController.ModelsManager.ResetModelPosition();
    }

    /// <summary>
    /// Discards pending design changes; OnKeepChange does the same but passes true to keep them.
    /// </summary>
    public void OnCloseView() {
        sceneController.KeepDesignChanges(false);
        UIManager.Instance.AvtiveMainCanvas(true);
    }

    public void OnKeepChange() {
        sceneController.KeepDesignChanges(true);
        UIManager.Instance.AvtiveMainCanvas(true);
    }

    private void LoadClothItemMenu() {
        if (clothItemMenuBttnPrefab != null && clothItemMenuContent != null) {
            this.ClearClothItemMenu();

            int itemsLength = AppLocalData.modelsData[AppLocalData.currModelId].clothItemsId.Length;

            if (itemsLength > 0) {
                // The first button shown need not be index 0, because ids of -1 or ids missing
                // from clothItemsData are skipped. The flag marks the first item actually added.
                bool firstActive = false;

                for (int i = 0; i < itemsLength; i++) {
                    int itemId = AppLocalData.modelsData[AppLocalData.currModelId].clothItemsId[i];

                    if (itemId != -1 && AppLocalData.clothItemsData.ContainsKey(itemId)) {
                        Button bttn = Instantiate(clothItemMenuBttnPrefab);
                        bttn.transform.SetParent(clothItemMenuContent.transform);
                        bttn.transform.localScale = Vector3.one;
                        bttn.GetComponentInChildren<Text>().text = LanguageHelper.Traslate(AppLocalData.clothItemsData[itemId].title);
                        // Second Image in the button's hierarchy, the one toggled as the selection
                        // marker.
                        Image activeImage = bttn.GetComponentsInChildren<Image>()[1];

                        if (firstActive == false) {
                            activeImage.gameObject.SetActive(true);
                            currClothItemMenuImage = activeImage;
                            firstActive = true;
                            currMenuID = itemId;
                        }
                        else {
                            activeImage.gameObject.SetActive(false);
                        }

                        bttn.onClick.AddListener(() => { OnClothItemMenuBttnClick(itemId, activeImage); });
                    }
                }
            }
        }
    }

    private void OnClothItemMenuBttnClick(int menuItemId, Image activeImage) {
        currMenuID = menuItemId;
        currClothItemMenuImage.gameObject.SetActive(false);
        currClothItemMenuImage = activeImage;
        currClothItemMenuImage.gameObject.SetActive(true);

        this.LoadClothItems(menuItemId);
    }

    private void ClearClothItemMenu() {
        foreach (Transform child in clothItemMenuContent.transform) {
            Destroy(child.gameObject);
        }
    }

    private void LoadClothItems(int clothItemsMenuId) {
        if (clothItemBttnPrefab != null && clothItemListContent != null) {
            // For example, category 2, item folder x and model 5 give the key buwei2/x/5.
            string resKey = "buwei" + AppLocalData.currCategoryId + "/" + AppLocalData.clothItemsData[clothItemsMenuId].fname + "/" + AppLocalData.currModelId;
            ResourcesHelper.LoadAllResourseSprite(resKey);

            this.ClearPatternBttn();

            // Relies on the load above having added an entry under resKey; the dictionary indexer
            // throws if it is missing.
            if (ResourcesHelper.spritesList[resKey].sprites.Count > 0) {
                foreach (var item in ResourcesHelper.spritesList[resKey].sprites.Values) {
                    // Per-iteration copy so each button's handler captures its own sprite.
                    Sprite currItem = item;
                    Button bttn = Instantiate(clothItemBttnPrefab);
                    bttn.transform.SetParent(clothItemListContent.transform);
                    bttn.transform.localScale = Vector3.one;
                    bttn.GetComponent<Image>().sprite = currItem;
                    // The label is hidden so the button shows only the sprite.
                    bttn.GetComponentInChildren<Text>().enabled = false;

                    bttn.onClick.AddListener(() => { OnClothItemBttnClick(clothItemsMenuId, currItem.name); });
                }
            }
        }
    }

    private void ClearPatternBttn() {
        foreach (Transform child in clothItemListContent.transform) {
            Destroy(child.gameObject);
        }
    }

    private void OnClothItemBttnClick(int clothItemId, string name) {
        sceneController.ModelsManager.SwapClothItem(clothItemId, name);
        // Items flagged turnBack turn the model to 180 degrees; all others set it back to 0.
        float degrees = AppLocalData.clothItemsData[clothItemId].turnBack == true ? 180f : 0f;
        sceneController.ModelsManager.RotateModel(degrees);
    }
}
