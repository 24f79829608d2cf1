/*
 * Ties the overlay's lifetime to the game manager. After players are created, the overlay is
 * rebuilt only if some player has the modifier enabled. Song-time jumps may clear its stats, and
 * it is torn down before the manager is destroyed. Each hook catches and logs its own exceptions.
 */
using HarmonyLib;
using YARG.Gameplay;
using YargSyncChart.UI;

namespace YargSyncChart.Patches
{
    [HarmonyPatch(typeof(GameManager))]
    static class GameplayPatches
    {
        [HarmonyPatch(nameof(GameManager.CreatePlayers))]
        [HarmonyPostfix]
        static void CreatePlayers_Postfix(GameManager __instance)
        {
            try
            {
                // This runs before the enabled check, so an overlay left from an earlier song is
                // removed even when this song doesn't get one.
                Plugin.DestroyOverlay();

                var modifierState = Plugin.ModifierState;
                if (modifierState is null || !modifierState.IsEnabledForAnyPlayer(__instance.YargPlayers))
                {
                    return;
                }

                Plugin.CreateOverlay();
                Plugin.Log?.LogInfo("Sync Chart overlay enabled for this song.");
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogError($"Failed to initialize Sync Chart overlay: {ex}");
            }
        }

        [HarmonyPatch(nameof(GameManager.SetSongTime))]
        [HarmonyPostfix]
        static void SetSongTime_Postfix(GameManager __instance, double time)
        {
            try
            {
                SyncChartOverlay? overlay = Plugin.ActiveOverlay;
                if (overlay == null)
                {
                    return;
                }

                // Outside practice, only a jump to the start (time at most 0.001, as on a restart)
                // resets the stats. In practice, every time set resets them when the setting is
                // on, so each loop starts fresh.
                if ((!__instance.IsPractice && time <= 0.001) || (__instance.IsPractice && Plugin.ResetOnPracticeLoop))
                {
                    overlay.ResetStats();
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogWarning($"Error handling SetSongTime in Sync Chart: {ex.Message}");
            }
        }

        [HarmonyPatch(nameof(GameManager.OnDestroy))]
        [HarmonyPrefix]
        static void OnDestroy_Prefix()
        {
            try
            {
                Plugin.DestroyOverlay();
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogWarning($"Error cleaning up Sync Chart overlay: {ex.Message}");
            }
        }
    }
}
