/*
 * Hooks the calibrator's per-note accuracy recording and passes a hit offset to the active
 * overlay. It does nothing when there is no overlay, the game manager can't be read, or a replay
 * is seeking. Errors are logged instead of thrown.
 */
using System;
using System.Reflection;
using HarmonyLib;
using YARG.Gameplay;
using YargSyncChart.UI;

namespace YargSyncChart.Patches
{
    [HarmonyPatch(typeof(AutoCalibrator))]
    static class AutoCalibratorPatches
    {
        static readonly FieldInfo GameManagerField = AccessTools.Field(typeof(AutoCalibrator), "_gameManager");

        [HarmonyPatch(nameof(AutoCalibrator.RecordAccuracy))]
        [HarmonyPrefix]
        static void RecordAccuracy_Prefix(AutoCalibrator __instance, double noteTime)
        {
            try
            {
                SyncChartOverlay? overlay = Plugin.ActiveOverlay;
                if (overlay == null)
                {
                    return;
                }

                var gameManager = GameManagerField?.GetValue(__instance) as GameManager;
                if (gameManager == null || gameManager.IsSeekingReplay)
                {
                    return;
                }

                // Input time minus note time, times 1000: input at 10.020 against a note at 10.000
                // gives +20, so late hits are positive.
                double inputOffset = (gameManager.InputTime - noteTime) * 1000.0;
                overlay.RecordOffset(inputOffset);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning($"Error recording Sync Chart hit offset: {ex.Message}");
            }
        }
    }
}
