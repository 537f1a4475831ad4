/*
 * Builds the mod's BoneMenu page with the icon from ModAssets and adds the avatar cloning entries.
 * It then adds either the camera and screenshot entries or, on Android without the override, a
 * notice button.
 */
using BoneLib.BoneMenu;
using UnityEngine;
using VelmeTro.BONELAB.BoneMenu;
using VelmeTro.Polarized.Cameras;
using VelmeTro.Polarized.Clones;
using VelmeTro.Polarized.Screenshots;

namespace VelmeTro.Polarized
{
    internal static class ModMenu
    {
        public static Page ModPage;

        public static void Init()
        {
            ModPage = VelmeTro.BONELAB.BoneMenu.Menu.MainPage.CreatePage("Polarized", new Color(211 / 255f, 137 / 255f, 133 / 255f), 0, true);
            ModPage.Logo = ModAssets.MainIcon;
            AvatarCloner.CreateMenu();

            // The clone menu was already added above, so it appears on every platform; the notice
            // button's action is empty and does nothing when pressed.
            if (BoneLib.HelperMethods.IsAndroid() && !ModPrefs.AllowUnsupportedOptions.Value)
            {
                ModPage.CreateFunction("Sorry! Camera stuff don't work on Quest!", Color.red, () => { });
                return;
            }

            CameraHandler.CreateMenu();
            ScreenCapturer.CreateMenu();
        }
    }
}
