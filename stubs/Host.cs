// A plain stand-in for the host, which can't be had here: Unity, its UI and TextMeshPro, BepInEx
// and the game. Only the members that the mod and its example call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using YARG.Core.Game;
using YARG.Localization;
using YARG.Menu.Navigation;
using YARG.Player;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Makes a fresh object holding only a new T and copies nothing but the name, where Unity
        /// clones the whole object with its components and field values and names the copy with
        /// "(Clone)".
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Component, new()
        {
            var copy = new GameObject(original.name).AddComponent<T>();
            copy.transform.SetParent(parent);
            return copy;
        }

        /// <summary>
        /// Only calls OnDestroy on each component, at once, and accepts only a GameObject, where
        /// Unity destroys the object and its children at the end of the frame and also takes a
        /// single component.
        /// </summary>
        public static void Destroy(Object obj) => ((GameObject) obj).components.ForEach(component => GameObject.Send(component, "OnDestroy"));
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform { get; private set; }

        // Runs Awake, as the engine does; a RectTransform replaces the Transform.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            if (component is Transform added)
            {
                components.Remove(transform);
                transform = added;
            }
            components.Add(component);
            Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => (T) components.Find(component => component is T);

        internal static void Send(Component component, string message) =>
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        readonly List<Transform> children = new();
        Transform parent;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            (parent = newParent)?.children.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(index, this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta;
    }

    public class Canvas : MonoBehaviour
    {
    }

    public record struct Vector2(float x, float y);
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }
}

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public readonly string GUID;

        /// <summary>
        /// Keeps only the GUID, where BepInEx also keeps the name and version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    public static class Paths
    {
        public static string ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public readonly ConfigFile Config;
        protected readonly ManualLogSource Logger = new();

        protected BaseUnityPlugin() =>
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
    }
}

namespace BepInEx.Configuration
{
    // Each setting is a "Key = Value" line; setting one saves them all.
    public class ConfigFile
    {
        readonly string path;
        internal readonly Dictionary<string, string> values;

        public ConfigFile(string path)
        {
            this.path = path;
            var lines = File.Exists(path) ? File.ReadAllLines(path).Where(line => line.Contains(" = ")) : [];
            values = lines.Select(line => line.Split(" = ", 2)).ToDictionary(pair => pair[0], pair => pair[1]);
        }

        /// <summary>
        /// The section and description are ignored and entries are keyed by key alone, while
        /// BepInEx keys them by section and key and writes section headers and descriptions to the
        /// file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            values.TryAdd(key, defaultValue.ToString());
            return new ConfigEntry<T> { file = this, key = key };
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, values.Select(pair => pair.Key + " = " + pair.Value));
        }
    }

    public class ConfigEntry<T>
    {
        internal ConfigFile file;
        internal string key;

        public T Value
        {
            get => (T) TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(file.values[key]);
            set
            {
                file.values[key] = value.ToString();
                file.Save();
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public void LogInfo(object data) => Console.WriteLine("[Info] " + data);

        public void LogWarning(object data) => Console.WriteLine("[Warning] " + data);

        public void LogError(object data) => Console.WriteLine("[Error] " + data);
    }
}

namespace YARG.Core.Game
{
    public enum Modifier
    {
        None,
        NoFail,
    }

    public class YargProfile
    {
        public Guid Id;
        public List<Modifier> Modifiers = new();
    }
}

namespace YARG.Player
{
    public class YargPlayer
    {
        public YargProfile Profile;
    }

    public static class PlayerContainer
    {
        public static List<YargPlayer> Players = new();
    }
}

namespace YARG.Localization
{
    public static class Localize
    {
        public static string Key(params string[] parts) => parts[^1];

        public static string ToLocalizedName(Modifier modifier) => modifier.ToString();
    }
}

namespace YARG.Gameplay
{
    public class GameManager : MonoBehaviour
    {
        public List<YargPlayer> YargPlayers;
        public bool IsPractice, IsSeekingReplay;
        public double InputTime;

        public void CreatePlayers() => YargPlayers = PlayerContainer.Players.ToList();

        public void SetSongTime(double time) => InputTime = time;

        public void OnDestroy()
        {
        }
    }

    public class AutoCalibrator
    {
        readonly GameManager _gameManager;

        public AutoCalibrator(GameManager gameManager) => _gameManager = gameManager;

        public void RecordAccuracy(double noteTime)
        {
        }
    }
}

namespace YARG.Menu.Navigation
{
    public class NavigatableBehaviour : MonoBehaviour
    {
    }

    public class NavigationGroup : MonoBehaviour
    {
        readonly List<NavigatableBehaviour> _navigatables = new();

        public void AddNavigatable(NavigatableBehaviour item) => _navigatables.Add(item);

        public void RemoveNavigatable(NavigatableBehaviour item) => _navigatables.Remove(item);

        public void SelectFirst()
        {
        }
    }
}

namespace YARG.Menu.DifficultySelect
{
    public class ModifierItem : NavigatableBehaviour
    {
        Action<bool> _onChange;

        public bool Active { get; private set; }

        public void Initialize(string text, bool active, Action<bool> onChange) => (gameObject.name, Active, _onChange) = (text, active, onChange);

        public void Press() => _onChange(Active = !Active);
    }

    public class DifficultyItem : NavigatableBehaviour
    {
        TextMeshProUGUI _header = new(), _body = new();

        public void Initialize(string header, string body) => (_header.text, _body.text) = (header, body);

        public override string ToString() => _header.text + ": " + _body.text;
    }

    public class DifficultySelectMenu : MonoBehaviour
    {
        Transform _container;
        NavigationGroup _navGroup;
        ModifierItem _modifierItemPrefab = new GameObject("ModifierItem").AddComponent<ModifierItem>();
        int _playerIndex = 0;

        YargProfile Profile => PlayerContainer.Players[_playerIndex].Profile;

        public void CreateModifierMenu()
        {
            Clear();
            Add<ModifierItem>("NoFail").Initialize(Localize.ToLocalizedName(Modifier.NoFail), Profile?.Modifiers.Contains(Modifier.NoFail) == true, _ => { });
            Add<NavigatableBehaviour>("Back");
        }

        public void CreateMainMenu()
        {
            Clear();
            var modifiers = Profile?.Modifiers.Count > 0 ? Profile.Modifiers : [Modifier.None];
            Add<DifficultyItem>("Modifiers").Initialize(Localize.Key("Menu.DifficultySelect", "Modifiers"),
                string.Join("\n", modifiers.Select(Localize.ToLocalizedName)));
        }

        void Clear()
        {
            _container = new GameObject("Container").transform;
            _navGroup = new GameObject("Navigation").AddComponent<NavigationGroup>();
        }

        T Add<T>(string name) where T : NavigatableBehaviour, new()
        {
            var item = new GameObject(name).AddComponent<T>();
            item.transform.SetParent(_container);
            _navGroup.AddNavigatable(item);
            return item;
        }
    }
}
