using BoneLib;
using MelonLoader;
using UnityEngine;

namespace VelmeTro.Polarized.Cameras
{
    /// <summary>
    /// Sets the field of view of the cameras that draw the monitor's picture. Settings go in their
    /// own category but share ModPrefs.ConfigFile.
    /// </summary>
    internal static class CameraHandler
    {
        private static readonly MelonPreferences_Category Category = MelonPreferences.CreateCategory("Polarized_Cameras");
        private static MelonPreferences_Entry<float> FieldOfView { get; set; }

        public static void CreatePrefs()
        {
            FieldOfView = Category.CreateEntry("FieldOfView", 90f, "Spectator FOV", "The spectator camera's field of view, in degrees");

            Category.SetFilePath(ModPrefs.ConfigFile);
            Category.SaveToFile(false);
        }

        /// <summary>
        /// Each level brings new cameras, so the value is applied again on every level load.
        /// </summary>
        public static void CreateMenu()
        {
            ModMenu.ModPage.CreateFloat("Spectator FOV", new Color(0.3f, 0.9f, 0.85f), FieldOfView.Value, 5f, 30f, 150f, value =>
            {
                FieldOfView.Value = value;
                Category.SaveToFile(false);
                ApplyFieldOfView();
            });

            Hooking.OnLevelLoaded += _ => ApplyFieldOfView();
        }

        /// <summary>
        /// Stereo cameras feed the headset and keep their own view.
        /// </summary>
        private static void ApplyFieldOfView()
        {
            foreach (var cam in Camera.allCameras)
                if (cam.stereoTargetEye == StereoTargetEyeMask.None)
                    cam.fieldOfView = FieldOfView.Value;
        }
    }
}
