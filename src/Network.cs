/*
 * Posts forms to the server through a lazily created, scene-persistent Net component and returns
 * replies parsed into a generic ServerCallback envelope. Send adds the stored token and user id to
 * the form, then starts a coroutine that shows the wait canvas, posts and routes the reply. Status
 * 0 goes to the success callback; -95 closes every UI and loads the login scene; any other status
 * goes to the error callback. SetUserData must run after login so that later requests carry the
 * new token.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using NetworkData;

//服务器回调结构
[System.Serializable]
public class ServerCallback<T>
{
    //服务器响应主数据
    public T result;
    //服务器响应状态
    public int status;
    //服务器动作状态
    public string action;
    //错误信息
    public string e_msg;
    //信息
    public string msg;
}

public class Net : MonoBehaviour
{
    //服务器回调 客户端 （接口）
    public delegate void CallBack<T>(ServerCallback<T> data);

    protected static Net m_Instance;

    /// <summary>
    /// First access builds a GameObject named Networking, marks it DontDestroyOnLoad and adds Net,
    /// so coroutines keep running across scene loads; later accesses reuse it.
    /// </summary>
    public static Net Instance
    {
        get
        {
            if (m_Instance == null)
            {
                GameObject obj = new GameObject("Networking");
                DontDestroyOnLoad(obj);
                m_Instance = obj.AddComponent<Net>();
            }
            return m_Instance;
        }
    }

    public ServerResultData UserData = new ServerResultData();

    /// <summary>
    /// data.user must be non-null, since its id is read; copying token and id into AppLocalData is
    /// what makes Send include them.
    /// </summary>
    public void SetUserData(ServerResultData data)
    {
        UserData = data;
        AppLocalData.userInfoData.Token = data.token;
        AppLocalData.userInfoData.UserId = data.user.id;
    }

    /// <summary>
    /// 发送
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="formData">Formdata.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="ErrorBack">Error back.</param>
    public  void Send<T>(string url, WWWForm formData, CallBack<T> callback, CallBack<T> ErrorBack = null, bool keepWait = false)
    {
        // Fields are appended to the caller's form, so reusing one WWWForm for two Sends adds
        // token and userId twice.
        formData.AddField("token", AppLocalData.userInfoData.Token);
        formData.AddField("userId",AppLocalData.userInfoData.UserId);
        StartCoroutine(SendQuestion<T>(url, formData, callback,ErrorBack, keepWait));
    }

    /// <summary>
    /// 发送请求
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="formData">Formdata.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="ErrorBack">Error back.</param>
    IEnumerator SendQuestion<T>(string url, WWWForm formData, CallBack<T> callback, CallBack<T> ErrorBack = null, bool keepWait = false)
    {
        // Opened before the post and closed at the end unless keepWait is set, in which case the
        // caller must close it.
        UIManager.Instance.OpenUI(GlobalConstant.UIName.WaitCanvas);
        UnityWebRequest webRequest = UnityWebRequest.Post(url, formData);
        yield return webRequest.SendWebRequest();
        // Failures pass a new envelope with only msg set, so result holds T's default value.
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            UIManager.Instance.OpenTipsUI("断开网络！");
            if (ErrorBack != null)
                ErrorBack(new ServerCallback<T> { msg = "断开网络！" });
        }
        else
        {
            // A successful transfer with any code other than 200 reaches neither callback.
            if (webRequest.responseCode == 200)
            {
                string responseStr = webRequest.downloadHandler.text;
                Debug.LogError(url);
                Debug.LogError(responseStr);
                ServerCallback<T> data = new ServerCallback<T>();
                // Fields missing from the reply keep their defaults; a reply with no status key
                // leaves status 0 and is treated as success.
                JsonUtility.FromJsonOverwrite(responseStr, data);

    
                //other登陆闪退
                if (data.status == -95)
                {
          
                    // Status -95 closes every UI, including the wait canvas, and loads the login
                    // scene; neither callback runs.
                    UIManager.Instance.CloseAllUI();
                    SceneManager.LoadScene("login");

                }
                else
                {
                    if (data.status == 0)
                    {   //回调
                        callback(data);
                    }
                    else
                    {
                        if (ErrorBack != null)
                        {
                            ErrorBack(data);
                        }
                    }
                }
            }
        }
        // Reached from every branch, including the -95 one.
        if (!keepWait)
            UIManager.Instance.CloseUI(GlobalConstant.UIName.WaitCanvas);
    }
}
