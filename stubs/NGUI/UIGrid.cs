// Stand-in for NGUI's UIGrid: lays its children out in fixed-size cells, in rows or in columns,
// in sibling or name order, with the whole block placed around the grid's pivot.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public enum Sorting
    {
        None,
        Alphabetic,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;

    /// <summary>
    /// Cells per row (Horizontal) or per column (Vertical); 0 puts every child on one line.
    /// </summary>
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    /// <summary>
    /// Inactive children get no cell.
    /// </summary>
    public bool hideInactive;

    /// <summary>
    /// Set to lay the children out again on the next frame.
    /// </summary>
    public bool repositionNow;

    protected virtual void Start()
    {
        Reposition();
    }

    protected virtual void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        Reposition();
    }

    /// <summary>
    /// The children that get a cell, in layout order.
    /// </summary>
    public List<Transform> GetChildList()
    {
        Transform t = transform;
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            if (!hideInactive || child.gameObject.activeSelf) list.Add(child);
        }
        if (sorting == Sorting.Alphabetic)
        {
            // A stable sort, so children of the same name keep their sibling order.
            List<Transform> sorted = new List<Transform>(list);
            list.Sort((a, b) =>
            {
                int byName = string.CompareOrdinal(a.name, b.name);
                return byName != 0 ? byName : sorted.IndexOf(a).CompareTo(sorted.IndexOf(b));
            });
        }
        return list;
    }

    public Transform GetChild(int index)
    {
        List<Transform> list = GetChildList();
        return index < list.Count ? list[index] : null;
    }

    public void AddChild(Transform child)
    {
        child.parent = transform;
        Reposition();
    }

    public void Reposition()
    {
        List<Transform> list = GetChildList();
        int x = 0;
        int y = 0;
        int maxX = 0;
        int maxY = 0;
        List<Vector2> cells = new List<Vector2>(list.Count);
        foreach (Transform child in list)
        {
            cells.Add(new Vector2(x, y));
            maxX = Mathf.Max(maxX, x);
            maxY = Mathf.Max(maxY, y);
            if (arrangement == Arrangement.Horizontal)
            {
                if (++x >= maxPerLine && maxPerLine > 0)
                {
                    x = 0;
                    ++y;
                }
            }
            else if (++y >= maxPerLine && maxPerLine > 0)
            {
                y = 0;
                ++x;
            }
        }

        // The block's corner cells are moved so that the pivot point of the block sits on the
        // grid's origin; with a top left pivot the first cell is at the origin.
        Vector2 po = UIWidget.GetPivotOffset(pivot);
        float offsetX = -po.x * maxX * cellWidth;
        float offsetY = (1f - po.y) * maxY * cellHeight;

        for (int i = 0; i < list.Count; ++i)
        {
            Transform child = list[i];
            Vector3 position = child.localPosition;
            position.x = cells[i].x * cellWidth + offsetX;
            position.y = -cells[i].y * cellHeight + offsetY;
            child.localPosition = position;
        }
    }
}
