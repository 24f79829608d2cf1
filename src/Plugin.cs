/*
 * Loads the mod: Awake binds the two settings, builds the per-profile modifier state from the same
 * config file and applies every Harmony patch in this assembly, logging how many methods were
 * patched. The static fields stay null until then, so any reader must run after Awake, and the one
 * chart overlay is kept in ActiveOverlay between CreateOverlay and DestroyOverlay.
 */
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using YargSyncChart.UI;

namespace YargSyncChart
{
    /// <summary>
    /// The mod's start. The mod loader adds it to a GameObject, which runs Awake.
    /// </summary>
    [BepInPlugin(PluginGuid, "Sync Chart", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "yargsyncchart";

        public static ManualLogSource? Log;
        public static ModifierState? ModifierState;
        public static SyncChartOverlay? ActiveOverlay;
        public static ConfigEntry<bool>? ResetOnPracticeLoopSetting;
        public static ConfigEntry<SyncChartAnchor>? AnchorSetting;

        public static bool ResetOnPracticeLoop => ResetOnPracticeLoopSetting!.Value;

        void Awake()
        {
            Log = Logger;
            ResetOnPracticeLoopSetting = Config.Bind("General", "ResetOnPracticeLoop", true, "In practice, clear the chart on every time change.");
            AnchorSetting = Config.Bind("General", "Anchor", SyncChartAnchor.RightEdge, "The screen edge or corner of the chart.");
            ModifierState = new ModifierState(Config);
            var harmony = new Harmony(PluginGuid);
            harmony.PatchAll(typeof(Plugin).Assembly);
            Log.LogInfo($"Sync Chart loaded, {harmony.GetPatchedMethods().Count()} methods patched.");
        }

        /// <summary>
        /// The overlay's Awake runs inside AddComponent and reads AnchorSetting, so this needs the
        /// plugin's Awake to have run first.
        /// </summary>
        public static void CreateOverlay() => ActiveOverlay = new GameObject("SyncChartOverlay").AddComponent<SyncChartOverlay>();

        public static void DestroyOverlay()
        {
            // The null check makes a second call a no-op.
            if (ActiveOverlay != null)
            {
                Object.Destroy(ActiveOverlay.gameObject);
                ActiveOverlay = null;
            }
        }
    }
}
