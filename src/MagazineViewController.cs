/*
 * Builds a magazine page from the last screenshot. When the view loads, the screenshot becomes the
 * model image, the 3D model is hidden and a menu of cover textures is built. Picking a cover sets
 * it as the background and opens the editing panel, which lists the current model's textures as
 * movable items. Saving asks the scene controller to save and shows the screenshot as the result.
 * currViewPanel, set only by SetPanelActive, drives back navigation one panel at a time, and
 * unloading restores the model and camera and frees the screenshot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MagazineViewController : ViewController
{
   [Header("Cloth item Menu")]
   [SerializeField]
   private Button magazineMenuBttnPrefab = default;
   [SerializeField]
   private GameObject magazineMenuContent = default;


   [Header("UI")]
   [SerializeField]
   private GameObject mainViewPanel = default;
   [SerializeField]
   private GameObject mainMenuPanel = default;
   [SerializeField]
   private GameObject transpMenuPanel = default;
   [SerializeField]
   private GameObject resultPanel = default;
   [SerializeField]
   private GameObject viewBackground = default;
   [SerializeField]
   private GameObject bttnAdd = default;
   [SerializeField]
   private GameObject bttnHome = default;

   [Header("New Magazine canvas")]
   [SerializeField]
   private GameObject newMagazineCanvas = default;
   [SerializeField]
   private RawImage magazineBG = default;
   [SerializeField]
   private RawImage magazineModel = default;
   [SerializeField]
   private GameObject magazineTexturePrefab = default;
   [SerializeField]
   private GameObject magazineTextureContent = default;

   [Header("Result Magazine canvas")]
   [SerializeField]
   private Image magazineResult = default;

   private enum ViewPanels
   {
      mainView,
      newMagazine,
      resultPanel
   }
   /// <summary>
   /// Holds mainView, the first enum member, until SetPanelActive sets it. OnCloseView reads it to
   /// step back: result to editing, editing to main, and main closes the view.
   /// </summary>
   private ViewPanels currViewPanel;

   protected override void AfterViewLoad()
   {
      sceneController.SetCurrentView(GlobalConstant.UIName.MagazineViewCanvas);
      InitView();
   }

   protected override void BeforeViewUnload()
   {
      // Undoes what InitView changed: the 3D model is shown again and the camera zoom is reset.
      sceneController.SetLastActiveView(GlobalConstant.UIName.MagazineViewCanvas);
      sceneController.ModelsManager.SetActiveModel(true);
      sceneController.ResetCameraZoom();
      // Both RawImages drop their textures before the screenshot is destroyed and unused assets
      // are unloaded, so nothing on this view still points at them.
      magazineBG.texture = null;
      magazineModel.texture = null;
      Destroy(ScreenShot.LastScreenShot);
      Resources.UnloadUnusedAssets();
   }

   protected override void OnBackView()
   {
      // Back follows the same panel-by-panel steps as the close button.
      OnCloseView();
   }

   private void InitView()
   {
      // Shows the last screenshot in the model image and hides the 3D model before the covers
      // load.
      magazineModel.texture = ScreenShot.LastScreenShot;
      sceneController.ModelsManager.SetActiveModel(false);
      LoadMagazineCover();
   }


   /// <summary>
   /// Laod Magazine Covers
   /// </summary>
   private void LoadMagazineCover()
   {
      if(magazineMenuBttnPrefab != null && magazineMenuContent != null)
      {
         // Destroy takes effect at the end of the frame, so the old buttons remain until then
         // while the new ones are added.
         ClearContentValues(magazineMenuContent);
         string path = "Magazine";
         // Loads every texture under the Magazine resources path into
         // ResourcesHelper.userTexturesList, keyed by that path, before the loop reads it.
         ResourcesHelper.LoadAllResourseTexture(path);
         foreach (KeyValuePair<string, Texture2D> DicText in ResourcesHelper.userTexturesList[path].textures)
         {
            if (ResourcesHelper.userTexturesList.ContainsKey(path))
            {
               Button bttnItem = Instantiate(magazineMenuBttnPrefab);
               bttnItem.transform.SetParent(magazineMenuContent.transform);
               bttnItem.transform.localScale = Vector3.one;

               Texture2D tex = DicText.Value;
               if (tex != null)
               {
                  bttnItem.GetComponentInChildren<RawImage>().texture = tex;
               }
               // The listener captures this iteration's texture and reads its name on click;
               // OnMagazineBttnClick uses that name to look the texture up again.
               bttnItem.onClick.AddListener(() => OnMagazineBttnClick(path, (tex).name));
            }
         }
      }
      else
      {
         Debug.Log("MagazineViewcontroller prefab missing");
      }
   }
   /// <summary>
   /// Open new magazine Frame and Load Magazine Background from cover
   /// </summary>
   /// <param name="path">Path</param>
   /// <param name="name">Name</param>
   private void OnMagazineBttnClick(string path, string name)
   {
      magazineBG.texture = ResourcesHelper.GetUserTexture(path, name);
      SetPanelActive(ViewPanels.newMagazine);
   }

   public void OnCloseView()
   {
      switch (currViewPanel)
      {
         case ViewPanels.mainView:
            UIManager.Instance.AvtiveMainCanvas(true);
            gameObject.SetActive(false);
            break;
         case ViewPanels.newMagazine:
            SetPanelActive(ViewPanels.mainView);
            break;
         case ViewPanels.resultPanel:
            SetPanelActive(ViewPanels.newMagazine);
            break;
         default:
            UIManager.Instance.AvtiveMainCanvas(true);
            gameObject.SetActive(false);
            break;
      }
   }

   /// <summary>
   /// Save magazine to local file
   /// </summary>
   public void OnSaveChange()
   {
      // Saves first, then the result panel shows ScreenShot.LastScreenShot through SetResultImage.
      sceneController.SaveMagazine();
      SetPanelActive(ViewPanels.resultPanel);
   }

   public void OnBackHome()
   {
      SetPanelActive(ViewPanels.mainView);
   }

   public void OnAddTextToNewMG()
   {
      UIManager.Instance.OpenAddTextDlg("请输入标题", "NewMagazineAddTextCallBack");
   }

   private void ClearContentValues(GameObject content)
   {
      foreach (Transform t in content.transform)
      {
         Destroy(t.gameObject);
      }
   }

   /// <summary>
   /// Turns off six elements, then enables the target panel's set; mainMenuPanel and viewBackground
   /// are not reset here and are set in each case instead. The default case changes nothing more
   /// and leaves currViewPanel as it was.
   /// </summary>
   private void SetPanelActive(ViewPanels aPanel)
   {
      mainViewPanel.SetActive(false);
      newMagazineCanvas.SetActive(false);
      resultPanel.SetActive(false);
      bttnAdd.SetActive(false);
      bttnHome.SetActive(false);
      transpMenuPanel.SetActive(false);
      switch (aPanel)
      {
         case ViewPanels.mainView:
            currViewPanel = ViewPanels.mainView;
            bttnAdd.SetActive(false);
            mainMenuPanel.SetActive(true);
            viewBackground.SetActive(true);
            mainViewPanel.SetActive(true);
            break;
         case ViewPanels.newMagazine:
            currViewPanel = ViewPanels.newMagazine;
            mainMenuPanel.SetActive(false);
            transpMenuPanel.SetActive(true);
            viewBackground.SetActive(false);
            // Editing items are rebuilt every time this panel opens, so item positions are not
            // kept between visits.
            LoadMagazineModelTextures();
            newMagazineCanvas.SetActive(true);
            break;
         case ViewPanels.resultPanel:
            currViewPanel = ViewPanels.resultPanel;
            viewBackground.SetActive(true);
            mainMenuPanel.SetActive(true);
            bttnHome.SetActive(true);
            SetResultImage();
            resultPanel.SetActive(true);
            break;
         default:
            break;
      }
   }

   private void SetResultImage()
   {
      magazineResult.sprite = ResourcesHelper.TextureToSprite(ScreenShot.LastScreenShot);
   }

   /// <summary>
   /// Change magazine model size
   /// </summary>
   /// <param name="value">Value</param>
   public void ChangeMagazineModelSize(float value)
   {
      // Scales x and y by the same value and keeps z at 1: a value of 1.5 gives (1.5, 1.5, 1).
      magazineModel.transform.localScale = new Vector3(value, value, 1);
   }
   /// <summary>
   /// Load editable magazine model textures
   /// </summary>
   public void LoadMagazineModelTextures()
   {
      ClearContentValues(magazineTextureContent);
      // Textures come from the model selected by AppLocalData.currModelId; an empty dictionary
      // creates no items.
      IDictionary<string, Texture> userTexturesDic = sceneController.ModelsManager.GetModelTexturesForMagazine(AppLocalData.currModelId);
      if (userTexturesDic.Count > 0)
      {
         int index = 1;
         foreach (Texture userTex in userTexturesDic.Values)
         {
            GameObject magazineTextureObj = Instantiate(magazineTexturePrefab);
            magazineTextureObj.transform.SetParent(magazineTextureContent.transform);
            magazineTextureObj.transform.localScale = Vector3.one;
            // Keeps the local x and y and sets z to 0 so the item sits on the canvas plane.
            magazineTextureObj.transform.localPosition = new Vector3(magazineTextureObj.transform.localPosition.x, magazineTextureObj.transform.localPosition.y, 0);
            magazineTextureObj.GetComponentInChildren<RawImage>().texture = userTex;

            // Each item gets the magazine screenshot camera and a 1-based id in dictionary order,
            // so three textures get ids 1, 2 and 3.
            magazineTextureObj.GetComponent<MagazineZoomMove>().MainCamera = sceneController.MagazineScreenShotCamera;
            magazineTextureObj.GetComponent<MagazineZoomMove>().MagazineItemId = index;
            index++;
         }
      }
   }
}
