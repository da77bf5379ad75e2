/*
 * Shows a tip message, and the tips canvas closes through UIManager 1.5 seconds after this
 * component starts; SetTipsTxt replaces the displayed text.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TipsController : MonoBehaviour
{
    [SerializeField]
    private Text tipsText;
    private void Start()
    {
        StartCoroutine(WaitForDestroyTips());
    }
    private IEnumerator WaitForDestroyTips()
    {
        yield return new WaitForSeconds(1.5f);
        UIManager.Instance.CloseUI(GlobalConstant.UIName.tipsCanvas);
    }
    public void SetTipsTxt(string tips)
    {
        tipsText.text = tips;
    }
}
