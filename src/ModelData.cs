using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable so JsonUtility can fill it; the list starts empty, so a missing "models" key leaves
/// an empty list rather than null.
/// </summary>
[System.Serializable]
public class ModelList
{
    public List<ModelData> models = new List<ModelData>();
}

/// <summary>
/// One model entry; fields are read by name, so renaming one breaks JSON loading.
/// </summary>
[System.Serializable]
public class ModelData
{
    public int id;
    public string menuName;
    public string modelType;
    public string modelLink;
    public Template2DRaw template2DPrefab;
    public Vector3 cameraTransform;
}
