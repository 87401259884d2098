/*
 * Gives static access to the fur assets in the sotf_furs bundle, one property per named asset, set
 * through the SDK asset attributes. There are five species sets, each with a skin prefab, a tail
 * prefab and left and right arm materials. Anthrofy reads a whole set for the species string it is
 * given, and UpdatePlayerArms reads only the arm materials. The species string arctic_fox selects
 * the Afox set, while the others match their property prefix.
 */
using SonsSdk.Attributes;
using UnityEngine;

namespace SonsOfTheFurrest
{
    // Prefabs
    [AssetBundle("sotf_furs")]
    public class FurrestPrefab
    {
        /// <summary>
        /// ClearClone finds old copies by a name plus "(Clone)", which Unity appends on
        /// Instantiate, so each prefab's object name must match the string ClearClone is given for
        /// it.
        /// </summary>
        [AssetReference("fox")]
        public static GameObject Fox { get; set; }
        /// <summary>
        /// Tail prefab: it is re-parented to the player's Spine bone, and its own Spine child is
        /// snapped to that bone about every half second by UpdateTails.
        /// </summary>
        [AssetReference("fox_tail")]
        public static GameObject FoxTail { get; set; }
        /// <summary>
        /// Arm materials replace those on the race system's arm renderers and, for the local
        /// player, on the hand trims. Anthrofy sets their shader to Sons/HDRPLit.
        /// </summary>
        [AssetReference("fox_arm_left")]
        public static Material FoxArmLeftMat { get; set; }
        [AssetReference("fox_arm_right")]
        public static Material FoxArmRightMat { get; set; }

        [AssetReference("lynx")]
        public static GameObject Lynx { get; set; }
        [AssetReference("lynx_tail")]
        public static GameObject LynxTail { get; set; }
        [AssetReference("lynx_arm_left")]
        public static Material LynxArmLeftMat { get; set; }
        [AssetReference("lynx_arm_right")]
        public static Material LynxArmRightMat { get; set; }

        [AssetReference("collie")]
        public static GameObject Collie { get; set; }
        [AssetReference("collie_tail")]
        public static GameObject CollieTail { get; set; }
        [AssetReference("collie_arm_left")]
        public static Material CollieArmLeftMat { get; set; }
        [AssetReference("collie_arm_right")]
        public static Material CollieArmRightMat { get; set; }

        [AssetReference("afox")]
        public static GameObject Afox { get; set; }
        [AssetReference("afox_tail")]
        public static GameObject AfoxTail { get; set; }
        [AssetReference("afox_arm_left")]
        public static Material AfoxArmLeftMat { get; set; }
        [AssetReference("afox_arm_right")]
        public static Material AfoxArmRightMat { get; set; }

        [AssetReference("deer")]
        public static GameObject Deer { get; set; }
        [AssetReference("deer_tail")]
        public static GameObject DeerTail { get; set; }
        [AssetReference("deer_arm_left")]
        public static Material DeerArmLeftMat { get; set; }
        [AssetReference("deer_arm_right")]
        public static Material DeerArmRightMat { get; set; }
    }
}
