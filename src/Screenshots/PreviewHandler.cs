/*
 * Shows an in-headset preview of what a screenshot would capture. A prefab parented to the
 * player's head displays a render texture that a coroutine refills from the screen about every
 * tenth of a second. The prefab is moved to an unused layer, and camera culling masks are changed
 * so that only stereo cameras render that layer, keeping the preview out of the flat screen image.
 * Each camera's original mask is saved when it is first changed and restored when Toggle closes
 * the preview.
 */
using BoneLib;
using MelonLoader;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VelmeTro.Logging;

namespace VelmeTro.Polarized.Screenshots
{
    internal static class PreviewHandler
    {
        private static readonly Vector3 LocalPosition = new Vector3(0f, -0.2f, 0.7f);
        private static readonly Vector3 LocalEuler = new Vector3(343.424f, 180f, 180f);
        private static readonly Vector3 LocalScale = new Vector3(-0.5f, 0.5f, 1f);

        private static GameObject _instance;
        private static object _routine;
        private static int _layer;
        /// <summary>
        /// Keyed by camera instance ID. It holds each camera's mask from before its first change,
        /// so repeated ApplyCameraMasks calls never overwrite the saved value.
        /// </summary>
        private static readonly Dictionary<int, (Camera cam, int origMask)> Original = new();

        public static void Toggle()
        {
            if (_instance != null)
            {
                Destroy();
            }
            else
            {
                Create(Player.Head);
            }
        }

        private static void Create(Transform head)
        {
            if (head == null)
            {
                Main.Logger.Log("Head transform is null!", LogLevel.Error);
                return;
            }

            if (ModAssets.PreviewObj == null || ModAssets.PreviewRT == null)
            {
                Main.Logger.Log(
                    $"Preview assets aren't loaded! obj null = {ModAssets.PreviewObj == null}, rt null = {ModAssets.PreviewRT == null}",
                    LogLevel.Error);
                return;
            }

            // Chosen anew on each open; see FindFreeLayer for the search order and fallback.
            _layer = FindFreeLayer();

            // Resized to the current screen on each open, so it follows resolution changes between
            // uses.
            ModAssets.PreviewRT.width = Screen.width;
            ModAssets.PreviewRT.height = Screen.height;

            _instance = UnityEngine.Object.Instantiate(ModAssets.PreviewObj, head, false);
            _instance.SetActive(true);

            SetLayerRecursive(_instance, _layer);
            _instance.transform.localPosition = LocalPosition;
            _instance.transform.localRotation = Quaternion.Euler(LocalEuler);
            _instance.transform.localScale = LocalScale;

            // Stops any leftover loop before starting a new one. Masks are applied right away and
            // again before every capture, so cameras that appear later are covered too.
            if (_routine != null) MelonCoroutines.Stop(_routine);
            ApplyCameraMasks();
            _routine = MelonCoroutines.Start(CaptureLoop(0.1f));
        }

        private static void Destroy()
        {
            if (_routine != null) MelonCoroutines.Stop(_routine);
            _routine = null;

            RestoreCameraMasks();

            if (_instance != null)
                UnityEngine.Object.Destroy(_instance);
            _instance = null;

            // Frees the texture's GPU memory while keeping the asset, so the next Create can
            // resize and reuse it.
            ModAssets.PreviewRT.Release();
        }

        private static IEnumerator CaptureLoop(float interval)
        {
            while (true)
            {
                // The screen is captured only after the frame has rendered. With the wait after
                // each capture, updates run at most about ten times a second.
                yield return new WaitForEndOfFrame();
                ApplyCameraMasks();
                ScreenCapture.CaptureScreenshotIntoRenderTexture(ModAssets.PreviewRT);
                yield return new WaitForSeconds(interval);
            }
        }

        private static void ApplyCameraMasks()
        {
            int mask = 1 << _layer;

            foreach (var cam in Camera.allCameras)
            {
                bool stereo = cam.stereoTargetEye != StereoTargetEyeMask.None;
                bool hasLayer = (cam.cullingMask & mask) != 0;
                // Stereo cameras must include the layer and all others must exclude it; a camera
                // already in the right state is skipped. Example: for layer 31 the mask is 1 << 31
                // (int.MinValue). A desktop camera with mask -1 has that bit set, so its mask is
                // saved and the bit is cleared.
                if (stereo == hasLayer) continue;

                int id = cam.GetInstanceID();
                if (!Original.ContainsKey(id))
                    Original[id] = (cam, cam.cullingMask);

                if (stereo) cam.cullingMask |= mask;
                else cam.cullingMask &= ~mask;
            }
        }

        private static void RestoreCameraMasks()
        {
            foreach (var (cam, mask) in Original.Values)
                if (cam != null)
                    cam.cullingMask = mask;
            // Clearing lets the next Create record fresh originals.
            Original.Clear();
        }

        private static void SetLayerRecursive(GameObject go, int layer)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
                t.gameObject.layer = layer;
        }

        private static int FindFreeLayer()
        {
            // Scans layers 31 down to 8 for one with no name. If every layer is named, it falls
            // back to 31 and shares that layer with whatever already uses it.
            for (int i = 31; i >= 8; i--)
                if (string.IsNullOrEmpty(LayerMask.LayerToName(i)))
                    return i;

            return 31;
        }
    }
}
