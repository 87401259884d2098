/*
 * Replaces each player's stock race head with a cloned fur skin and tail, and swaps the arm
 * materials, according to the player's PlayerRace. Anthrofy runs for the local player at game
 * start and for a remote player after each CoopPlayerRemoteSetup.UpdatePlayerView through a
 * Harmony postfix. It runs for every player on F3, or when the periodic race-sum check sees a
 * change. OnWorldUpdate drives three timers: a 4 s arm check, a 0.5 s tail sync and the 30 s race
 * check. Static fields shared by all of these hold the local player reference and species, the
 * cached hand-trim renderers and the list of spawned tails.
 */
using RedLoader;
using SonsSdk;
using UnityEngine;
using Sons.Wearable.Race;
using HarmonyLib;
using Sons.Multiplayer.Client;
using Sons.Multiplayer;
using TheForest.Utils;
using SonsSdk.Attributes;

using System.Linq;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace SonsOfTheFurrest;

public class SonsOfTheFurrest : SonsMod
{
    /// <summary>
    /// Stays empty until Anthrofy runs for the local player; UpdatePlayerArms returns early while
    /// it is empty.
    /// </summary>
    static string localPlayerSpecies = "";
    /// <summary>
    /// Set in OnGameStart; Anthrofy compares against it to choose shadow-only rendering and the
    /// hand-trim materials.
    /// </summary>
    static GameObject localPlayerRef;
    static GameObject localPlayerHeadSMR;
    static GameObject localPlayerAnthroHeadSMR;

    /// <summary>
    /// Cached local hand-trim renderers. OnWorldUpdate's 4 s check works only while the left one
    /// compares equal to null, which includes a destroyed renderer.
    /// </summary>
    private static SkinnedMeshRenderer localLeftArmSMR;
    private static SkinnedMeshRenderer localRightArmSMR;

    static float armCheckTime = 0.0f;

    /// <summary>
    /// Fingerprint of all players' races from GetRaceSum, with lastRaceSum holding the value from
    /// the previous check. Different race mixes can give equal sums.
    /// </summary>
    static int raceSum = 0;
    static int lastRaceSum = 0;
    /// <summary>
    /// Seconds accumulated toward refreshTime, the 30 s interval of RaceUpdate.
    /// </summary>
    static float tickTime = 0.0f;
    static float refreshTime = 30.0f;

    static float tailTickTime = 0.0f;

    /// <summary>
    /// Every tail Anthrofy spawns. The list is created in OnInitializeMod, so Anthrofy must not run
    /// before that.
    /// </summary>
    private static List<TailEntry> tailList;

    /// <summary>
    /// Pairs a spawned tail with the player's Spine bone (hipBone) and the tail's own Spine bone
    /// (tailHipBone), which UpdateTails moves onto the former.
    /// </summary>
    private class TailEntry
    {
        public GameObject tailObj;
        public Transform hipBone;
        public Transform tailHipBone;
    }

    /// <summary>
    /// Harmony patching lets SystemsPatches apply, and OnWorldUpdate is registered as the world
    /// update callback that advances the timers with Time.deltaTime.
    /// </summary>
    public SonsOfTheFurrest()
    {
        HarmonyPatchAll = true;
        OnWorldUpdatedCallback = OnWorldUpdate;
    }

    /// <summary>
    /// Each player adds its race enum value plus 1, so a race valued 0 still changes the sum.
    /// Example: races valued 0, 1 and 4 give 1 + 2 + 5 = 8. Every entity needs a RaceSystem child
    /// with a PlayerRaceSystem, or the lookup throws.
    /// </summary>
    public static int GetRaceSum()
    {
        int result = 0;

        var entityList = MultiplayerUtilities._playerEntities;

        foreach (var entity in entityList)
        {
            var raceController = entity.transform.Find("RaceSystem").GetComponent<PlayerRaceSystem>();

            PlayerRace.Race inRace = raceController.CurrentRace;

            result += (int)inRace + 1;
        }

        raceSum = result;

        return result;
    }

    public static void RaceUpdate()
    {
        // Failsafe. The mod should automatically update on most things. Incase it doesn't
        // Update every ~30 seconds using a tick
        if (tickTime >= refreshTime)
        {
            // The timer resets before the work runs, so a slow ManualUpdate does not shift the
            // next check.
            tickTime = 0;

            GetRaceSum();

            // The full refresh runs only when the sum differs. lastRaceSum is updated either way,
            // so an unchanged sum costs only the sum pass.
            if (raceSum != lastRaceSum)
            {
                ManualUpdate();
            }

            lastRaceSum = raceSum;
        }

        tickTime += Time.deltaTime;
    }

    /// <summary>
    /// Maps the race to a species string. RedLynx and GoldenDeer reuse the lynx and deer assets,
    /// and any race not listed falls back to lynx.
    /// </summary>
    public static void Anthrofy(GameObject ply)
    {
        var raceController = ply.transform.Find("RaceSystem").GetComponent<PlayerRaceSystem>();
        PlayerRace.Race inRace = raceController.CurrentRace;

        // Vanilla
        if (inRace == PlayerRace.Race.Fox)
        {
            Anthrofy(ply, "fox");
        }
        else if (inRace == PlayerRace.Race.Lynx || inRace == PlayerRace.Race.RedLynx)
        {
            Anthrofy(ply, "lynx");
        }
        else if (inRace == PlayerRace.Race.Deer || inRace == PlayerRace.Race.GoldenDeer)
        {
            Anthrofy(ply, "deer");
        }
        else if (inRace == PlayerRace.Race.Dog) 
        {
            Anthrofy(ply, "collie");
        }
        else if(inRace == PlayerRace.Race.Frostfox) 
        {
            Anthrofy(ply, "arctic_fox");
        }
        else
        {
            Anthrofy(ply, "lynx");
        }
    }

    // Clear previously cloned pets from races if they exist
    public static void ClearClone(GameObject ply, string clone)
    {
        // FindDeepChild searches the whole hierarchy, so a tail re-parented under a bone is found
        // too, with at most one match per call. Unity's Destroy takes effect at the end of the
        // frame, so the old clone still exists for the rest of this Anthrofy call.
        var oldClone = ply.transform.FindDeepChild(clone + "(Clone)");
        if (oldClone != null)
        {
            GameObject.Destroy(oldClone.gameObject);
        }
    }

    /// <summary>
    /// Removes clones of every species, picks the asset set for species, clones the skin under
    /// RaceSystem and rebinds its first bones to the player's, then clones the tail onto Spine and
    /// registers it. Next it swaps the arm materials and hides the stock head. species must be one
    /// of the five strings handled below; otherwise furSkin stays null.
    /// </summary>
    public static void Anthrofy(GameObject ply, string species)
    {
        bool isPlayer = false;

        var raceController = ply.transform.Find("RaceSystem").GetComponent<PlayerRaceSystem>();
        GameObject furSkin = null;
        GameObject furTail = null;
        Material armLeftMat = null;
        Material armRightMat = null;

        // Unity's bool conversion is false for a null or destroyed object, so before OnGameStart
        // no player counts as local.
        if (localPlayerRef)
        {
            if (localPlayerRef == ply)
            {
                isPlayer = true;
            }
        }

        // Clear previously cloned pets 
        ClearClone(ply, "fox");
        ClearClone(ply, "fox_tail");

        ClearClone(ply, "lynx");
        ClearClone(ply, "lynx_tail");

        ClearClone(ply, "afox");
        ClearClone(ply, "afox_tail");

        ClearClone(ply, "deer");
        ClearClone(ply, "deer_tail");

        ClearClone(ply, "collie");
        ClearClone(ply, "collie_tail");

        if (species == "fox")
        {
            furSkin = FurrestPrefab.Fox;
            furTail = FurrestPrefab.FoxTail;
            armLeftMat = FurrestPrefab.FoxArmLeftMat;
            armRightMat = FurrestPrefab.FoxArmRightMat;
        }

        if (species == "lynx")
        {
            furSkin = FurrestPrefab.Lynx;
            furTail = FurrestPrefab.LynxTail;
            armLeftMat = FurrestPrefab.LynxArmLeftMat;
            armRightMat = FurrestPrefab.LynxArmRightMat;
        }

        if (species == "collie")
        {
            furSkin = FurrestPrefab.Collie;
            furTail = FurrestPrefab.CollieTail;
            armLeftMat = FurrestPrefab.CollieArmLeftMat;
            armRightMat = FurrestPrefab.CollieArmRightMat;
        }

        if (species == "deer")
        {
            furSkin = FurrestPrefab.Deer;
            furTail = FurrestPrefab.DeerTail;
            armLeftMat = FurrestPrefab.DeerArmLeftMat;
            armRightMat = FurrestPrefab.DeerArmRightMat;
        }

        if (species == "arctic_fox")
        {
            furSkin = FurrestPrefab.Afox;
            furTail = FurrestPrefab.AfoxTail;
            armLeftMat = FurrestPrefab.AfoxArmLeftMat;
            armRightMat = FurrestPrefab.AfoxArmRightMat;
        }

        // These are the bundle's material objects, so the shader change affects every renderer
        // that uses them. It is looked up by name at run time.
        if (armLeftMat)
        {
            armLeftMat.shader = Shader.Find("Sons/HDRPLit");
        }
        if (armRightMat)
        {
            armRightMat.shader = Shader.Find("Sons/HDRPLit");
        }

        // Head, Spine2 and Spine are searched under Hips, and Neck under Spine2. Spine later
        // anchors the tail, and a missing name makes the following calls throw.
        var hips = ply.transform.FindDeepChild("Hips");
        Transform playerHeadBone = hips.FindDeepChild("Head");
        Transform playerSpineBone = hips.FindDeepChild("Spine2");
        Transform playerNeckBone = playerSpineBone.FindDeepChild("Neck");

        Transform hipBone = hips.FindDeepChild("Spine");

        // The skin is spawned at the player, then parented to RaceSystem with an identity local
        // pose and unit scale, so its root matches RaceSystem's frame.
        var newFurSkin = GameObject.Instantiate(furSkin, ply.transform.position, Quaternion.identity);
        newFurSkin.transform.SetParent(ply.transform.Find("RaceSystem"));
        newFurSkin.transform.localPosition = Vector3.zero;
        newFurSkin.transform.localRotation = Quaternion.identity;
        newFurSkin.transform.localScale = Vector3.one;

        newFurSkin.GetChildren().ForEach(delegate (Transform child)
        {
            var skinnedMeshChild = child.GetComponent<SkinnedMeshRenderer>();

            if (skinnedMeshChild)
            {
                // Redundant for vanilla species since they're already correct.
                // Needed for modded servers
                var bones = skinnedMeshChild.bones.ToList();

                // Slots 0, 1 and 3 take the player's Spine2, Neck and Head, while slot 2 and any
                // later slots keep the prefab's bones. The prefab's bone array needs at least four
                // entries, and the array is assigned back whole for the change to reach the
                // renderer.
                bones[0] = playerSpineBone;
                bones[1] = playerNeckBone;
                bones[3] = playerHeadBone;

                skinnedMeshChild.bones = bones.ToArray();

                // Boiler-plate fixers 
                skinnedMeshChild.sharedMaterial.shader = Shader.Find("Sons/HDRPLit");

                // sharedMaterial is the first slot, so with more than one material the loop sets
                // every slot, including that one again.
                if (skinnedMeshChild.sharedMaterials.Count > 1)
                {
                    for (int i = 0; i < skinnedMeshChild.sharedMaterials.Count; i++)
                    {
                        skinnedMeshChild.sharedMaterials[i].shader = Shader.Find("Sons/HDRPLit");
                    }
                }

                skinnedMeshChild.renderingLayerMask = 257;
                // Keeps the skin updating while its renderer is offscreen.
                skinnedMeshChild.updateWhenOffscreen = true;
                if (isPlayer)
                {
                    // The local player's skin only casts shadows, so the first-person camera does
                    // not see it but its shadow still shows.
                    skinnedMeshChild.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                }
            }
        });

        // The tail is first placed in RaceSystem's frame, then re-parented to Spine keeping its
        // world pose, so it starts there and then follows Spine. Scale is set after re-parenting,
        // to 0.95 of local size.
        var newFurTail = GameObject.Instantiate(furTail, ply.transform.position, Quaternion.identity);
        newFurTail.transform.SetParent(ply.transform.Find("RaceSystem"));
        newFurTail.transform.localPosition = Vector3.zero;
        newFurTail.transform.localRotation = Quaternion.identity;

        newFurTail.transform.SetParent(hipBone, true);
        newFurTail.transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);

        // Hacky fix for tails following you around when world origin changes
        TailEntry tailEntry = new TailEntry();
        tailEntry.tailObj = newFurTail;
        tailEntry.hipBone = hipBone;
        // tailHipBone is the tail's own Spine. Each call adds an entry, and an old tail's entry is
        // dropped only once ClearClone's Destroy makes it compare equal to null.
        tailEntry.tailHipBone = newFurTail.transform.FindDeepChild("Spine");
        tailList.Add(tailEntry);

        newFurTail.GetChildren().ForEach(delegate (Transform child)
        {
            var skinnedMeshChild = child.GetComponent<SkinnedMeshRenderer>();

            if (skinnedMeshChild)
            {
                // Boiler-plate fixers 
                skinnedMeshChild.sharedMaterial.shader = Shader.Find("Sons/HDRPLit");

                if (skinnedMeshChild.sharedMaterials.Count > 1)
                {
                    for (int i = 0; i < skinnedMeshChild.sharedMaterials.Count; i++)
                    {
                        skinnedMeshChild.sharedMaterials[i].shader = Shader.Find("Sons/HDRPLit");
                    }
                }

                skinnedMeshChild.renderingLayerMask = 257;
                skinnedMeshChild.updateWhenOffscreen = true;
            }
        });

        var leftArm = raceController.GetLeftArm();
        var rightArm = raceController.GetRightArm();

        // The objects from GetLeftArm and GetRightArm must carry a SkinnedMeshRenderer, or this
        // throws.
        leftArm.GetComponent<SkinnedMeshRenderer>().material = armLeftMat;
        rightArm.GetComponent<SkinnedMeshRenderer>().material = armRightMat;

        if (isPlayer)
        {
            // Handtrim is always there so it can be set on init. Only the player has it 
            leftArm = ply.transform.FindDeepChild("LeftHandTrim").gameObject;
            rightArm = ply.transform.FindDeepChild("RightHandTrim").gameObject;

            leftArm.GetComponent<SkinnedMeshRenderer>().material = armLeftMat;
            rightArm.GetComponent<SkinnedMeshRenderer>().material = armRightMat;

            // Recording the species lets UpdatePlayerArms reapply the same arm materials later.
            localPlayerSpecies = species;
        }

        // Hides the stock race head by deactivating the head's parent object.
        raceController.GetHead().transform.GetParent().gameObject.SetActive(false);
    }

    // Keep local player arms anthro in map screen
    private static void UpdatePlayerArms()
    {
        if (localPlayerSpecies == "")
            return;

        var leftHandTrim = LocalPlayer.GameObject.transform.FindDeepChild("LeftHandTrim").gameObject;
        var rightHandTrim = LocalPlayer.GameObject.transform.FindDeepChild("RightHandTrim").gameObject;

        // These cached renderers also gate OnWorldUpdate's arm check, which stops calling this
        // once they are set.
        localLeftArmSMR = leftHandTrim.GetComponent<SkinnedMeshRenderer>();
        localRightArmSMR = rightHandTrim.GetComponent<SkinnedMeshRenderer>();

        // Same species-to-material mapping as Anthrofy, keyed by the stored string.
        if (localPlayerSpecies == "fox")
        {
            localLeftArmSMR.material = FurrestPrefab.FoxArmLeftMat;
            localRightArmSMR.material = FurrestPrefab.FoxArmRightMat;
        }
        if (localPlayerSpecies == "lynx")
        {
            localLeftArmSMR.material = FurrestPrefab.LynxArmLeftMat;
            localRightArmSMR.material = FurrestPrefab.LynxArmRightMat;
        }
        if (localPlayerSpecies == "collie")
        {
            localLeftArmSMR.material = FurrestPrefab.CollieArmLeftMat;
            localRightArmSMR.material = FurrestPrefab.CollieArmRightMat;
        }
        if (localPlayerSpecies == "deer")
        {
            localLeftArmSMR.material = FurrestPrefab.DeerArmLeftMat;
            localRightArmSMR.material = FurrestPrefab.DeerArmRightMat;
        }
        if (localPlayerSpecies == "arctic_fox")
        {
            localLeftArmSMR.material = FurrestPrefab.AfoxArmLeftMat;
            localRightArmSMR.material = FurrestPrefab.AfoxArmRightMat;
        }
    }

    private static void UpdateTails()
    {
        // Entries whose tail was destroyed are removed first, so the loop never reads a destroyed
        // tail.
        tailList.RemoveAll(item => item.tailObj == null);

        foreach (TailEntry item in tailList)
        {
            // Copies the world pose, not the local one, so the tail's Spine lands on the player's
            // Spine whatever the tail root's placement.
            item.tailHipBone.position = item.hipBone.position;
            item.tailHipBone.rotation = item.hipBone.rotation;
        }
    }

    /// <summary>
    /// Reruns race detection and the fur swap for every player entity, then refreshes ghost-tail
    /// visibility; F3 and a race-sum change both call it.
    /// </summary>
    private static void ManualUpdate()
    {
        var ent = MultiplayerUtilities._playerEntities;

        foreach (var player in ent)
        {
            RLog.Msg("Updating: " + player.gameObject.name);
            Anthrofy(player.gameObject);
        }

        HideGhostTails();
    }

    /// <summary>
    /// For each player, the PlayerAnimator/Root/Hips/Spine subtree is hidden while RaceSystem is
    /// inactive and shown otherwise, along with whatever sits under that bone.
    /// </summary>
    private static void HideGhostTails()
    {
        var ent = MultiplayerUtilities._playerEntities;

        foreach (var player in ent)
        {
            var raceSystem = player.gameObject.transform.Find("RaceSystem").gameObject;

            if (raceSystem != null)
            {
                var spineObj = player.gameObject.transform.Find("PlayerAnimator/Root/Hips/Spine").gameObject;

                if (!raceSystem.activeSelf)
                {
                    spineObj.SetActive(false);
                    RLog.Msg("Hiding duplicate self: " + player.gameObject.name);
                }
                else
                {
                    spineObj.SetActive(true);
                    RLog.Msg("Unhiding: " + player.gameObject.name);
                }
            }
        }
    }

    protected override void OnInitializeMod()
    {
        Config.Init();
        // Must exist before any Anthrofy call, because Anthrofy appends to it.
        tailList = new List<TailEntry>();
    }

    /// <summary>
    /// Runs after each remote player's view update. Because Anthrofy clears old clones first,
    /// repeated calls replace the fur rather than stack it.
    /// </summary>
    [HarmonyPatch(typeof(CoopPlayerRemoteSetup), nameof(CoopPlayerRemoteSetup.UpdatePlayerView))]
    static class SystemsPatches
    {
        static void Postfix(CoopPlayerRemoteSetup __instance)
        {
            SonsOfTheFurrest.Anthrofy(__instance.gameObject);
        }
    }

    protected override void OnSdkInitialized() => SonsOfTheFurrestUi.Create();

    protected override void OnGameStart()
    {
        // Set before Anthrofy so the local player gets the shadow-only skin and hand-trim
        // materials.
        localPlayerRef = LocalPlayer.GameObject;
        Anthrofy(localPlayerRef);
        // Seeds the previous sum so the first 30 s check reacts only to changes since the game
        // started.
        lastRaceSum = GetRaceSum();

        HideGhostTails();
    }

    public void OnWorldUpdate()
    {
        // Fix local player arms when entering map 
        armCheckTime += Time.deltaTime;

        // Every 4 s, and only while the cached left-arm renderer is null and a local player
        // exists, the hand-trim materials are reapplied.
        if (armCheckTime >= 4.0f)
        {
            armCheckTime = 0.0f;

            if (localLeftArmSMR == null)
            {
                if (LocalPlayer.GameObject)
                {
                    UpdatePlayerArms();
                }
            }
        }

        // Tail update
        if (tailTickTime > 0.5f)
        {
            // With the strict comparison and the increment after it, the sync runs on the first
            // frame after more than 0.5 s has built up. Between syncs the tail follows its parent
            // bone alone.
            tailTickTime = 0f;
            UpdateTails();
        }
        tailTickTime += Time.deltaTime;

        // F3 forces a full refresh of every player at once.
        if (Input.GetKeyDown(KeyCode.F3))
        {
            ManualUpdate();
        }

        // Runs every frame, but RaceUpdate acts only once each 30 s interval.
        RaceUpdate();
    }
}
