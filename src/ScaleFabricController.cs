/*
 * Lets the user scale the fabric texture: a slider value v is broadcast as scale 5/v through
 * "ChangeSize". On load the slider is set from the current material's "_FabTex" scale. OnCloseView
 * posts that starting value again before returning, while OnKeepChange returns without posting, so
 * the slider's last broadcast stays in effect. Unloading resets model position, camera zoom and
 * the current clothing item id, and records this view as the last active one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScaleFabricController : ViewController
{
    [Header("Add fabric values")]

    [SerializeField]
    private Slider scaleSlider;
    [SerializeField]
    private InputField scaleInputField;
    [SerializeField]
    private Image scaleAllImage;
    [SerializeField]
    private Image scaleClothItemImage;


    private bool changeAllClothItems;
    private int selectecClothItem;

    private float tmpScaleValue;


    protected override void AfterViewLoad()
    {
        sceneController.SetCurrentView(GlobalConstant.UIName.scaleFabricViewCanvas);
        InitView();
    }

    protected override void BeforeViewUnload()
    {
        sceneController.ModelsManager.ResetModelPosition();
        sceneController.SetLastActiveView(GlobalConstant.UIName.scaleFabricViewCanvas);
        sceneController.ResetCameraZoom();
        AppLocalData.currClothItemId = 0;
        Resources.UnloadUnusedAssets();
    }

    protected override void OnBackView()
    {
        OnCloseView();
    }

    private void InitView()
    {
        if (Player.Instance.curMaterial != null)
        {
            // The inverse of the broadcast mapping: a texture scale x of 2.5 gives a slider value
            // of 2, and 5/2 in OnCloseView restores 2.5.
            tmpScaleValue = 5f / Player.Instance.curMaterial.GetTextureScale("_FabTex").x;
        }else
        {
            tmpScaleValue = 5f;
        }

        scaleSlider.value = tmpScaleValue;
        // Shows the slider value times 10, cut to two characters when the value is strictly
        // between 0 and 10, so 2.37 gives "23.7" and then "23"; a value of 10 shows "100" uncut.
        scaleInputField.text = scaleSlider.value > 0 && scaleSlider.value < 10 ? (scaleSlider.value * 10).ToString().Substring(0, 2) : (scaleSlider.value * 10).ToString();
        sceneController.ResetCameraZoom();
        sceneController.ModelsManager.ResetModelPosition();
        changeAllClothItems = true;
    }

    public void OnCloseView()
    {
        ObserverNotificationCenter.Instance.PostNotify("ChangeSize", 5f / tmpScaleValue);
        sceneController.LoadAppView(GlobalConstant.UIName.FabricCanvas);
    }

    public void OnKeepChange()
    {
        sceneController.LoadAppView(GlobalConstant.UIName.FabricCanvas);
    }

    public void OnMenuBttnChange(bool changeAll)
    {
        scaleAllImage.gameObject.SetActive(changeAll);
        scaleClothItemImage.gameObject.SetActive(!changeAll);
        changeAllClothItems = changeAll;
        if (!changeAll)
        {
            // Per-item mode adds the model scale component, and whole-model mode removes it.
            sceneController.ModelsManager.SetModelScaleCompnt();
        }else
        {
            sceneController.ModelsManager.RemoveModelScaleCompnt();
        }
    }

    public void OnSliderChange(float value)
    {

        scaleInputField.text = value > 0 && value < 10 ? (value * 10).ToString().Substring(0, 2) : (value * 10).ToString();
        // Larger slider values give smaller texture scales: 2 posts 2.5, and 5 posts 1.
        ObserverNotificationCenter.Instance.PostNotify("ChangeSize", 5f / value);
    }
}
