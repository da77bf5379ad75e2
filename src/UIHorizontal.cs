using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Horizontal list under a scroll view: one item from itemPrefab a count, laid out in columns of
/// `rows` cells, each handed to the callback with its index.
/// </summary>
public class UIHorizontal : MonoBehaviour
{
    public ScrollRect scrollRect;

    //内容总宽度
    public float m_rectWidth;

    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private RectTransform content;

    private int cellWidth;
    private int cellHeight;
    private int perPage;
    private int rows = 1;

    public void Init(int cellW, int cellH, int perPage, int rows)
    {
        cellWidth = cellW;
        cellHeight = cellH;
        this.perPage = perPage;
        this.rows = rows;
    }

    public void InitList(int count, Action<Transform, int> onItem)
    {
        foreach (Transform item in content)
        {
            Destroy(item.gameObject);
        }
        int columns = (count + rows - 1) / rows;
        m_rectWidth = Math.Max(columns, perPage) * cellWidth;
        content.sizeDelta = new Vector2(m_rectWidth, rows * cellHeight);
        for (int i = 0; i < count; i++)
        {
            GameObject item = Instantiate(itemPrefab, content);
            item.transform.localPosition = new Vector3((i / rows) * cellWidth, -(i % rows) * cellHeight, 0);
            onItem(item.transform, i);
        }
    }
}
