// Stand-in for UnityEngine: the scene's objects and components, cameras and layers, the screen's
// frame buffer, textures, image encoding (through StbImageWriteSharp) and coroutine waits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private int _id = ++_nextId;
        private bool _destroyed;

        public string name { get; set; }

        public int GetInstanceID() => _id;

        /// <summary>
        /// As in Unity, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b) =>
            a is null || a._destroyed ? b is null || b._destroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o && this == o;

        public override int GetHashCode() => _id;

        /// <summary>
        /// Copies the hierarchy with its components; the copy is named "Name(Clone)".
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null, bool worldPositionStays = true)
        {
            // worldPositionStays is ignored, and components are copied member by member, so
            // reference fields are shared, unlike Unity's serialized copy.
            GameObject copy = Copy(original, parent);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { layer = original.layer, activeSelf = original.activeSelf };
            foreach (var component in original.Components.Where(c => c is not Transform))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                clone._id = ++_nextId;
                copy.Components.Add(clone);
            }
            Transform from = original.transform, to = copy.transform;
            (to.localPosition, to.localRotation, to.localScale) = (from.localPosition, from.localRotation, from.localScale);
            to.SetParent(parent);
            foreach (var child in from.Children.ToArray())
                Copy(child.gameObject, to);
            return copy;
        }

        /// <summary>
        /// Destruction here is immediate, with the object and its children gone from the scene at
        /// once, unlike Unity, which destroys at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var t in go.GetComponentsInChildren<Transform>(true))
                    t.gameObject._destroyed = true;
                go.transform.SetParent(null);
                GameObject.SceneRoots.Remove(go);
            }
            obj._destroyed = true;
        }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// The scene's root objects, in the order they were made.
        /// </summary>
        public static readonly List<GameObject> SceneRoots = new();

        internal readonly List<Component> Components = new();

        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            SceneRoots.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// includeInactive is ignored: inactive objects are always included, while Unity leaves
        /// them out unless it is true.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Components.OfType<T>().Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public readonly List<Transform> Children = new();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        /// <summary>
        /// Keeps the local values, as worldPositionStays = false does.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            if (parent is null) GameObject.SceneRoots.Remove(gameObject);
            else parent.Children.Remove(this);
            parent = newParent;
            if (newParent is null) GameObject.SceneRoots.Add(gameObject);
            else newParent.Children.Add(this);
        }
    }

    public enum StereoTargetEyeMask { None, Left, Right, Both }

    public class Camera : Component
    {
        /// <summary>
        /// Returns every camera in the scene, while Unity's list holds only enabled cameras.
        /// </summary>
        public static Camera[] allCameras =>
            GameObject.SceneRoots.SelectMany(go => go.GetComponentsInChildren<Camera>()).ToArray();

        public int cullingMask { get; set; } = -1;
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public float fieldOfView { get; set; } = 60f;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public static class LayerMask
    {
        /// <summary>
        /// The game's layer names; an empty name is a free layer.
        /// </summary>
        public static readonly string[] Names = new string[32];

        public static string LayerToName(int layer) => Names[layer] ?? "";
    }

    /// <summary>
    /// The screen's size and its frame buffer, RGBA rows from the top, as the host sets them.
    /// </summary>
    public static class Screen
    {
        public static int width;
        public static int height;
        public static byte[] frame;
        internal static bool drawn;
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public byte[] pixels;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }

        public Texture2D(int width, int height) => (this.width, this.height, pixels) = (width, height, new byte[width * height * 4]);

        /// <summary>
        /// Copies the rectangle of the frame buffer into this texture at (destX, destY), once the
        /// frame is drawn; before, the texture stays black.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            if (!Screen.drawn) return;
            int w = (int)source.width;
            for (int y = 0; y < (int)source.height; y++)
                Array.Copy(Screen.frame, (((int)source.y + y) * Screen.width + (int)source.x) * 4,
                    pixels, ((destY + y) * width + destX) * 4, w * 4);
        }

        /// <summary>
        /// Uploads to the GPU in Unity; the pixels here are already where they are read.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static readonly List<RenderTexture> All = new();

        public RenderTexture() => All.Add(this);

        public void Release() => pixels = null;
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// As in Unity, the texture must have the screen's size.
        /// </summary>
        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture)
        {
            if (renderTexture.width == Screen.width && renderTexture.height == Screen.height)
                renderTexture.pixels = (byte[])Screen.frame.Clone();
        }
    }

    public static class ImageConversion
    {
        private const ColorComponents Rgba = ColorComponents.RedGreenBlueAlpha;

        public static byte[] EncodeToPNG(Texture2D tex) => Encode((w, s) => w.WritePng(tex.pixels, tex.width, tex.height, Rgba, s));

        public static byte[] EncodeToJPG(Texture2D tex, int quality) => Encode((w, s) => w.WriteJpg(tex.pixels, tex.width, tex.height, Rgba, s, quality));

        public static byte[] EncodeToTGA(Texture2D tex) => Encode((w, s) => w.WriteTga(tex.pixels, tex.width, tex.height, Rgba, s));

        private static byte[] Encode(Action<ImageWriter, Stream> write)
        {
            var stream = new MemoryStream();
            write(new ImageWriter(), stream);
            return stream.ToArray();
        }
    }

    public class AudioClip : Object { }

    /// <summary>
    /// A placeholder bundle: the asset paths it lists.
    /// </summary>
    public class AssetBundle : Object
    {
        public string[] AssetPaths;
    }

    public class WaitForSeconds
    {
        public readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public class WaitForEndOfFrame { }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;

        /// <summary>
        /// Stores the angles only; there is no rotation math as in Unity.
        /// </summary>
        public static Quaternion Euler(Vector3 euler) => new() { eulerAngles = euler };
    }

    /// <summary>
    /// Has no alpha channel, unlike Unity's Color.
    /// </summary>
    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b) => (this.r, this.g, this.b) = (r, g, b);

        public static Color red => new(1f, 0f, 0f);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);
    }
}
