/*
 * Drives the plugin through the host's menu, song and settings calls and checks the menus, the
 * chart overlay and the saved config. A static constructor points the config folder at a fresh
 * temporary directory, seeds the anchor setting and loads the plugin once, so every test shares
 * the plugin's static settings, its config file and the player list that each helper replaces.
 * Helpers build profiles, menus and songs the way a player reaches them, and Hit turns a
 * millisecond offset into an input time.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;
using YARG.Core.Game;
using YARG.Gameplay;
using YARG.Menu.DifficultySelect;
using YARG.Player;
using YargSyncChart;
using YargSyncChart.UI;

// Loads the plugin once, as the mod loader does. One class, so no test runs in parallel.
public class SyncChartTests
{
    /// <summary>
    /// The assignment runs in this field initializer, before the static constructor's body, so the
    /// plugin's config file lands in the temporary folder.
    /// </summary>
    static readonly string ConfigPath = Path.Combine(Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName, "yargsyncchart.cfg");
    static readonly StringWriter Log = new();

    static SyncChartTests()
    {
        // Only the anchor is seeded; Bind keeps a value already in the file, so it reads TopLeft
        // rather than its default, and the load test finds it right after the load message.
        File.WriteAllText(ConfigPath, "Anchor = TopLeft");
        Console.SetOut(Log);
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Log.Write(Plugin.AnchorSetting.Value);
    }

    static void Players(params YargProfile[] profiles) => PlayerContainer.Players = [.. profiles.Select(profile => new YargPlayer { Profile = profile })];

    // The menu's items, checked to be in navigation order.
    static MonoBehaviour[] Menu(bool modifiers, YargProfile profile)
    {
        Players(profile);
        var menu = new GameObject("Menu").AddComponent<DifficultySelectMenu>();
        (modifiers ? (Action) menu.CreateModifierMenu : menu.CreateMainMenu)();
        var container = Traverse.Create(menu).Field<Transform>("_container").Value;
        var items = Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i).GetComponent<MonoBehaviour>()).ToArray();
        // Traverse reads the private fields, so the container's children and the navigation group
        // must list the same items in the same order.
        Assert.Equal(items, Traverse.Create(menu).Field("_navGroup").Field<System.Collections.IList>("_navigatables").Value);
        return items;
    }

    static ModifierItem Toggle(YargProfile profile) => Menu(true, profile).OfType<ModifierItem>().SingleOrDefault(item => item.gameObject.name == "Sync Chart");

    static YargProfile Profile(bool syncChart, params Modifier[] modifiers)
    {
        var profile = new YargProfile { Id = Guid.NewGuid(), Modifiers = [.. modifiers] };
        if (syncChart)
        {
            // Pressing the menu's toggle is what turns Sync Chart on, so the state is saved to the
            // config file as in play.
            Toggle(profile).Press();
        }
        return profile;
    }

    static GameManager Song(params YargProfile[] profiles)
    {
        Players(profiles);
        var gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        gameManager.CreatePlayers();
        return gameManager;
    }

    static void Hit(GameManager gameManager, double offsetMs)
    {
        // The note is at 1.0 s, so an offset of +20 gives an input at 1.020 s.
        gameManager.InputTime = 1.0 + offsetMs / 1000.0;
        new AutoCalibrator(gameManager).RecordAccuracy(1.0);
    }

    /// <summary>
    /// Child 0 is the chart panel; under it, children 0 to 19 are the bars and child 20 is the
    /// label.
    /// </summary>
    static RectTransform Panel(int child) => (RectTransform) Plugin.ActiveOverlay.transform.GetChild(0).GetChild(child);

    static string Label => Panel(20).GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void Load_ReadsSettingsAndAppliesPatches() => Assert.Matches("Sync Chart loaded, 6 methods patched.\\s+TopLeft", Log.ToString());

    [Fact]
    public void ModifierMenu_TogglesBeforeBackAndSavesTheProfilesSetting()
    {
        var profile = Profile(false);
        Assert.Equal(["NoFail", "Sync Chart", "Back"], Menu(true, profile).Select(item => item.gameObject.name));
        Toggle(profile).Press();
        Assert.True(Toggle(profile).Active);
        Assert.True(new ModifierState(new ConfigFile(ConfigPath)).IsEnabledForProfile(profile.Id));
        Assert.Null(Toggle(null));
    }

    [Fact]
    public void MainMenu_ModifiersCardReplacesNoneOrAppends()
    {
        Assert.Equal("Modifiers: Sync Chart", Menu(false, Profile(true)).Single().ToString());
        Assert.Equal("Modifiers: NoFail\nSync Chart", Menu(false, Profile(true, Modifier.NoFail)).Single().ToString());
    }

    [Fact]
    public void Song_HasOverlayWhenAnyPlayersProfileHasSyncChartOn()
    {
        Song(null, Profile(false), Profile(true));
        Assert.NotNull(Plugin.ActiveOverlay);
        Song(null, Profile(false));
        Assert.Null(Plugin.ActiveOverlay);
    }

    [Fact]
    public void Hits_FillChartAndLabelButNotWhileSeeking()
    {
        var gameManager = Song(Profile(true));
        // The bins are 12, 8, 12, 0 and 19 (the last two clamped), so bin 12 holds 2 and is the
        // full 60 high, bins 0, 8 and 19 are half that and bin 15 is empty; the sum 31 over 5 hits
        // gives +6.2, and the hit made while seeking adds nothing.
        Array.ForEach([20, -15, 26, -500, 500], offset => Hit(gameManager, offset));
        gameManager.IsSeekingReplay = true;
        Hit(gameManager, 50);
        Assert.Equal("Hits: 5  Mean: +6.2 ms", Label);
        Assert.Equal([30f, 30f, 60f, 30f, 0f], new[] { 0, 8, 12, 19, 15 }.Select(bin => Panel(bin).sizeDelta.y));
    }

    [Theory]
    [InlineData(false, true, 5.0, false)]
    [InlineData(false, true, 0.0, true)]
    [InlineData(true, true, 5.0, true)]
    [InlineData(true, false, 0.0, false)]
    public void SetSongTime_ClearsOnRestartOrPracticeLoop(bool practice, bool resetOnPracticeLoop, double time, bool cleared)
    {
        Plugin.ResetOnPracticeLoopSetting.Value = resetOnPracticeLoop;
        var gameManager = Song(Profile(true));
        gameManager.IsPractice = practice;
        Hit(gameManager, -30);
        gameManager.SetSongTime(time);
        Assert.Equal(cleared ? "Hits: 0  Mean: 0.0 ms" : "Hits: 1  Mean: -30.0 ms", Label);
    }

    [Theory]
    [InlineData(SyncChartAnchor.BottomLeft, 0f, 0f)]
    [InlineData(SyncChartAnchor.RightEdge, 1f, 0.5f)]
    public void Overlay_SitsAtTheAnchor(SyncChartAnchor anchor, float x, float y)
    {
        // The overlay reads the anchor in its Awake, so it is set before the song starts.
        Plugin.AnchorSetting.Value = anchor;
        Song(Profile(true));
        Assert.Equal(new Vector2(x, y), ((RectTransform) Plugin.ActiveOverlay.transform.GetChild(0)).pivot);
    }

    [Fact]
    public void SongEnd_RemovesOverlay()
    {
        UnityEngine.Object.Destroy(Song(Profile(true)).gameObject);
        Assert.Null(Plugin.ActiveOverlay);
    }
}
