using UnityEngine;

/// <summary>
/// Root component of a 2D template prefab that a model entry points to.
/// </summary>
public class Template2DRaw : MonoBehaviour
{
}
