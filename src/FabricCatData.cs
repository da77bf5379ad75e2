/*
 * Inspector-settable component holding one integer menu id for its GameObject.
 */
using UnityEngine;

public class FabricCatData : MonoBehaviour
{
    public int menuId;
}
