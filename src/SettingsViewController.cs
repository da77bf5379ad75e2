/*
 * Drives the settings screen: it shows the user's phone number, switches between the main panel
 * and the info, help and two-step password-change panels, and handles logout or quitting. A
 * password change runs as a chain. A code is requested for the phone, and a countdown in Update
 * keeps the send button hidden for 60 seconds. The server then checks the code, and only after
 * that does step 2 collect the new password and post it with the same phone and code. The flags
 * isShowingPanel and isChangePWPanel record whether a sub-panel is open, and OnCloseView reads
 * them to decide whether back leaves the screen or returns to the main panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using NetworkData;


// 设置界面

public class SettingsViewController : ViewController 
{
	// 退出登录时载入的场景
	[SerializeField]
	private string sceneToLoad;

	#region 主要界面的UI
	[Header("UI")]
	[SerializeField]
	private GameObject mainPanel;
	[SerializeField]
	private GameObject showInfoPanel;
	[SerializeField]
	private GameObject showHelpPanel;
	[SerializeField]
	private GameObject registerPanel;
	[SerializeField]
	private GameObject registerPanelStep2;
	[SerializeField]
	private GameObject errorPanel;
	[SerializeField]
	private Text errorText;
	#endregion



	[Header("Personal Information")]
	#region 玩家的个人信息
	[SerializeField]
	private Text userPhone;       
	#endregion

	[Header("Login fields")]
	#region 登陆函数的文本框
	[SerializeField]
	private InputField registerPhoneField;
	[SerializeField]
	private InputField registerCodeField;
	[SerializeField]
	private InputField newPasswordField;
	[SerializeField]
	private InputField newPasswordReField;	
	#endregion

	[Header("Send code button and texts")]
	#region 发送短信验证码按钮和读秒字符
	[SerializeField]
	private GameObject sendCodeBttn;
	[SerializeField]
	private Text sendCodeWaitingText;
	#endregion
	// 用于判断是否打开的是信息界面
	bool isShowingPanel;
	// 是否在修改密码界面
	bool isChangePWPanel;
	// 短信倒计时
	float sendCodeTime;
	protected override void Update () 
	{					
		base.Update();
		// After OnSendCodeResquest sets 60 the text reads 60秒, and half a second later 59.5 shows
		// as 59秒 because the cast truncates. Once the value drops below 0, the else branch
		// restores the button every frame. The field starts at 0, so the first frame counts it
		// just below 0 and the button appears.
		if(sendCodeTime >= 0 && sendCodeTime <= 60)
		{
			sendCodeTime -= Time.deltaTime;
			sendCodeWaitingText.text = ((int)sendCodeTime).ToString() + "秒";
		}
		else
		{
			sendCodeBttn.SetActive(true);
			sendCodeWaitingText.gameObject.SetActive(false);
		}
	}

	protected override void AfterViewLoad()
	{
		sceneController.SetCurrentView(GlobalConstant.UIName.SettingsViewCanvas);
		InitView();    
	}
	protected override void BeforeViewUnload ()
	{
		Resources.UnloadUnusedAssets();
	}
	// 反回按键
	protected override void OnBackView()
	{
		OnCloseView();
	}

	// 重置界面
	void InitView()
	{
		// Clearing both flags makes the next back press leave the screen instead of closing a
		// sub-panel.
		isShowingPanel = false;
		isChangePWPanel = false;

		userPhone.text = AppLocalData.userInfoData.UserPhone;

		SetMainViewActive(true);
	}

	//设置主要界面的UI是否显示
	void SetMainViewActive(bool active)
	{
		// True shows the main panel and hides every sub-panel, while false would hide the main
		// panel and show all sub-panels at once; this class only passes true.
		mainPanel.SetActive(active);
		registerPanel.SetActive(!active);
		showInfoPanel.SetActive(!active);
		showHelpPanel.SetActive(!active);
		registerPanelStep2.SetActive(!active);
	}

	// 关闭界面
	public void OnCloseView()
	{
		// Back works in two levels: with no sub-panel open it loads the personal center view,
		// otherwise it clears both flags and returns to the main panel.
		if(!isShowingPanel && !isChangePWPanel)
		{
			sceneController.LoadAppView(GlobalConstant.UIName.PersonalCenterViewCanvas);
		}
		else
		{
			isShowingPanel = false;
			isChangePWPanel = false;
			SetMainViewActive(true);
		}
	}

	// 继续使用
	public void OnKeepChange()
	{
		sceneController.LoadAppView(GlobalConstant.UIName.PersonalCenterViewCanvas);
	}   

	// 退出登陆
	public void OnQuit(bool loadLogin)
	{
		// The logged-out flag is saved before the local data is deleted; loadLogin chooses between
		// loading the scene named in sceneToLoad and quitting the app.
		AppLocalData.userInfoData.LoginSuccessful = false;
		AppLocalData.SavePersonalInfomation();
		// The user's local data, the avatar too, is gone before the login scene loads its pictures.
		AppLocalData.DeleteLocalPersonalInfoData();
		if(loadLogin)
		{
			SceneManager.LoadScene(sceneToLoad);
		}
		else
		{
			Application.Quit();
		}
	}

	// 修改密码
	public void OnChangePassword()
	{
		isChangePWPanel = true;
		// The phone field is prefilled from the stored number; mainPanel stays active under the
		// register panel, and the flag lets OnCloseView close it.
		registerPhoneField.text = AppLocalData.userInfoData.UserPhone;
		registerPanel.SetActive(true);
	}

	// 显示游戏说明信息或帮助信息
	public void OnShowInfoPanel(bool isHelpPanel)
	{
		isShowingPanel = true;
		mainPanel.SetActive(false);
		showInfoPanel.SetActive(!isHelpPanel);
		showHelpPanel.SetActive(isHelpPanel);
	}

	// 往服务器发出请求发送短信并开始读秒
	public void OnSendCodeResquest()
	{
		// 如果有phone Field文本框
		if(registerPhoneField)
		{
			// 如果文本框不为空
			if(!string.IsNullOrEmpty(registerPhoneField.text))
			{
				// 隐藏短信发送按钮并让读秒文本显示出来
				sendCodeBttn.SetActive(false);
				// StartCoroutine runs the coroutine up to its first yield, so the request is
				// already sent when the 60-second countdown is set.
				StartCoroutine(SendPhoneToServer(registerPhoneField.text));
				sendCodeTime = 60;
				sendCodeWaitingText.text = ((int)sendCodeTime).ToString() + "秒";
				sendCodeWaitingText.gameObject.SetActive(true);
			}
			// 文本框为空则发出错误提示
			else
			{			
				errorText.text = LanguageHelper.Traslate("手机号码是空的");
				errorPanel.SetActive(true);
			}            
		}
		// 如果没有phone Field则抛出异常
		else
		{
			throw new UnityException("phoneField could not be found, ensure that it is add in LoginController.");
		}
	}

	// 发请求发送短信到服务器并尝试获取返回值
	IEnumerator SendPhoneToServer(string phone)
	{		
        WWWForm formData = new WWWForm();

		formData.AddField("phone", phone);

		var webRequest = UnityWebRequest.Post(LoginController.phoneCodeUrl, formData);
		yield return webRequest.SendWebRequest();
		// Errors, response headers and body are only logged and the view shows nothing, so the
		// countdown runs whatever the result.
		if(webRequest.isNetworkError || webRequest.isHttpError)
		{
			Debug.Log(webRequest.error);
		}
		else
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder ();
			foreach(KeyValuePair<string, string> dict in webRequest.GetResponseHeaders())
			{
				builder.Append (dict.Key).Append (": \t[").Append (dict.Value).Append ("]\n");
			}
			Debug.Log (builder.ToString ());
			
			Debug.Log(webRequest.downloadHandler.text);
		}
	}
	
	// 进行短信验证，在服务器的验证码页面对我们提供的数据进行比对
	public void OnVerifyCode()
	{
		// 如果phone Field和code Field不为空
		if(!string.IsNullOrEmpty(registerPhoneField.text) && !string.IsNullOrEmpty(registerCodeField.text))
		{
		
			// 在输入验证码后按下验证按钮开始与服务器主动连接
			StartCoroutine(VerifyCodeInServer(registerPhoneField.text, registerCodeField.text));
		}
		// 如果有一个为空则显示错误提示
		else
		{
			errorText.text = LanguageHelper.Traslate("手机号码或验证码是空的");
			errorPanel.SetActive(true);
		}     
	}

	// 读取来自服务器的短信验证码并返回是否成功
	IEnumerator VerifyCodeInServer(string phone, string code)
	{
		WWWForm formData = new WWWForm();
		
		formData.AddField("phone", phone);
		formData.AddField("code", code);
		
		var webRequest = UnityWebRequest.Post (LoginController.checkCodeUrl, formData);
		
		yield return webRequest.SendWebRequest ();

		if(webRequest.isNetworkError || webRequest.isHttpError)
		{
			Debug.Log(webRequest.error);
		}
		else
		{
			// Only a 200 reply is parsed, and a status of 0 in the returned JSON means the code
			// matched; network or HTTP errors are only logged.
			if(webRequest.responseCode == 200)
			{
				// 通过string返回服务器的响应结果
				string jsonStr = webRequest.downloadHandler.text;
				ServerLoginData serverData = new ServerLoginData();
				// 将结果逆Json到serverData中
				JsonUtility.FromJsonOverwrite (jsonStr, serverData);
				// 验证码验证成功
				if(serverData.status == 0)
				{
					// Step 2 starts with empty password fields, while the phone and code fields
					// keep their values because the reset request sends them again.
					newPasswordField.text = string.Empty;
					newPasswordReField.text = string.Empty;
					registerPanel.SetActive(false);
					registerPanelStep2.SetActive(true);
				}
				// 显示和输出错误信息
				else
				{
					if(errorText)
					{
						errorText.text = serverData.msg;
						errorPanel.SetActive(true);
					}
				}
			}
		}
	}

	// 向服务器重置密码
	public void OnRegisterResetToServer()
	{
		// 如果password和repassword的field存在
		if(newPasswordField && newPasswordReField)
		{
			// 如果2次密码相同
			if(newPasswordField.text == newPasswordReField.text)
			{
				// 如果密码框都不为空
				if(!string.IsNullOrEmpty(newPasswordField.text) && !string.IsNullOrEmpty(newPasswordReField.text))
				{
					// Phone and code are read from the step-1 fields at this moment, so they must
					// still hold the values that were verified.
					StartCoroutine(RegisterResetToServer(LoginController.resetPassByCodeUrl, registerPhoneField.text, newPasswordField.text, registerCodeField.text));
				}
				// 否则显示错误提示说密码框为空
				else
				{
					errorText.text = LanguageHelper.Traslate("参数不能是空的");
					errorPanel.SetActive(true);
				}
			}
			// 显示错误提示说两次密码不一致
			else
			{
				errorText.text = LanguageHelper.Traslate("两次密码不一致");
				errorPanel.SetActive(true);
			}
		}		
		else
		{
			throw new UnityException("passWordField could not be found, ensure that it is add in LoginController.");
		}
	}
	
	// 往服务器发送密码
	IEnumerator RegisterResetToServer(string serverUrl, string phone, string password, string code)
	{
		WWWForm formData = new WWWForm();

		formData.AddField("phone", phone);
		formData.AddField("code", code);
		formData.AddField("password", password);

		var webRequest = UnityWebRequest.Post(serverUrl, formData);	
		yield return webRequest.SendWebRequest();		
		// Unlike the code requests, a transport or HTTP error here is also shown in the error
		// panel.
		if(webRequest.isNetworkError || webRequest.isHttpError)
		{
			errorText.text = webRequest.error;
			errorPanel.SetActive(true);
			Debug.Log(webRequest.error);
		}
		else
		{
			if(webRequest.responseCode == 200)
			{
				string jsonStr = webRequest.downloadHandler.text;
				ServerLoginData serverData = new ServerLoginData();
				JsonUtility.FromJsonOverwrite (jsonStr, serverData);
				// 如果修改密码成功，则重新载入设置界面
				if(serverData.status == 0)
				{
					// Success reloads this same view rather than staying on step 2.
					sceneController.LoadAppView(GlobalConstant.UIName.SettingsViewCanvas);
				}
				// 否则输出错误信息并显示
				else
				{
					if(errorText)
					{
						errorText.text = serverData.msg;
						errorPanel.SetActive(true);
					}
				}
			}
		}
	}
}
