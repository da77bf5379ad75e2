/*
 * Inspector-settable component holding one integer cloth item id for its GameObject.
 */
using UnityEngine;

public class RenderClothItemData : MonoBehaviour
{
    public int clothItemId;
}
