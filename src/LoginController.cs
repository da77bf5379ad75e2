/*
 * Signs a user in by phone and password, registers a new account or resets a password through a
 * phone code, then activates the next scene. Start clears stored personal data, applies the
 * language, shows the main panel and starts loading the target scene with activation held back. UI
 * callbacks check the fields and start coroutines that POST form data. Registration and reset
 * share the send-code and verify-code steps and a final request that ends in the login coroutine.
 * A successful login keeps the reply in a static field, copies it into local user data and
 * releases the scene. isForgotPassword, set when the register panel opens, picks the final
 * endpoint and whether a role is sent.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using NetworkData;

public class LoginController : MonoBehaviour
{
   [SerializeField]
   private string sceneToLoad = default;

   [Header("Scene main panels")]
   [SerializeField]
   private GameObject MainLoginPanel = default;
   [SerializeField]
   private GameObject RegisterPanel = default;
   [SerializeField]
   private GameObject RegisterPanelStep2 = default;
   [SerializeField]
   private GameObject errorPanel = default;

   [SerializeField]
   private Text errorText = default;

   [Header("Login fields")]
   [SerializeField]
   private InputField loginPhoneField = default;
   [SerializeField]
   private InputField loginPasswdField = default;
   [SerializeField]
   private InputField registerPhoneField = default;
   [SerializeField]
   private InputField registerCodeField = default;
   [SerializeField]
   private InputField newPasswordField = default;
   [SerializeField]
   private InputField newPasswordReField = default;

   [Header("Send code button and texts")]
   [SerializeField]
   private GameObject sendCodeBttn = default;
   /// <summary>
   /// Countdown label shown in place of sendCodeBttn while sendCodeTime counts down from 60.
   /// </summary>
   [SerializeField]
   private Text sendCodeWaitingText = default;

   [Header("User Role")]
   [SerializeField]
   private ToggleGroup toggleGroup = default;
   [SerializeField]
   private Toggle toggleDealer = default;
   [SerializeField]
   private Toggle toggleDesigner = default;
   [SerializeField]
   private Toggle toggleBrandSide =  default;
   [SerializeField]
   private Toggle toggleMerchants = default;

   [Header("Wait canvas")]
   [SerializeField]
   private GameObject waitingCanvas = default;

   /// <summary>
   /// Set in Start and used by LoadMainView, so LoadMainView must not run before Start.
   /// </summary>
   private AsyncOperation sceneLoadingOperation = default;

   public readonly string loginUrl = "https://www.catalogservice.example/appuser/login";
   public readonly string registerUrl = "https://www.catalogservice.example/appuser/register";
   public static readonly string resetPassByCodeUrl = "https://www.catalogservice.example/appuser/resetPassByCode";
   public static readonly string phoneCodeUrl = "https://www.catalogservice.example/userverify/send";
   public static readonly string checkCodeUrl = "https://www.catalogservice.example/userverify/check";


   /// <summary>
   /// Static, so the parsed login reply stays reachable from other code after this scene is
   /// replaced; every VerifyLogin response with code 200 overwrites it.
   /// </summary>
   public static ServerLoginData userServerLoginData = default;

   /// <summary>
   /// Identifies which one of the four panels SwapPanels shows.
   /// </summary>
   private enum Loginpanels
   {
      mainPanel,
      registerPanel,
      registerPanelStep2,
      errorpanel
   }

   private int keyCount = 0;
   /// <summary>
   /// True when the register panel was opened for a password reset; it selects the reset endpoint
   /// and suppresses sending and saving a role.
   /// </summary>
   private bool isForgotPassword = false;
   /// <summary>
   /// Seconds left before another code may be requested. Any negative value means no countdown is
   /// running, so Update shows the send button; it starts at -1.
   /// </summary>
   private float sendCodeTime = -1f;

   private void Awake()
   {
      // Awake runs before Start, so this shared flag is cleared before any other login setup.
      AppLocalData.isBackFromMainView = false;
   }

   void Start( )
   {
      // Delete all user data to request for login
      AppLocalData.DeleteLocalPersonalInfoData();

      // Applies the stored language before the first panel is shown.
      LoadLanguage(AppLocalData.currLanguage);

      isForgotPassword = false;
      sendCodeTime = -1f;

      SwapPanels(Loginpanels.mainPanel);
      // We load the scene in background and disable scene activation until login is finished
      sceneLoadingOperation = SceneManager.LoadSceneAsync(sceneToLoad);
      sceneLoadingOperation.allowSceneActivation = false;
      
   }

   /// <summary>
   /// Copies the user from the parsed login reply into local user data and saves it. It reads
   /// userServerLoginData.result.user, so it is only called after a status 0 reply.
   /// </summary>
   private void SaveLoginSettings()
   {
      AppLocalData.userInfoData.LoginSuccessful = true;
      AppLocalData.userInfoData.Token = userServerLoginData.result.token;
      AppLocalData.userInfoData.UserId = userServerLoginData.result.user.id;
      // The display name falls back to the phone: with an empty nickname and phone "123", UserName
      // becomes "123".
      AppLocalData.userInfoData.UserName = !string.IsNullOrEmpty(userServerLoginData.result.user.nickname) ? userServerLoginData.result.user.nickname : userServerLoginData.result.user.phone;
      AppLocalData.userInfoData.UserPhone = userServerLoginData.result.user.phone;
      AppLocalData.userInfoData.UserRole = userServerLoginData.result.user.identity;
      AppLocalData.userInfoData.UserServerIcon = userServerLoginData.result.user.headPhoto;
      AppLocalData.userInfoData.HowManyTimes = userServerLoginData.result.user.howManyTimes;
      AppLocalData.userInfoData.ExpirationTime = userServerLoginData.result.user.expirationTime;

      if (!string.IsNullOrEmpty(AppLocalData.userInfoData.UserServerIcon))
      {
         // The icon is fetched only when the reply names one; an empty icon path skips the
         // request.
         BackendServerHelper.OnGetImageFrom(AppLocalData.userInfoData.UserServerIcon);
      }

      // Every login sets the description to the same fixed prompt text.
      AppLocalData.userInfoData.UserDescription = "请输入个人介绍。";

      AppLocalData.SavePersonalInfomation();
   }

   /// <summary>
   /// Each frame, runs the send-code countdown and lets Return or keypad Enter trigger OnLogin.
   /// </summary>
   void Update()
   {
      // The countdown runs while 0 <= sendCodeTime <= 60. Once a frame's subtraction takes it
      // below zero, the next frame falls into the else branch and shows the button again.
      if(sendCodeTime >=0 && sendCodeTime <= 60)
      {
         sendCodeTime -= Time.deltaTime;
         // The label shows whole seconds by truncation: 59.7 is shown as 59 followed by the
         // seconds suffix.
         sendCodeWaitingText.text = ((int)sendCodeTime).ToString() + "秒";
      }
      else
      {
         // Outside the countdown this runs every frame, including before any code was requested.
         sendCodeBttn.SetActive(true);
         sendCodeWaitingText.gameObject.SetActive(false);
      }

      if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
      {
         // Enter submits the login fields from whichever panel is showing, with the same
         // empty-field checks as the login button.
         OnLogin();
      }
   }

   public void LoadMainView()
   {
      // Lets the background load started in Start finish activating, which replaces this scene.
      sceneLoadingOperation.allowSceneActivation = true;
   }

   /// <summary>
   /// Login to server
   /// </summary>
   public void OnLogin()
   {
      // A missing field reference is a setup error and throws, while empty text is a user error
      // shown in errorPanel.
      if (loginPhoneField != null && loginPasswdField != null)
      {
         if(!string.IsNullOrEmpty(loginPhoneField.text) && !string.IsNullOrEmpty(loginPasswdField.text))
         {
            StartCoroutine(VerifyLogin(loginPhoneField.text, loginPasswdField.text));
         }
         else
         {
            errorText.text = LanguageHelper.Traslate("账号和密码不能是空的");
            errorPanel.SetActive(true);
         }
      }
      else
      {
         throw new UnityException("phoneField and passwdField could not be found, ensure that it is add in LoginController.");
      }
   }

   /// <summary>
   /// Send phone number to server for a authorization code
   /// </summary>
   public void OnSendCodeResquest()
   {
      if (registerPhoneField != null)
      {
         if(!string.IsNullOrEmpty(registerPhoneField.text))
         {
            // The button is hidden and the 60-second countdown starts right away, before the
            // server answers, and the countdown runs whatever the request's outcome.
            sendCodeBttn.SetActive(false);
            StartCoroutine(SendPhoneToServer(registerPhoneField.text));
            sendCodeTime = 60f;
            sendCodeWaitingText.text = ((int)sendCodeTime).ToString() + "秒";
            sendCodeWaitingText.gameObject.SetActive(true);
         }
         else
         {
            errorText.text = LanguageHelper.Traslate("手机号码是空的");
            errorPanel.SetActive(true);
         }
      }
      else
      {
         throw new UnityException("phoneField could not be found, ensure that it is add in LoginController.");
      }
   }

   /// <summary>
   /// Send phone number and autuhorization code for verification
   /// </summary>
   public void OnVerifyCode()
   {
      // Only checks for empty text; VerifyCodeInServer lets the server's status decide whether the
      // code is accepted.
      if(!string.IsNullOrEmpty(registerPhoneField.text) && !string.IsNullOrEmpty(registerCodeField.text))
      {
         StartCoroutine(VerifyCodeInServer(registerPhoneField.text, registerCodeField.text));
      }
      else
      {
         errorText.text = LanguageHelper.Traslate("手机号码或验证码是空的");
         errorPanel.SetActive(true);
      }
   }

   /// <summary>
   /// Forget password
   /// </summary>
   public void OnForgetPassword()
   {
      if (loginPhoneField != null && loginPasswdField != null)
      {
         // Carries the phone typed on the login panel over to the reset form, or leaves the field
         // empty.
         registerPhoneField.text = !string.IsNullOrEmpty(loginPhoneField.text) ? loginPhoneField.text : string.Empty;
         registerCodeField.text = string.Empty;
         isForgotPassword = true;
         // A reset needs no role, so the role toggles are hidden.
         toggleGroup.gameObject.SetActive(false);
         SwapPanels(Loginpanels.registerPanel);
      }
      else
      {
         throw new UnityException("phoneField and passwdField could not be found, ensure that it is add in LoginController.");
      }
   }

   /// <summary>
   /// Go to frame RegisterFrame
   /// </summary>
   public void OnRegisterNewUser()
   {
      if (loginPhoneField != null && loginPasswdField != null)
      {
         registerPhoneField.text = string.Empty;
         registerCodeField.text = string.Empty;
         isForgotPassword = false;
         // Registration shows the role toggles, whose choice RegisterResetToServer sends.
         toggleGroup.gameObject.SetActive(true);
         SwapPanels(Loginpanels.registerPanel);
      }
      else
      {
         throw new UnityException("phoneField and passwdField could not be found, ensure that it is add in LoginController.");
      }
   }

   /// <summary>
   /// Register or reset a new password to serve
   /// </summary>
   public void OnRegisterResetToServer()
   {
      // The checks run in order, matching entries first and then non-empty; two empty fields count
      // as matching and are caught by the second check.
      if (newPasswordField != null & newPasswordReField != null)
      {
         if(newPasswordField.text == newPasswordReField.text)
         {
            if(!string.IsNullOrEmpty(newPasswordField.text) && !string.IsNullOrEmpty(newPasswordReField.text))
            {
               // isForgotPassword picks the endpoint: false posts to registerUrl, true to
               // resetPassByCodeUrl. Phone and code come from the register panel fields filled in
               // during the earlier steps.
               StartCoroutine(RegisterResetToServer(!isForgotPassword ? registerUrl : resetPassByCodeUrl, registerPhoneField.text, newPasswordField.text, registerCodeField.text));
            }
            else
            {
               errorText.text = LanguageHelper.Traslate("参数不能是空的");
               errorPanel.SetActive(true);
            }
         }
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

   private void SwapPanels(Loginpanels aPanelId)
   {
      // Every panel, errorPanel included, is hidden first so that exactly one is visible
      // afterwards; an unknown value falls back to the main panel.
      MainLoginPanel.SetActive(false);
      RegisterPanel.SetActive(false);
      RegisterPanelStep2.SetActive(false);
      errorPanel.SetActive(false);
      switch (aPanelId)
      {
         case Loginpanels.mainPanel:
            MainLoginPanel.SetActive(true);
            break;
         case Loginpanels.registerPanel:
            RegisterPanel.SetActive(true);
            break;
         case Loginpanels.registerPanelStep2:
            RegisterPanelStep2.SetActive(true);
            break;
         case Loginpanels.errorpanel:
            errorPanel.SetActive(true);
            break;
         default:
            MainLoginPanel.SetActive(true);
            break;
      }
   }

   /// <summary>
   /// Coroutine that Logins into the server
   /// </summary>
   /// <param name="phone">Phone number</param>
   /// <param name="password">Password</param>
   /// <returns>IEnumerator</returns>
   private IEnumerator VerifyLogin(string phone, string password)
   {
      // The wait canvas covers the UI only while the request is in flight and is hidden before the
      // result is handled.
      waitingCanvas.SetActive(true);
      WWWForm formData = new WWWForm();
      formData.AddField("phone", phone);
      formData.AddField("password", password);

      var webRequest = UnityWebRequest.Post(loginUrl, formData);
      yield return webRequest.SendWebRequest();
      waitingCanvas.SetActive(false);
      // Network and HTTP errors show the request's error text; only a 200 reply is parsed further.
      if (webRequest.isNetworkError || webRequest.isHttpError)
      {
         errorText.text = webRequest.error;
         errorPanel.SetActive(true);
         Debug.Log(webRequest.error);
      }
      else
      {
         if (webRequest.responseCode == 200)
         {
            string jsonString = webRequest.downloadHandler.text;
            userServerLoginData = new ServerLoginData();
            // FromJsonOverwrite fills a fresh object, so fields missing from the reply keep their
            // defaults rather than values from an earlier login.
            JsonUtility.FromJsonOverwrite(jsonString, userServerLoginData);

            // Status 0 means success, and the data is saved before the scene is released; any
            // other status shows the server's msg.
            if (userServerLoginData.status == 0)
            {
               SaveLoginSettings();
               LoadMainView();
            }
            else if (errorText != null)
            {
               errorText.text = userServerLoginData.msg;
               errorPanel.SetActive(true);
            }
         }
      }
   }

   /// <summary>
   /// Asks the server to send a code to the phone. The outcome is only written to the log and does
   /// not change the countdown started by OnSendCodeResquest.
   /// </summary>
   private IEnumerator SendPhoneToServer(string phone)
   {
      WWWForm formData = new WWWForm();
      formData.AddField("phone", phone);

      var webRequest = UnityWebRequest.Post(phoneCodeUrl, formData);
      yield return webRequest.SendWebRequest();
      if (webRequest.isNetworkError || webRequest.isHttpError)
      {
         Debug.Log(webRequest.error);
      }
      else
      {
         StringBuilder sb = new StringBuilder();
         foreach (KeyValuePair<string, string> dict in webRequest.GetResponseHeaders())
         {
            // Each header becomes one log line in the form key, colon, tab, then the value in
            // brackets.
            sb.Append(dict.Key).Append(": \t[").Append(dict.Value).Append("]\n");
         }
         Debug.Log(sb.ToString());
         Debug.Log(webRequest.downloadHandler.text);
      }
   }

   /// <summary>
   /// Posts phone and code. On status 0 it clears both new-password fields and moves to the second
   /// register step, otherwise it shows the server's msg; network and HTTP errors are only logged.
   /// </summary>
   private IEnumerator VerifyCodeInServer(string phone, string code)
   {
      WWWForm formData = new WWWForm();
      formData.AddField("phone", phone);
      formData.AddField("code", code);

      var webRequest = UnityWebRequest.Post(checkCodeUrl, formData);
      yield return webRequest.SendWebRequest();
      if (webRequest.isNetworkError || webRequest.isHttpError)
      {
         Debug.Log(webRequest.error);
      }
      else
      {
         if (webRequest.responseCode == 200)
         {
            string jsonString = webRequest.downloadHandler.text;
            ServerLoginData servData = new ServerLoginData();
            JsonUtility.FromJsonOverwrite(jsonString, servData);
            if (servData.status == 0)
            {
               newPasswordField.text = string.Empty;
               newPasswordReField.text = string.Empty;
               SwapPanels(Loginpanels.registerPanelStep2);
            }
            else if (errorText != null)
            {
               errorText.text = servData.msg;
               errorPanel.SetActive(true);
            }
         }
      }
   }

   /// <summary>
   /// Posts the final registration or reset form. Both endpoints get phone, code, password and
   /// userFrom 2, and registration also adds identity and the download channel.
   /// </summary>
   private IEnumerator RegisterResetToServer(string serverUrl, string phone, string password, string code)
   {
      WWWForm formData = new WWWForm();
      formData.AddField("phone", phone);
      formData.AddField("code", code);
      formData.AddField("password", password);
      formData.AddField("userFrom", 2);
      if (!isForgotPassword)
      {
         string identity = "面料商";
         // Each later check overrides the earlier ones, so the last toggle that is on decides. If
         // none is on, or any toggle reference is missing, the default label is sent.
         if(toggleDealer != null && toggleDesigner != null && toggleBrandSide != null && toggleMerchants != null)
         {
            identity = toggleDealer.isOn ? "面料商" : identity;
            identity = toggleDesigner.isOn ? "设计师" : identity;
            identity = toggleMerchants.isOn ? "品牌方" : identity;
            identity = toggleBrandSide.isOn ? "辅料商" : identity;
         }
         formData.AddField("identity", identity);
         formData.AddField("downloadTheChannels", AppLocalData.appSettingData.DownloadTheChannels);
      }

      var webRequest = UnityWebRequest.Post(serverUrl, formData);
      yield return webRequest.SendWebRequest();
      if (webRequest.isNetworkError || webRequest.isHttpError)
      {
         errorText.text = webRequest.error;
         errorPanel.SetActive(true);
         Debug.Log(webRequest.error);
      }
      else
      {
         if (webRequest.responseCode == 200)
         {
            string jsonString = webRequest.downloadHandler.text;
            ServerLoginData servData = new ServerLoginData();
            JsonUtility.FromJsonOverwrite(jsonString, servData);
            if (servData.status == 0)
            {
               if (!isForgotPassword)
               {
                  Toggle currActiveToggle = toggleGroup.GetActive();
                  // The stored role is the toggle's GameObject name, not the label sent to the
                  // server. GetActive returns null if no toggle is on; the role is then the label
                  // sent in that case.
                  string currActiveIdentity = currActiveToggle != null ? currActiveToggle.name : "面料商";
                  AppLocalData.SaveRegisterPersonalInfomation(phone, currActiveIdentity);
               }
               // A successful registration or reset signs in straight away with the same phone and
               // password, so it reaches SaveLoginSettings and LoadMainView through VerifyLogin.
               StartCoroutine(VerifyLogin(phone, password));
            }
            else if (errorText != null)
            {
               errorText.text = servData.msg;
               errorPanel.SetActive(true);
            }
         }
      }
   }

   /// <summary>
   /// Stores the language name and loads its translation table before the scene is re-translated.
   /// </summary>
   private void LoadLanguage(string lgFileName)
   {
      AppLocalData.currLanguage = lgFileName;
      LanguageHelper.LoadLanguageTranslation(lgFileName);
      AppLocalData.TranslateScene();
   }

   public void OnLanguageChange(int value)
   {
      // Dropdown index 0, 1 and 2 maps to cn, en and es, and any other index falls back to cn; the
      // choice is saved after it is applied.
      switch (value)
      {
         case 0:
            LoadLanguage("cn");
            break;
         case 1:
            LoadLanguage("en");
            break;
         case 2:
            LoadLanguage("es");
            break;
         default:
            LoadLanguage("cn");
            break;
      }
      AppLocalData.SaveSettings();
   }

   /// <summary>
   /// Recolors all four role labels from each toggle's own isOn state: white when on, RGB 203, 168,
   /// 255 when off. Nothing changes if any toggle reference is missing.
   /// </summary>
   public void OnRoleToggleValueChange(bool value)
   {
      if (toggleDealer != null && toggleDesigner != null && toggleBrandSide != null && toggleMerchants != null)
      {
         Color unselectedColor = new Color(203f / 255, 168f / 255, 1f, 1f);
         toggleDealer.GetComponentInChildren<Text>().color = toggleDealer.isOn ? Color.white : unselectedColor;
         toggleDesigner.GetComponentInChildren<Text>().color = toggleDesigner.isOn ? Color.white : unselectedColor;
         toggleMerchants.GetComponentInChildren<Text>().color = toggleMerchants.isOn ? Color.white : unselectedColor;
         toggleBrandSide.GetComponentInChildren<Text>().color = toggleBrandSide.isOn ? Color.white : unselectedColor;
      }
   }
}
