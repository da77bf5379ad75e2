/*
 * Holds renderers assigned in the inspector for one underwear item.
 */
using UnityEngine;

public class UnderwearItemController : MonoBehaviour
{
    [Header("内衣下面的items")]
    public Renderer[] UnderwearItems;
}
