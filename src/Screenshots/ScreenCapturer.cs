/*
 * Takes screenshots of the game view and saves them as PNG, JPG or TGA files. The menu button
 * starts either an immediate end-of-frame capture or a timed coroutine that plays sounds before
 * and after the delay. Both paths read the frame buffer into a texture, encode it in the
 * configured format, write it to the output folder, and report the path or error in a
 * notification. Its preferences live in their own category, stored in the shared config file.
 */
using BoneLib;
using MelonLoader;
using MelonLoader.Utils;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;
using VelmeTro.BONELAB.BoneMenu;
using VelmeTro.Logging;
using VelmeTro.Polarized.Screenshots.Models;

namespace VelmeTro.Polarized.Screenshots
{
    internal static class ScreenCapturer
    {
        private static readonly MelonPreferences_Category Category = MelonPreferences.CreateCategory("Polarized_Screenshots");
        private static MelonPreferences_Entry<float> ScreencapDelay { get; set; }
        private static MelonPreferences_Entry<ImageFormat> ImageFormat { get; set; }
        private static MelonPreferences_Entry<int> JpegQuality { get; set; }
        private static MelonPreferences_Entry<string> OutputPath { get; set; }
        /// <summary>
        /// Added to every file name so that two captures in the same second get distinct names. It
        /// rises only after encoding succeeds and is not saved, so it starts again from 1 each
        /// session.
        /// </summary>
        private static int _index;

        public static void CreatePrefs()
        {
            ScreencapDelay = Category.CreateEntry("ScreencapDelay", 3f, "Capture Delay", "The timer for screenshots, in seconds");
            ImageFormat = Category.CreateEntry("ImageFormat", Models.ImageFormat.PNG, "Image Format", "The format to save screenshots as. Valid Options: PNG, JPG, TGA");
            JpegQuality = Category.CreateEntry("JpegQuality", 75, "Jpg Quality", "The compression level to use when the image format is JPG. Must be between 0-100.");
            OutputPath = Category.CreateEntry("OutputPath", Path.Combine(MelonEnvironment.UserDataDirectory, "Screenshots"), "Output Folder", "Where screenshots are stored.");

            Category.SetFilePath(ModPrefs.ConfigFile);
            Category.SaveToFile(false);
        }

        public static void CreateMenu()
        {
            ModMenu.ModPage.CreateFunction("Toggle Screenshot Preview", new Color(1f, 0.5f, 0.8f), PreviewHandler.Toggle);
            
            ModMenu.ModPage.CreateFloatPreference("Capture Delay", new Color(0.3f, 0.9f, 0.85f), 1f, 0f, 999f, ScreencapDelay, Category);
            ModMenu.ModPage.CreateFunction("Take Screenshot", new Color(0.3f, 0.9f, 0.85f), Screenshot);
        }

        private static void Screenshot()
        {
            // Only an exact zero skips the timer and its sounds. Any other value goes through the
            // timer coroutine.
            if (ScreencapDelay.Value == 0)
            {
                MelonCoroutines.Start(ScreencapAtEndOfFrame(OutputPath.Value));
                return;
            }

            // The timed path gets SendNotif as its completion callback; the immediate path calls
            // it directly.
            MelonCoroutines.Start(PrepareScreencap(OutputPath.Value, SendNotif));
        }

        private static void SendNotif(Screenshot screenshot)
        {
            BoneLib.Notifications.Notification notification;

            if (screenshot.HasError)
            {
                notification = new BoneLib.Notifications.Notification
                {
                    Title = "Screenshot Failed",
                    Message = screenshot.ErrorMessage,
                    Type = BoneLib.Notifications.NotificationType.Error,
                    PopupLength = 1f,
                    ShowTitleOnPopup = true
                };
            }
            else
            {
                notification = new BoneLib.Notifications.Notification
                {
                    Title = "Screenshot Taken",
                    Message = "Image saved to " + screenshot,
                    Type = BoneLib.Notifications.NotificationType.Success,
                    PopupLength = 1f,
                    ShowTitleOnPopup = true
                };
            }
            
            BoneLib.Notifications.Notifier.Send(notification);
        }

        /// <summary>
        /// Reads the frame buffer, so callers must run it after the frame has rendered; both do
        /// this with WaitForEndOfFrame.
        /// </summary>
        private static Screenshot Screencap(string outPath)
        {
            // A path that Path.GetFullPath rejects becomes an error result instead of an
            // exception.
            if (!IsPathValid(outPath))
                return new Screenshot(null, "Malformed Path");

            // Creates the folder and any missing parents, and does nothing if it already exists.
            Directory.CreateDirectory(outPath);

            int w = Screen.width;
            int h = Screen.height;
            // The texture matches the current screen size, and ReadPixels copies the whole screen
            // into it starting at its corner.
            Texture2D tex = new Texture2D(w, h);

            tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
            tex.Apply();

            byte[] bytes;
            string ext;

            try
            {
                switch (ImageFormat.Value)
                {
                    case Models.ImageFormat.PNG:
                        bytes = ImageConversion.EncodeToPNG(tex);
                        ext = ".png";
                        break;
                    case Models.ImageFormat.JPG:
                        // Out-of-range qualities are clamped; for example, 150 is encoded as 100
                        // and -5 as 0.
                        int quality = Math.Clamp(JpegQuality.Value, 0, 100);
                        bytes = ImageConversion.EncodeToJPG(tex, quality);
                        ext = ".jpg";
                        break;
                    case Models.ImageFormat.TGA:
                        bytes = ImageConversion.EncodeToTGA(tex);
                        ext = ".tga";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(null, ImageFormat.Value,
                            "Unexpected value!");
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                // Both catch blocks return an error result whose prefix tells a configuration
                // problem apart from an encoder failure; the texture is still destroyed by the
                // finally block.
                Main.Logger.Log("Something went wrong while encoding the image: " + e.Message, LogLevel.Info);
                return new Screenshot(null, "Invalid Config: " + e.Message);
            }
            catch (Exception e)
            {
                Main.Logger.Log("Something went wrong while encoding the image: " + e.Message, LogLevel.Info);
                return new Screenshot(null, "Encode Failure: " + e.Message);
            }

            finally
            {
                // Runs on every exit, including these early returns, so the temporary texture is
                // always destroyed.
                UnityEngine.Object.Destroy(tex);
            }

            // Incremented only after encoding succeeds and before the file is written.
            _index++;


            string timestamp = CreateTimecode(DateTime.Now);
            // Example: the third capture in level Hub at 14:05:09, saved as PNG, is named "Hub",
            // then the date as yyyy-MM-dd, then "14.05.09 3.png".
            string fileName = $"{Main.CurrentLevel} {timestamp} {_index}{ext}";
            string filePath = Path.Combine(outPath, fileName);

            File.WriteAllBytes(filePath, bytes);

            return new Screenshot(filePath);
        }

        private static IEnumerator PrepareScreencap(string outPath, Action<Screenshot> onComplete)
        {
            Audio.Play2DOneShot(ModAssets.TimerAudio, Audio.UI, 1f, 1f);
            // The delay is read when the wait starts, so changing the preference mid-countdown
            // does not affect this capture.
            yield return new WaitForSeconds(ScreencapDelay.Value);
            Audio.Play2DOneShot(ModAssets.StartAudio, Audio.UI, 1f, 1f);
            yield return new WaitForEndOfFrame();
            
            Screenshot screenshot = Screencap(outPath);
            
            Audio.Play2DOneShot(ModAssets.CaptureAudio, Audio.UI, 1f, 1f);
            // The capture sound plays even when the result is an error; the callback then reports
            // which one it is.
            onComplete?.Invoke(screenshot);
        }

        /// <summary>
        /// The frame buffer can only be read once the frame has rendered.
        /// </summary>
        private static IEnumerator ScreencapAtEndOfFrame(string outPath)
        {
            yield return new WaitForEndOfFrame();
            SendNotif(Screencap(outPath));
        }

        private static string CreateTimecode(DateTime time)
        {
            // Invariant culture and dots in place of colons keep the name the same in every locale
            // and valid as a Windows file name.
            string datePart = time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            string timePart = time.ToString("HH.mm.ss", CultureInfo.InvariantCulture);
            return $"{datePart} {timePart}";
        }

        private static bool IsPathValid(string path)
        {
            try
            {
                // Called only for its exceptions: any path it throws on counts as malformed, and
                // its result is discarded.
                Path.GetFullPath(path);
                return true;
            }
            catch (Exception)
            {
                Main.Logger.Log("Your output path is malformed! Path: " + path, LogLevel.Info);
                return false;
            }
        }
    }
}
