/*
 * Loads the mod's textures, prefabs, render texture and audio clips from an asset bundle embedded
 * in this assembly, picking the Android or Windows bundle by platform. It exposes them as static
 * properties used by the menu, preview and screenshot code. Load must run after ModPrefs.Init
 * because the Android path reads a preference. Any property the chosen path does not load stays
 * null.
 */
using BoneLib;
using MelonLoader;
using System.Reflection;
using UnityEngine;

namespace VelmeTro.Polarized
{
    internal static class ModAssets
    {
        private static readonly Assembly CurrentAsm = Assembly.GetExecutingAssembly();

        /// <summary>
        /// Set only by Load; PreviewHandler resizes PreviewRT to the screen each time the preview
        /// is shown and releases it when the preview closes.
        /// </summary>
        public static GameObject PreviewObj { get; private set; }
        public static RenderTexture PreviewRT { get; private set; }
        public static Texture2D MainIcon { get; private set; }
        public static GameObject ClonePointerOuter { get; private set; }
        public static GameObject FrozenObjPointerOuter { get; private set; }
        public static AudioClip TimerAudio { get; private set; }
        public static AudioClip StartAudio { get; private set; }
        public static AudioClip CaptureAudio { get; private set; }

        public static void Load()
        {
            // On Android, only the icon and the two identifier prefabs are loaded by default.
            if (HelperMethods.IsAndroid())
            {
                LoadQuest();
                return;
            }

            LoadPC();
        }

        private static void LoadQuest()
        {
            AssetBundle bundle = HelperMethods.LoadEmbeddedAssetBundle(CurrentAsm, "VelmeTro.Polarized.Resources.PolarizedData.Android.pack");

            MainIcon = HelperMethods.LoadPersistentAsset<Texture2D>(bundle, "Assets/MainIcon.png");
            ClonePointerOuter = HelperMethods.LoadPersistentAsset<GameObject>(bundle, "Assets/IdentifierBig.prefab");
            FrozenObjPointerOuter = HelperMethods.LoadPersistentAsset<GameObject>(bundle, "Assets/IdentifierSmall.prefab");

            // Without the override, the preview object, render texture and the three sounds stay
            // null on Android. PreviewHandler checks the preview assets and logs an error instead
            // of building the preview.
            if (!ModPrefs.AllowUnsupportedOptions.Value) return;

            PreviewObj = HelperMethods.LoadPersistentAsset<GameObject>(bundle, "Assets/Preview.prefab");
            PreviewRT = HelperMethods.LoadPersistentAsset<RenderTexture>(bundle, "Assets/PreviewRT.rendertexture");

            TimerAudio = HelperMethods.LoadPersistentAsset<AudioClip>(bundle, "Assets/TimerAudio.wav");
            StartAudio = HelperMethods.LoadPersistentAsset<AudioClip>(bundle, "Assets/StartAudio.wav");
            CaptureAudio = HelperMethods.LoadPersistentAsset<AudioClip>(bundle, "Assets/CaptureAudio.wav");
        }

        private static void LoadPC()
        {
            // The Windows path loads all eight assets unconditionally.
            AssetBundle bundle = HelperMethods.LoadEmbeddedAssetBundle(CurrentAsm, "VelmeTro.Polarized.Resources.PolarizedData.Windows.pack");

            PreviewObj = HelperMethods.LoadPersistentAsset<GameObject>(bundle, "Assets/Preview.prefab");
            PreviewRT = HelperMethods.LoadPersistentAsset<RenderTexture>(bundle, "Assets/PreviewRT.rendertexture");
            MainIcon = HelperMethods.LoadPersistentAsset<Texture2D>(bundle, "Assets/MainIcon.png");

            TimerAudio = HelperMethods.LoadPersistentAsset<AudioClip>(bundle, "Assets/TimerAudio.wav");
            StartAudio = HelperMethods.LoadPersistentAsset<AudioClip>(bundle, "Assets/StartAudio.wav");
            CaptureAudio = HelperMethods.LoadPersistentAsset<AudioClip>(bundle, "Assets/CaptureAudio.wav");

            ClonePointerOuter = HelperMethods.LoadPersistentAsset<GameObject>(bundle, "Assets/IdentifierBig.prefab");
            FrozenObjPointerOuter = HelperMethods.LoadPersistentAsset<GameObject>(bundle, "Assets/IdentifierSmall.prefab");
        }
    }
}
