/*
 * AppSprites holds sprites keyed by name; ManagerScreen is a MonoBehaviour that keeps no state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
public class AppSprites
{
    public IDictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
}

public class ManagerScreen : MonoBehaviour
{

    public ManagerScreen()
    {

    }

    void Awake () 
    {
        float aspectRatio = ((float)Screen.height / Screen.dpi);
    }
}
