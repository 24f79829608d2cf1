// The host's part, as the mod loader and the game do it: one hit per argument (offset in ms, + late).
using System;
using HarmonyLib;
using UnityEngine;
using YARG.Core.Game;
using YARG.Gameplay;
using YARG.Menu.DifficultySelect;
using YARG.Player;
using YargSyncChart;

// Sets up one player, loads the plugin, and turns Sync Chart on for that player through the
// difficulty menu's second modifier item when it reads off, then prints the main menu's Modifiers
// card. A song then takes each argument as one hit and prints the chart's label, again after a
// restart at time 0 and once more after the song ends.
PlayerContainer.Players.Add(new YargPlayer { Profile = new YargProfile { Id = new Guid("6f1c2a34-0000-4000-8000-000000000001") } });
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

var menu = new GameObject("DifficultySelectMenu").AddComponent<DifficultySelectMenu>();
var container = Traverse.Create(menu).Field<Transform>("_container");
menu.CreateModifierMenu();
var toggle = container.Value.GetChild(1).GetComponent<ModifierItem>();
Console.WriteLine($"Item 2: {toggle.gameObject.name}, {(toggle.Active ? "on" : "off, pressed")}");
if (!toggle.Active)
{
    toggle.Press();
}
menu.CreateMainMenu();
Console.WriteLine(container.Value.GetChild(0).GetComponent<DifficultyItem>());

var gameManager = new GameObject("GameManager").AddComponent<GameManager>();
gameManager.CreatePlayers();
foreach (string offset in args)
{
    // The note sits at 2.0 s, so the argument 25 gives an input at 2.025 s, a hit 25 ms late.
    gameManager.InputTime = 2.0 + double.Parse(offset) / 1000.0;
    new AutoCalibrator(gameManager).RecordAccuracy(2.0);
}
Console.WriteLine(Label());
gameManager.SetSongTime(0);
Console.WriteLine("Restarted: " + Label());
UnityEngine.Object.Destroy(gameManager.gameObject);
Console.WriteLine("Ended: " + Label());

string Label() => Plugin.ActiveOverlay?.transform.GetChild(0).GetChild(20).GetComponent<TMPro.TextMeshProUGUI>().text ?? "no overlay";
