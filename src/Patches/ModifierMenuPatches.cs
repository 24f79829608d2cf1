/*
 * Adds a Sync Chart toggle to the difficulty menu's modifier list and shows it on the main menu's
 * modifiers summary card. Private menu fields are read by reflection. If a needed field or the
 * current player's profile is missing, the hooks return without changing the menu. The toggle
 * stores its value per profile in the plugin's modifier state, and the main menu hook reads that
 * value back to decide whether to show the label. Errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using YARG.Core.Game;
using YARG.Localization;
using YARG.Menu.DifficultySelect;
using YARG.Menu.Navigation;
using YARG.Player;

namespace YargSyncChart.Patches
{
    [HarmonyPatch(typeof(DifficultySelectMenu))]
    static class ModifierMenuPatches
    {
        /// <summary>
        /// Looked up once by name. AccessTools.Field yields null when a field is absent, and each
        /// use below checks for that before reading.
        /// </summary>
        static readonly FieldInfo ContainerField = AccessTools.Field(typeof(DifficultySelectMenu), "_container");
        static readonly FieldInfo NavGroupField = AccessTools.Field(typeof(DifficultySelectMenu), "_navGroup");
        static readonly FieldInfo ModifierItemPrefabField = AccessTools.Field(typeof(DifficultySelectMenu), "_modifierItemPrefab");
        static readonly FieldInfo PlayerIndexField = AccessTools.Field(typeof(DifficultySelectMenu), "_playerIndex");
        static readonly FieldInfo NavGroupItemsField = AccessTools.Field(typeof(NavigationGroup), "_navigatables");
        static readonly FieldInfo DifficultyItemHeaderField = AccessTools.Field(typeof(DifficultyItem), "_header");
        static readonly FieldInfo DifficultyItemBodyField = AccessTools.Field(typeof(DifficultyItem), "_body");

        /// <summary>
        /// Maps the menu's stored player index into the global player list. Returns null when the
        /// index field is missing or the index is negative, equal to Count, or past it.
        /// </summary>
        static YargPlayer? GetCurrentPlayer(DifficultySelectMenu menu)
        {
            if (PlayerIndexField == null)
            {
                return null;
            }

            int playerIndex = (int) PlayerIndexField.GetValue(menu);
            var players = PlayerContainer.Players;
            if (players == null || playerIndex < 0 || playerIndex >= players.Count)
            {
                return null;
            }

            return players[playerIndex];
        }

        [HarmonyPatch(nameof(DifficultySelectMenu.CreateModifierMenu))]
        [HarmonyPostfix]
        static void CreateModifierMenu_Postfix(DifficultySelectMenu __instance)
        {
            try
            {
                var state = Plugin.ModifierState;
                if (state == null)
                {
                    return;
                }

                var profile = GetCurrentPlayer(__instance)?.Profile;
                if (profile is null)
                {
                    return;
                }

                var container = ContainerField?.GetValue(__instance) as Transform;
                var navGroup = NavGroupField?.GetValue(__instance) as NavigationGroup;
                var prefab = ModifierItemPrefabField?.GetValue(__instance) as ModifierItem;
                if (container == null || navGroup == null || prefab == null)
                {
                    return;
                }

                // Taken before instantiating, because the new child raises childCount. With 5
                // children this is 4, so the new item lands just before the existing last entry.
                // An empty container gives 0 through Math.Max.
                int insertIndex = Math.Max(0, container.childCount - 1);
                NavigatableBehaviour? lastNavigatable = null;
                // The last registered navigatable is remembered so the navigation order can match
                // the visual order set below.
                if (NavGroupItemsField?.GetValue(navGroup) is List<NavigatableBehaviour> navigatables && navigatables.Count > 0)
                {
                    lastNavigatable = navigatables[navigatables.Count - 1];
                }

                var item = UnityEngine.Object.Instantiate(prefab, container);
                var profileId = profile.Id;
                // The toggle starts from the stored state and writes changes back under the
                // profile id captured here.
                bool initial = state.IsEnabledForProfile(profileId);

                item.Initialize("Sync Chart", initial, active =>
                {
                    state.SetEnabledForProfile(profileId, active);
                });

                item.transform.SetSiblingIndex(insertIndex);

                // Removing and re-adding the old last entry puts the new item second to last in
                // navigation, matching its sibling position. With no earlier entries it is simply
                // appended.
                if (lastNavigatable != null)
                {
                    navGroup.RemoveNavigatable(lastNavigatable);
                    navGroup.AddNavigatable(item);
                    navGroup.AddNavigatable(lastNavigatable);
                }
                else
                {
                    navGroup.AddNavigatable(item);
                }

                // Selection is reset to the first entry once the group's contents have changed.
                navGroup.SelectFirst();
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"Failed to inject Sync Chart into Modifiers menu: {ex}");
            }
        }

        [HarmonyPatch(nameof(DifficultySelectMenu.CreateMainMenu))]
        [HarmonyPostfix]
        static void CreateMainMenu_Postfix(DifficultySelectMenu __instance)
        {
            try
            {
                var state = Plugin.ModifierState;
                if (state == null)
                {
                    return;
                }

                var profile = GetCurrentPlayer(__instance)?.Profile;
                // The summary is only touched when this player's profile has the toggle on.
                if (profile is null || !state.IsEnabledForProfile(profile.Id))
                {
                    return;
                }

                var container = ContainerField?.GetValue(__instance) as Transform;
                if (container == null ||
                    DifficultyItemHeaderField == null ||
                    DifficultyItemBodyField == null)
                {
                    return;
                }

                // The modifiers card is found by comparing its header with this localized title.
                // An empty body, or one equal to the localized name for no modifier, means nothing
                // else is listed.
                string modifiersTitle = Localize.Key("Menu.DifficultySelect", "Modifiers");
                string localizedNone = Localize.ToLocalizedName(Modifier.None);

                for (int i = 0; i < container.childCount; i++)
                {
                    var child = container.GetChild(i).GetComponent<DifficultyItem>();
                    if (child == null)
                    {
                        continue;
                    }

                    var header = DifficultyItemHeaderField.GetValue(child) as TextMeshProUGUI;
                    var body = DifficultyItemBodyField.GetValue(child) as TextMeshProUGUI;
                    if (header == null || body == null)
                    {
                        continue;
                    }

                    if (!string.Equals(header.text, modifiersTitle, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    string currentValue = body.text?.Trim() ?? string.Empty;
                    // An empty or none-equivalent body becomes just Sync Chart. A body listing
                    // another modifier gets Sync Chart on a new line. A body that already contains
                    // it is left alone, so repeated calls don't duplicate the label.
                    if (string.IsNullOrEmpty(currentValue) || string.Equals(currentValue, localizedNone, StringComparison.Ordinal))
                    {
                        body.text = "Sync Chart";
                    }
                    else if (!currentValue.Contains("Sync Chart", StringComparison.Ordinal))
                    {
                        body.text = currentValue + "\nSync Chart";
                    }

                    // Only the first card whose header matches is updated.
                    break;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"Failed to update Modifiers summary card for Sync Chart: {ex}");
            }
        }
    }
}
