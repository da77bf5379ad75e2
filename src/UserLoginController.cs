/*
 * Loads the saved user settings in Awake, then in Start sends the user to the configured login
 * scene when no successful login is recorded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

public class UserLoginController : MonoBehaviour
{
    [SerializeField]
    private string loginScene;

    [SerializeField]
    private GameObject MessagePanel;
    private float checkTime;

    [HideInInspector]
    public bool checkStatus = true;
    private float outTime = 300f;  

    // Use this for initialization
    void Awake()
    {
        //加载用户登录数据
        AppLocalData.LoadUserAppSettings();
    }

    /// <summary>
    /// Runs after Awake, so userInfoData already holds the loaded settings; LoadScene takes effect
    /// after this frame, so the resets below still run.
    /// </summary>
    void Start()
    {
        //如果客户端没有登录记录 则登录
        if (!AppLocalData.userInfoData.LoginSuccessful)
        {
            SceneManager.LoadScene(loginScene);
        }
        checkTime = 0;
        checkStatus = true;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    /// <summary>
    /// Clears checkStatus, waits for the end of the frame, writes the message into the panel's
    /// first child Text and shows it, then after delay seconds hides it and quits; it does nothing
    /// when MessagePanel is unassigned.
    /// </summary>
    private IEnumerator OnErrorQuitApp(string message, float delay)
    {
        if (MessagePanel != null)
        {
            checkStatus = false;
            //等待禁用操作执行
            yield return new WaitForEndOfFrame();

            //禁用操作后，弹窗错误信息
            MessagePanel.GetComponentInChildren<Text>().text = message;
            MessagePanel.SetActive(true);

            //延时delay秒退出
            yield return new WaitForSeconds(delay);

            //禁用错误信息面板，退出系统
            MessagePanel.SetActive(false);
            Application.Quit();
        }
    }
}
