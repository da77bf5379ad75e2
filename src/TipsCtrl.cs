/*
 * Controls a tips popup: SetTipsTxt fills its body and title, and the close button asks UIManager
 * to close the tips canvas.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TipsCtrl : MonoBehaviour
{

    [SerializeField]
    private Text tipsText;
    /// <summary>
    /// 标题
    /// </summary>
    [SerializeField]
    private Text titleText;

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// 点击关闭按钮
    /// </summary>
    public void OnClickCloseBtn()
    {
        UIManager.Instance.CloseUI(GlobalConstant.UIName.TipsCanvas);
    }

    /// <summary>
    /// 协程延迟关闭时间
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForDestroyTips()
    {
        // Closes the same canvas 2.2 seconds after being started.
        yield return new WaitForSeconds(2.2f);
        UIManager.Instance.CloseUI(GlobalConstant.UIName.TipsCanvas);
    }
    /// <summary>
    /// tips goes to the body text, title to the heading.
    /// </summary>
    public void SetTipsTxt(string tips, string title)
    {
        tipsText.text = tips;
        titleText.text = title;
    }
}
