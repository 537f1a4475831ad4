/*
 * Entry point for the MelonLoader mod. On initialization it creates the shared logger, then sets
 * up preferences, loads assets and builds the menu in that order. It also subscribes to level
 * loads so the current level title is available for screenshot file names.
 */
using BoneLib;
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using VelmeTro.BONELAB.BoneMenu;
using VelmeTro.Logging;
using VelmeTro.Polarized.Clones;
using VelmeTro.Polarized.Screenshots;

namespace VelmeTro.Polarized
{
    public class Main : MelonMod
    {
        internal const string Name = "Polarized";
        internal const string Description = "Image creation utility";
        internal const string Author = "Jordan Sample";
        internal const string Company = "VelmeTro";
        internal const string Version = "3.2.1";
        internal const string DownloadLink = "https://thunderstore.io/c/bonelab/p/VelmeTro/Polarized/";

        internal static LoggerInstance Logger;
        /// <summary>
        /// Set on every level load and null before the first one; ScreenCapturer puts it at the
        /// start of each file name.
        /// </summary>
        internal static string CurrentLevel;

        public override void OnInitializeMelon()
        {
            Logger = new LoggerInstance(LoggerInstance);

            // Preferences come first because asset loading and menu building both read
            // AllowUnsupportedOptions, and the menu needs entries created here; assets come before
            // the menu because the page logo is MainIcon.
            ModPrefs.Init();
            ModAssets.Load();
            ModMenu.Init();

            Hooking.OnLevelLoaded += OnLevelLoad;
        }

        private static void OnLevelLoad(LevelInfo levelInfo)
        {
            CurrentLevel = levelInfo.title;
        }
    }
}
