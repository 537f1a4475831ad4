using BoneLib;
using MelonLoader;
using System.Collections.Generic;
using UnityEngine;
using VelmeTro.Logging;

namespace VelmeTro.Polarized.Clones
{
    /// <summary>
    /// Leaves posed copies of the avatar and frozen copies of held objects in the level. Settings
    /// go in their own category but share ModPrefs.ConfigFile.
    /// </summary>
    internal static class AvatarCloner
    {
        private static readonly MelonPreferences_Category Category = MelonPreferences.CreateCategory("Polarized_Clones");
        private static MelonPreferences_Entry<bool> ShowPointers { get; set; }
        private static readonly List<GameObject> Clones = new();

        public static void CreatePrefs()
        {
            ShowPointers = Category.CreateEntry("ShowPointers", true, "Show Pointers", "Marks clones and frozen objects with a pointer");

            Category.SetFilePath(ModPrefs.ConfigFile);
            Category.SaveToFile(false);
        }

        public static void CreateMenu()
        {
            ModMenu.ModPage.CreateFunction("Clone Avatar", new Color(0.6f, 0.8f, 1f), CloneAvatar);
            ModMenu.ModPage.CreateFunction("Clear Clones", new Color(1f, 0.4f, 0.4f), ClearClones);
        }

        /// <summary>
        /// Root copies stay where the originals stand. Held objects are copied with every
        /// Rigidbody made kinematic, so they stay frozen in the air.
        /// </summary>
        private static void CloneAvatar()
        {
            if (Player.Avatar == null)
            {
                Main.Logger.Log("Avatar is null!", LogLevel.Error);
                return;
            }

            Clones.Add(Copy(Player.Avatar.gameObject, ModAssets.ClonePointerOuter));

            foreach (Transform hand in new[] { Player.LeftHand, Player.RightHand })
            {
                GameObject held = Player.GetObjectInHand(hand);
                if (held == null) continue;

                GameObject frozen = Copy(held, ModAssets.FrozenObjPointerOuter);
                foreach (var rb in frozen.GetComponentsInChildren<Rigidbody>(true))
                    rb.isKinematic = true;
                Clones.Add(frozen);
            }
        }

        /// <summary>
        /// A null pointer asset is skipped, as ModAssets leaves the check to its users.
        /// </summary>
        private static GameObject Copy(GameObject original, GameObject pointer)
        {
            GameObject copy = Object.Instantiate(original);
            if (ShowPointers.Value && pointer != null)
                Object.Instantiate(pointer, copy.transform, false);
            return copy;
        }

        private static void ClearClones()
        {
            foreach (var clone in Clones)
                Object.Destroy(clone);
            Clones.Clear();
        }
    }
}
