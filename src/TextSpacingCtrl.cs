/*
 * Widens letter spacing in UI text by shifting every character's vertices right by spacing times
 * its index. The first character stays in place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 控制文字间距
/// </summary>
public class TextSpacingCtrl : BaseMeshEffect
{
    public float spacing = 0;
    public override void ModifyMesh(VertexHelper vh)
    {
        List<UIVertex> stream = new List<UIVertex>();
        vh.GetUIVertexStream(stream);
        int count = stream.Count;
        //对每个字符进行偏移所需矢量
        for (int i = 6; i < count; i++)
        {
            UIVertex temp = stream[i];
            temp.position = temp.position +
                            new Vector3(spacing * (i / 6), 0, 0);

            stream[i] = temp;
            //修改顶点信息
            if (i % 6 <= 2)
            {
                vh.SetUIVertex(temp, (i / 6) * 4 + i % 6);
            }

            //修改最后一个顶点信息
            if (i % 6 == 4)
            {
                vh.SetUIVertex(temp, (i / 6) * 4 + i % 6 - 1);
            }
        }
    }
}
