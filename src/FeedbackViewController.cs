/*
 * Feedback screen. On load it hides the image preview and clears the text. On confirm it reads the
 * selected toggle's feedback type and sends the image, type and text, then returns to the personal
 * center.
 */
using UnityEngine;
using UnityEngine.UI;
public class FeedbackViewController : ViewController
{
	#region Feedback_variables
	[Header("Feedback  values")]
	[SerializeField] RawImage UploadFeedbackImage;
	[SerializeField] ToggleGroup fBackToggleGroup;
	[SerializeField] InputField fBacktext;
    #endregion


    #region Functions
    protected override void AfterViewLoad()
	{
		sceneController.SetCurrentView(GlobalConstant.UIName.FeedbackViewCanvas);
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

	void InitView()
	{
		UploadFeedbackImage.gameObject.SetActive(false);
		fBacktext.text = string.Empty;
	}

    public void OnCloseView()
	{
        sceneController.LoadAppView(GlobalConstant.UIName.PersonalCenterViewCanvas);
    }

	public void OnKeepChange()
	{
		Toggle toggle = fBackToggleGroup.GetActive();
		// With no toggle on in the group, the type falls back to 0.
		var type = toggle != null ? toggle.GetComponent<FeedbackTypeData>().FeedbackType : 0;
		// Feedback without text or without a shown image is dropped silently, but the screen still
		// closes.
		if (!string.IsNullOrEmpty(fBacktext.text) && UploadFeedbackImage.gameObject.activeSelf)
		{   
			BackendServerHelper.instance.OnFeedBack((Texture2D)UploadFeedbackImage.texture, type, fBacktext.text);
        }
        sceneController.LoadAppView(GlobalConstant.UIName.PersonalCenterViewCanvas);
    }
    #endregion
}
