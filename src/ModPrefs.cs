/*
 * Creates the mod's top-level preference category with the Android override flag and binds it to a
 * config file in the user data folder. It then has the screenshot, cloning and camera features
 * register their own preferences; ScreenCapturer binds its category to the same file.
 */
using MelonLoader;
using MelonLoader.Utils;
using System.IO;
using VelmeTro.Logging;
using VelmeTro.Polarized.Cameras;
using VelmeTro.Polarized.Clones;
using VelmeTro.Polarized.Screenshots;

namespace VelmeTro.Polarized
{
    internal static class ModPrefs
    {
        private static readonly MelonPreferences_Category Category = MelonPreferences.CreateCategory("Polarized");
        public static readonly string ConfigFile = Path.Combine(MelonEnvironment.UserDataDirectory, "VelmeTro.cfg");

        /// <summary>
        /// Defaults to false and is only consulted on Android, by asset loading and menu building.
        /// </summary>
        public static MelonPreferences_Entry<bool> AllowUnsupportedOptions { get; private set; }

        public static void Init()
        {
            AllowUnsupportedOptions = Category.CreateEntry("AllowUnsupportedOptions", false, "Allow Unsupported Options",
                "Allows options not supported on Quest to be accessible anyways. DON'T EXPECT THIS TO MAKE IT WORK! IT PROBABLY WON'T!", false, false);

            // The path is set before saving so that the save writes to ConfigFile.
            Category.SetFilePath(ConfigFile);
            Category.SaveToFile(false);

            ScreenCapturer.CreatePrefs();
            AvatarCloner.CreatePrefs();
            CameraHandler.CreatePrefs();
        }
    }
}
