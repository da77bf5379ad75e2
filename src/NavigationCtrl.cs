/*
 * Shows a splash page with a skip countdown. On the first launch (no "Fristlogin" preference) it
 * opens the first-run guide and removes itself. Otherwise the page removes itself after the
 * countdown or when the skip button is pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class NavigationCtrl : MonoBehaviour
{
    [SerializeField]
    private Text waitText;
    /// <summary>
    /// Counts down once per second; the page goes away once it drops below zero.
    /// </summary>
    private int Seconds = 5;
    void Start()
    {
        InitView();
    }

    private void InitView()
    {
        if (!PlayerPrefs.HasKey("Fristlogin"))
        {
            //第一次打开
            UIManager.Instance.OpenUI(GlobalConstant.UIName.FristNavigationCanvas);
            Destroy(gameObject);
        }
        else
        {
            // Started by name, so StopCoroutine with the same name in OnClickSkipBtn can stop it.
            StartCoroutine("WaitforOneSend");
        }
    }
    /// <summary>
    /// 设置5秒后关闭导航页
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitforOneSend()
    {
        yield return new WaitForSeconds(1);
        Seconds--;
        // Starting from 5, the label shows 4, 3, 2, 1, 0 at one-second steps, and the sixth step
        // reaches -1 and destroys the page.
        if (Seconds < 0)
        {
            Destroy(this.gameObject);
        }
        else
        {
            waitText.text = string.Format("跳过{0}s", Seconds);
            StartCoroutine("WaitforOneSend");
        }
    }
    /// <summary>
    /// 点击跳过按钮
    /// </summary>
    public void OnClickSkipBtn()
    {
        StopCoroutine("WaitforOneSend");
        Destroy(this.gameObject);
    }
}
