// Stand-in for BoneLib: the player's parts, the level-load hook, the embedded asset bundles,
// sounds and notifications (printed), and BoneMenu's pages and elements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BoneLib
{
    public static class Player
    {
        public static Transform Head, Avatar, LeftHand, RightHand;

        /// <summary>
        /// What each hand holds, as the host sets it.
        /// </summary>
        public static readonly Dictionary<Transform, GameObject> Held = new();

        public static GameObject GetObjectInHand(Transform hand) => Held.GetValueOrDefault(hand);
    }

    public struct LevelInfo
    {
        public string title;
    }

    public static class Hooking
    {
        public static event Action<LevelInfo> OnLevelLoaded;

        public static void LevelLoaded(LevelInfo info) => OnLevelLoaded?.Invoke(info);
    }

    public static class HelperMethods
    {
        public static bool Android;

        public static bool IsAndroid() => Android;

        /// <summary>
        /// Reads a placeholder bundle: one asset path a line.
        /// </summary>
        public static AssetBundle LoadEmbeddedAssetBundle(Assembly assembly, string name)
        {
            using var reader = new StreamReader(assembly.GetManifestResourceStream(name));
            return new AssetBundle { AssetPaths = reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) };
        }

        /// <summary>
        /// A blank asset named after its file, or null when the bundle doesn't list the path.
        /// </summary>
        public static T LoadPersistentAsset<T>(AssetBundle bundle, string path) where T : UnityEngine.Object, new()
        {
            if (Array.IndexOf(bundle.AssetPaths, path) < 0) return null;
            var asset = new T { name = Path.GetFileNameWithoutExtension(path) };
            if (asset is GameObject prefab) GameObject.SceneRoots.Remove(prefab);
            return asset;
        }
    }

    public static class Audio
    {
        public const string UI = "UI";

        /// <summary>
        /// Prints the mixer and clip name instead of playing sound; volume and pitch are ignored.
        /// </summary>
        public static void Play2DOneShot(AudioClip clip, string mixer, float volume, float pitch) =>
            Console.WriteLine($"[Audio] {mixer} plays {clip.name}");
    }
}

namespace BoneLib.Notifications
{
    public enum NotificationType { Error, Success }

    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public NotificationType Type { get; set; }
        public float PopupLength { get; set; }
        public bool ShowTitleOnPopup { get; set; }
    }

    public static class Notifier
    {
        /// <summary>
        /// Prints the type, title and message rather than showing a popup; popup length and the
        /// title flag are unused.
        /// </summary>
        public static void Send(Notification notification) =>
            Console.WriteLine($"[Notification] {notification.Type}: {notification.Title} - {notification.Message}");
    }
}

namespace BoneLib.BoneMenu
{
    public abstract class Element
    {
        public string Name { get; set; }
    }

    public class FunctionElement : Element
    {
        public Action Callback { get; set; }
    }

    public class FloatElement : Element
    {
        public float Value { get; set; }
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public Action<float> Callback { get; set; }
    }

    /// <summary>
    /// A page; a linked subpage stands among its elements.
    /// </summary>
    public class Page : Element
    {
        public static readonly Page Root = new();

        public readonly List<Element> Elements = new();

        public Texture2D Logo { get; set; }

        /// <summary>
        /// The color and element limit are ignored here.
        /// </summary>
        public Page CreatePage(string name, Color color, int maxElements = 0, bool createLink = true)
        {
            var page = new Page { Name = name };
            if (createLink) Elements.Add(page);
            return page;
        }

        public FunctionElement CreateFunction(string name, Color color, Action callback) =>
            Add(new FunctionElement { Name = name, Callback = callback });

        /// <summary>
        /// Color and increment are ignored, unlike BoneMenu, which uses them for the element's
        /// color and step.
        /// </summary>
        public FloatElement CreateFloat(string name, Color color, float startingValue, float increment, float minValue, float maxValue, Action<float> callback) =>
            Add(new FloatElement { Name = name, Value = startingValue, MinValue = minValue, MaxValue = maxValue, Callback = callback });

        private T Add<T>(T element) where T : Element
        {
            Elements.Add(element);
            return element;
        }
    }
}
