// Stand-in for NGUI's UITable: lays its active children out in a table whose columns and rows are
// as wide and as tall as the widgets of the children they hold.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    /// <summary>
    /// Children per row; 0 puts every child on one row.
    /// </summary>
    public int columns;
    public Vector2 padding = Vector2.zero;
    public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;

    protected virtual void Start()
    {
        Reposition();
    }

    public void Reposition()
    {
        Transform t = transform;
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            if (child.gameObject.activeSelf) children.Add(child);
        }

        // Each child's widget bounds in the table's space, relative to the child's own position.
        int count = children.Count;
        Vector3[] mins = new Vector3[count];
        Vector3[] maxs = new Vector3[count];
        List<float> colWidths = new List<float>();
        List<float> rowHeights = new List<float>();
        for (int i = 0; i < count; ++i)
        {
            Vector3 min, max;
            if (!NGUIMath.CalculateRelativeWidgetBounds(t, children[i], out min, out max)) min = max = children[i].localPosition;
            mins[i] = min - children[i].localPosition;
            maxs[i] = max - children[i].localPosition;
            int col = columns > 0 ? i % columns : i;
            int row = columns > 0 ? i / columns : 0;
            while (colWidths.Count <= col) colWidths.Add(0f);
            while (rowHeights.Count <= row) rowHeights.Add(0f);
            colWidths[col] = Mathf.Max(colWidths[col], maxs[i].x - mins[i].x + padding.x * 2f);
            rowHeights[row] = Mathf.Max(rowHeights[row], maxs[i].y - mins[i].y + padding.y * 2f);
        }

        float totalWidth = 0f;
        foreach (float w in colWidths) totalWidth += w;
        float totalHeight = 0f;
        foreach (float h in rowHeights) totalHeight += h;
        Vector2 po = UIWidget.GetPivotOffset(pivot);
        float offsetX = -po.x * totalWidth;
        float offsetY = (1f - po.y) * totalHeight;

        for (int i = 0; i < count; ++i)
        {
            int col = columns > 0 ? i % columns : i;
            int row = columns > 0 ? i / columns : 0;
            float left = offsetX + padding.x;
            for (int c = 0; c < col; ++c) left += colWidths[c];
            float top = offsetY - padding.y;
            for (int r = 0; r < row; ++r) top -= rowHeights[r];
            Vector3 position = children[i].localPosition;
            position.x = left - mins[i].x;
            position.y = top - maxs[i].y;
            children[i].localPosition = position;
        }
    }
}
