/*
 * Serializable inspector pair of a model prefab and a default texture.
 */
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;


[System.Serializable]
public class ModelsEditorData
{
    public GameObject prefab;
    public Texture2D defaultTexture;
}
