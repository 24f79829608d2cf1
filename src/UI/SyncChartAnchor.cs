/*
 * Enumerates six named anchor positions: the right and left edges and four corners.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace YargSyncChart.UI
{
    public enum SyncChartAnchor
    {
        RightEdge,
        LeftEdge,
        BottomRight,
        BottomLeft,
        TopRight,
        TopLeft,
    }
}
