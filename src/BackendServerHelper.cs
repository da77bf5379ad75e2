/*
 * Runs the app's backend HTTP calls as coroutines on a lazily created singleton. Feedback and
 * profile updates that carry an image first PNG-encode it and POST it to the upload URL. When that
 * reply has status 0 and a non-empty result, the result string goes on as the feedback's picUrl or
 * the profile's headPhoto. A profile update without an image skips the upload. Failures at any
 * step are only logged and never reported back to the caller; a separate download saves a fetched
 * image as the user's local icon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using NetworkData;
using UnityEngine.UI;
using System;

public class BackendServerHelper : MonoBehaviour
{
    [SerializeField]
    private GameObject waitingCanvas;

    public static ServerLoginData userServerLoginData;    
    private int m_feedbackType;
    private string m_content;

    protected static BackendServerHelper m_Instance;

    /// <summary>
    /// Built on first access as a new GameObject marked DontDestroyOnLoad, so it outlives scene
    /// changes. A copy of this component placed in a scene never sets m_Instance, so instance still
    /// creates its own.
    /// </summary>
    public static BackendServerHelper instance
    {
        get
        {
            if (m_Instance == null)
            {
                var go = new GameObject("BackendServerHelper");
                DontDestroyOnLoad(go);
                m_Instance = go.AddComponent<BackendServerHelper>();
            }
            return m_Instance;
        }
    }

    /// <summary>
    /// Disabling the helper destroys its object, and with it any request coroutines still running.
    /// Unity then treats m_Instance as null, so the next instance access builds a new helper.
    /// </summary>
    public void OnDisable()
    {
        if (m_Instance)
        {
            Destroy(m_Instance.gameObject);
        }        
    }

    /// <summary>
    /// Without an image nothing is sent at all, because the feedback form is only posted after the
    /// upload returns a picture reference.
    /// </summary>
    public void OnFeedBack(Texture2D imageToSend,int feedbackType, string content)
    {
        if(imageToSend != null)
        {
            // convert screenshot to byte array for transfer
            var fileBytes = imageToSend.EncodeToPNG();
            instance.SendFeedBack(fileBytes, feedbackType, content);
        }
    }

    private void SendFeedBack(byte[] fileBytes, int feedbackType, string content)
    {
        // Kept in fields for the upload, which takes them when it starts, so a second feedback
        // started meanwhile does not change the first one's.
        m_content = content;
        m_feedbackType = feedbackType;
        StartCoroutine(LoadFileToServer(fileBytes, true));
    }

    public static void OnUpdatePersonalInfo(RawImage imagePrev = null)
    {
        if (imagePrev!= null)
        {
            // The cast throws if the RawImage shows a texture that is not a Texture2D.
            Texture2D imgTexture = (Texture2D)imagePrev.texture;
            // convert screenshot to byte array for transfer
            var texBytes = imgTexture.EncodeToPNG();
            instance.UpdatePersonalInfo(texBytes);
        }
        else
        {
            instance.UpdatePersonalInfo(null);
        }        
    }

    /// <summary>
    /// With bytes this is the two-step path: upload, then update with the returned reference. With
    /// null only the nickname update runs.
    /// </summary>
    public void UpdatePersonalInfo(byte[] fileBytes = null)
    {
        if (fileBytes != null)
        {            
            StartCoroutine(LoadFileToServer(fileBytes, false));
        }
        else
        {           
            StartCoroutine(UpdatePersonalInfoToServer());
        }       
    }

    private IEnumerator LoadFileToServer(byte[] fileBytes, bool isFeedback)
    {
        int feedbackType = m_feedbackType;
        string content = m_content;
        //form data
        WWWForm formData = new WWWForm();
        formData.AddBinaryData("file", fileBytes);

        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.fileUploadUrl, formData);
        yield return webRequest.SendWebRequest();

        // Transport and HTTP errors are logged and end the chain here; any other non-200 code ends
        // it without a log.
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            Debug.Log(webRequest.error);
        }
        else if (webRequest.responseCode == 200)
        {
            var jsonString = webRequest.downloadHandler.text;
            var serverData = new ServerUniqueData();
            JsonUtility.FromJsonOverwrite(jsonString, serverData);

            // Status 0 with a non-empty result string counts as a stored file, and that string is
            // passed on as-is.
            if (serverData.status == 0 && !string.IsNullOrEmpty(serverData.result))
            {
                if (isFeedback)
                {
                    StartCoroutine(SendFeedBackToServer(feedbackType, content, serverData.result));
                }
                else {
                    StartCoroutine(UpdatePersonalInfoToServer(serverData.result));
                }                
            }
            else
            {
                Debug.Log("status error: " + serverData.msg);
            }
        }
    }
    private IEnumerator SendFeedBackToServer(int feedbackType, string content, string picUrl)
    {
        //form data
        WWWForm formData = new WWWForm();
        // All identity fields are read from AppLocalData when the upload finishes, not when the
        // feedback was started.
        formData.AddField("token", AppLocalData.userInfoData.Token);
        formData.AddField("userId", AppLocalData.userInfoData.UserId);
        formData.AddField("appType", AppLocalData.appSettingData.AppType);
        formData.AddField("feedbackType", feedbackType);
        formData.AddField("content", content);
        formData.AddField("picUrl", picUrl);
        formData.AddField("phone", AppLocalData.userInfoData.UserPhone);
        formData.AddField("name", AppLocalData.userInfoData.UserName);

        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.feedbackUrl, formData);
        yield return webRequest.SendWebRequest();

        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            Debug.Log(webRequest.error);
        }
        else if (webRequest.responseCode == 200)
        {
            var jsonString = webRequest.downloadHandler.text;
            var serverData = new ServerLoginData();
            JsonUtility.FromJsonOverwrite(jsonString, serverData);

            // A status-0 reply is only logged; no caller is told the feedback arrived.
            if (serverData.status == 0)
            {
                Debug.Log("status out:" + serverData.status);
            }
            else if (serverData.status != 0)
            {
                Debug.Log("status error: " + serverData.msg);
            }
        }
    }

    private IEnumerator UpdatePersonalInfoToServer(string headPhotoPath =null)
    {
        //form data
        WWWForm formData = new WWWForm();
        formData.AddField("token", AppLocalData.userInfoData.Token);
        formData.AddField("userId", AppLocalData.userInfoData.UserId);
        formData.AddField("nickname", AppLocalData.userInfoData.UserName);
        // Without a photo reference the form carries only the token, user id and nickname.
        if (!string.IsNullOrEmpty(headPhotoPath))
        {
            formData.AddField("headPhoto", headPhotoPath);
        }        

        UnityWebRequest webRequest = UnityWebRequest.Post(GlobalConstant.URL.appUpdateUrl, formData);
        yield return webRequest.SendWebRequest();

        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            Debug.Log(webRequest.error);
        }
        else if (webRequest.responseCode == 200)
        {
            var jsonString = webRequest.downloadHandler.text;
            var serverData = new ServerLoginData();
            JsonUtility.FromJsonOverwrite(jsonString, serverData);

            if (serverData.status == 0)
            {
                Debug.Log("status UpdatePersonalInfoToServer:" + serverData.status + " nickname: " + AppLocalData.userInfoData.UserName + " headPhoto: " + headPhotoPath);
            }
            else if (serverData.status != 0)
            {
                Debug.Log("status error: " + serverData.msg);
            }
        }
    }    

    private IEnumerator GetImageAsTexture(string aUrl)
    {
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(aUrl);
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            Texture2D myTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;

            // Saved under the UserLocalIcon name, which is always "iconImage", in the user icon
            // folder.
            ResourcesHelper.OnSaveTextureToUserFolder(myTexture, AppLocalData.userInfoData.UserLocalIcon, 
                AppLocalData.userIconImageSavePath);
        }

    }

    /// <summary>
    /// Static entry that lets callers start the download without a helper reference; it creates the
    /// helper if needed.
    /// </summary>
    public static void OnGetImageFrom(string imageUrl)
    {
        instance.GetImageFrom(imageUrl);
    }

    public void GetImageFrom(string imageUrl)
    {
        StartCoroutine(GetImageAsTexture(imageUrl));
    }

    string SetFilename(string initStr)
    {
        return initStr + DateTime.Now.ToString("yyMMddHHmmss");
    }
}
