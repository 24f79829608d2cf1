using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace YargSyncChart.UI
{
    /// <summary>
    /// A screen-space chart of this song's hit offsets, with their count and mean.
    /// </summary>
    public class SyncChartOverlay : MonoBehaviour
    {
        /// <summary>
        /// Bins of 10 ms from -100 ms (early) to +100 ms (late). For example, +25 ms falls in the
        /// 13th bin, and +250 ms, past the range, in the last one.
        /// </summary>
        const double RangeMs = 100.0;
        const double BinWidthMs = 10.0;
        const float BarWidth = 8f;
        const float ChartHeight = 60f;

        readonly int[] counts = new int[(int) (2 * RangeMs / BinWidthMs)];
        RectTransform[] bars = null!;
        TextMeshProUGUI? label;
        double sumMs;

        void Awake()
        {
            gameObject.AddComponent<Canvas>();
            var size = new Vector2(counts.Length * BarWidth, ChartHeight);
            var panel = AddRect(transform, AnchorPoint(Plugin.AnchorSetting!.Value), default, new Vector2(size.x, 2 * ChartHeight));
            bars = counts.Select((_, i) => AddRect(panel, default, new Vector2(i * BarWidth, 0f), default)).ToArray();
            Array.ForEach(bars, bar => bar.gameObject.AddComponent<Image>());
            label = AddRect(panel, new Vector2(0f, 1f), default, size).gameObject.AddComponent<TextMeshProUGUI>();
            Redraw();
        }

        public void RecordOffset(double offsetMs)
        {
            counts[Math.Clamp((int) Math.Floor((offsetMs + RangeMs) / BinWidthMs), 0, counts.Length - 1)]++;
            sumMs += offsetMs;
            Redraw();
        }

        public void ResetStats()
        {
            Array.Clear(counts, 0, counts.Length);
            sumMs = 0;
            Redraw();
        }

        void Redraw()
        {
            int hits = counts.Sum();
            // Each bar's height is its count against the fullest bin's.
            int fullest = Math.Max(1, counts.Max());
            for (int i = 0; i < bars.Length; i++)
            {
                bars[i].sizeDelta = new Vector2(BarWidth, ChartHeight * counts[i] / fullest);
            }
            label!.text = $"Hits: {hits}  Mean: {(hits == 0 ? 0 : sumMs / hits):+0.0;-0.0;0.0} ms";
        }

        // On an edge, its middle; in a corner, that corner. For example, TopLeft is (0, 1).
        static Vector2 AnchorPoint(SyncChartAnchor anchor)
        {
            string name = anchor.ToString();
            return new Vector2(name.Contains("Right") ? 1f : 0f, name.StartsWith("Top") ? 1f : name.StartsWith("Bottom") ? 0f : 0.5f);
        }

        static RectTransform AddRect(Transform parent, Vector2 anchor, Vector2 position, Vector2 size)
        {
            var rect = new GameObject("SyncChart").AddComponent<RectTransform>();
            rect.SetParent(parent);
            rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }
    }
}
