using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using YARG.Player;

namespace YargSyncChart
{
    /// <summary>
    /// Which player profiles have Sync Chart on. It is off until turned on, and kept by profile id
    /// in the plugin's config file.
    /// </summary>
    public class ModifierState
    {
        readonly ConfigEntry<string> enabledProfiles;
        readonly HashSet<Guid> enabled;

        public ModifierState(ConfigFile config)
        {
            enabledProfiles = config.Bind("Modifiers", "EnabledProfiles", "", "Ids of the profiles with Sync Chart on.");
            enabled = new HashSet<Guid>(enabledProfiles.Value.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse));
        }

        public bool IsEnabledForProfile(Guid profileId) => enabled.Contains(profileId);

        public void SetEnabledForProfile(Guid profileId, bool active)
        {
            if (active ? enabled.Add(profileId) : enabled.Remove(profileId))
            {
                enabledProfiles.Value = string.Join(",", enabled);
            }
        }

        // A player with no profile counts as off.
        public bool IsEnabledForAnyPlayer(IEnumerable<YargPlayer> players) => players.Any(player => player.Profile != null && IsEnabledForProfile(player.Profile.Id));
    }
}
