/*
 * Shows an advertisement overlay only on the first login and clears that flag, so later loads
 * destroy it at once. It closes itself after a ten-second countdown or when the exit button is
 * pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
/// <summary>
/// 广告
/// </summary>
public class AdvertisementCtrl : MonoBehaviour {
    [SerializeField]
    private Text timerText;
    // Use this for initialization
    void Start () {
		if(Player.Instance.isFirstLogin)
        {
            Player.Instance.isFirstLogin = false;
            StartCoroutine("Wait");
        }       
        else
            Destroy(this.gameObject);
    }

    IEnumerator Wait()
    {
        for (int i = 0; i < 10; i++)
        {
            // Shows 9 down to 0, each value for one second.
            timerText.text = (10 - i - 1) + "秒";
            yield return new WaitForSeconds(1);
        }
        Destroy(this.gameObject);
    }


    public void OnClickExitBtn()
    {
        StopCoroutine("Wait");
        Destroy(this.gameObject);
    }

}
