/*
 * Loads the mod once, spawns players through MultiplayerUtilities, starts a game and drives frames
 * with UpdateWorld. Each test then inspects the resulting scene graph by path: the race clones,
 * tails, bones, materials and shadow modes. Every test shares the one mod, the static player list
 * and the failsafe's timer, so tests must run one at a time. StartGame destroys the previous
 * game's players before spawning new ones.
 */
using HarmonyLib;
using RedLoader;
using Sons.Multiplayer;
using Sons.Multiplayer.Client;
using Sons.Wearable.Race;
using SonsSdk;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

// The mod keeps static state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SonsOfTheFurrest.Tests;

public class JobTests
{
    /// <summary>
    /// A static initializer runs once, so patching and asset loading happen a single time for the
    /// whole run.
    /// </summary>
    private static readonly SonsOfTheFurrest mod = SonsMod.Load<SonsOfTheFurrest>();

    // A new game: the players of the last one are gone, these are spawned, the first one local
    private static GameObject[] StartGame(params PlayerRace.Race[] races)
    {
        // Destroy detaches each old root and marks its whole tree destroyed, so old players
        // compare equal to null. Clearing the list restarts the remote names: Fox then Deer gives
        // LocalPlayer and RemotePlayer1.
        MultiplayerUtilities._playerEntities.ForEach(entity => GameObject.Destroy(entity.gameObject));
        MultiplayerUtilities._playerEntities.Clear();
        var players = races.Select((race, i) => MultiplayerUtilities.SpawnPlayer(race, i == 0)).ToArray();
        // The players are spawned before the game starts, so the mod sees them at its start.
        mod.StartGame();
        return players;
    }

    private static void Frames(int count, float deltaTime)
    {
        for (var i = 0; i < count; i++)
        {
            mod.UpdateWorld(deltaTime);
        }
    }

    /// <summary>
    /// A missing path makes Find return null, and GetComponent on null then throws.
    /// </summary>
    private static SkinnedMeshRenderer Mesh(GameObject player, string path) => player.transform.Find(path).GetComponent<SkinnedMeshRenderer>();

    private static PlayerRaceSystem Race(GameObject player) => player.transform.Find("RaceSystem").GetComponent<PlayerRaceSystem>();

    [Fact]
    public void ModLoads()
    {
        Assert.NotNull(mod);
        var patches = Harmony.GetPatchInfo(typeof(CoopPlayerRemoteSetup).GetMethod(nameof(CoopPlayerRemoteSetup.UpdatePlayerView)));
        // Exactly one postfix shows the patch was applied once, even though the mod is shared.
        Assert.Single(patches.Postfixes);
        // A null property would mean its bundle lacked the named asset, since absent names are set
        // to null.
        Assert.All(typeof(FurrestPrefab).GetProperties(), property => Assert.NotNull(property.GetValue(null)));
        Assert.Equal("SonsOfTheFurrest.cfg", Config.Category.FileName);
    }

    [Fact]
    public void GameStartAnthrofiesTheLocalPlayer()
    {
        var local = StartGame(PlayerRace.Race.Fox)[0];

        // Only the cloned root gets "(Clone)" in its name; its children keep their prefab names.
        var head = Mesh(local, "RaceSystem/fox(Clone)/fox_head");
        var bones = local.transform.Find("PlayerAnimator/Root/Hips/Spine/Spine1/Spine2");
        // Bones 0, 1 and 3 are the player's own Spine2, Neck and Head, so the head is bound to the
        // player's skeleton and not to the prefab's.
        Assert.Same(bones, head.bones[0]);
        Assert.Same(bones.Find("Neck"), head.bones[1]);
        Assert.Same(bones.Find("Neck/Head"), head.bones[3]);
        Assert.Equal("Sons/HDRPLit", head.sharedMaterial.shader.name);
        // 257 is 256 + 1, bit 0 and bit 8 set.
        Assert.Equal(257u, head.renderingLayerMask);
        Assert.True(head.updateWhenOffscreen);
        // The local head only casts shadows, while a remote head at 621 keeps On.
        Assert.Equal(ShadowCastingMode.ShadowsOnly, head.shadowCastingMode);
        Assert.Equal(new Vector3(0.95f, 0.95f, 0.95f), local.transform.Find("PlayerAnimator/Root/Hips/Spine/fox_tail(Clone)").localScale);
        Assert.Same(FurrestPrefab.FoxArmLeftMat, Mesh(local, "RaceSystem/LeftArm").sharedMaterial);
        Assert.Same(FurrestPrefab.FoxArmRightMat, Mesh(local, "RaceSystem/RightArm").sharedMaterial);
        Assert.Same(FurrestPrefab.FoxArmLeftMat, Mesh(local, "LeftHandTrim").sharedMaterial);
        Assert.Same(FurrestPrefab.FoxArmRightMat, Mesh(local, "RightHandTrim").sharedMaterial);
        Assert.False(local.transform.Find("RaceSystem/VanillaHead").gameObject.activeSelf);
    }

    [Fact]
    public void RemoteViewUpdateAnthrofiesThatPlayer()
    {
        var remote = StartGame(PlayerRace.Race.Fox, PlayerRace.Race.Deer)[1];
        // Game start leaves remote players untouched until their view updates.
        Assert.Null(remote.transform.Find("RaceSystem/deer(Clone)"));

        // Calling the method runs the mod's Harmony postfix.
        remote.GetComponent<CoopPlayerRemoteSetup>().UpdatePlayerView();

        Assert.Equal(ShadowCastingMode.On, Mesh(remote, "RaceSystem/deer(Clone)/deer_head").shadowCastingMode);
        Assert.NotNull(remote.transform.Find("PlayerAnimator/Root/Hips/Spine/deer_tail(Clone)"));
    }

    [Theory]
    [InlineData(PlayerRace.Race.Fox, "fox")]
    [InlineData(PlayerRace.Race.RedLynx, "lynx")]
    [InlineData(PlayerRace.Race.GoldenDeer, "deer")]
    [InlineData(PlayerRace.Race.Dog, "collie")]
    [InlineData(PlayerRace.Race.Frostfox, "afox")]
    [InlineData((PlayerRace.Race)99, "lynx")]
    public void RaceMapsToSpeciesAndAnthrofyingAgainLeavesOneOfEach(PlayerRace.Race race, string species)
    {
        var local = StartGame(race)[0];

        // StartGame already anthrofied once, so this is the second pass. Single then throws if the
        // first pass's clones were kept beside the new ones.
        SonsOfTheFurrest.Anthrofy(local);

        Assert.Equal(species + "(Clone)", local.transform.Find("RaceSystem").gameObject.GetChildren().Single(c => c.name.EndsWith("(Clone)")).name);
        Assert.Equal(species + "_tail(Clone)", local.transform.Find("PlayerAnimator/Root/Hips/Spine").gameObject.GetChildren().Single(c => c.name.EndsWith("(Clone)")).name);
        Assert.Equal(species + "_arm_left", Mesh(local, "RaceSystem/LeftArm").sharedMaterial.name);
        Assert.Equal(species + "_arm_right", Mesh(local, "RaceSystem/RightArm").sharedMaterial.name);
    }

    [Fact]
    public void F3ReanthrofiesEveryPlayerAndHidesTheDuplicateSelfsSpine()
    {
        var players = StartGame(PlayerRace.Race.Fox, PlayerRace.Race.Lynx, PlayerRace.Race.Deer);
        Race(players[1]).CurrentRace = PlayerRace.Race.Dog;
        players[1].transform.Find("PlayerAnimator/Root/Hips/Spine").gameObject.SetActive(false);
        // Player 1 now has a different race and a hidden spine; player 2 has an inactive
        // RaceSystem.
        players[2].transform.Find("RaceSystem").gameObject.SetActive(false);

        // F3 is down for this one frame only.
        mod.UpdateWorld(0.01f, KeyCode.F3);

        Assert.NotNull(players[0].transform.Find("RaceSystem/fox(Clone)"));
        Assert.NotNull(players[1].transform.Find("RaceSystem/collie(Clone)"));
        Assert.NotNull(players[2].transform.Find("RaceSystem/deer(Clone)"));
        // Player 1's spine is shown again, while player 2's spine, active until now, is hidden.
        Assert.Equal([true, true, false], players.Select(p => p.transform.Find("PlayerAnimator/Root/Hips/Spine").gameObject.activeSelf));
    }

    [Fact]
    public void FailsafePicksUpARaceChangeEvery30Seconds()
    {
        var players = StartGame(PlayerRace.Race.Fox, PlayerRace.Race.Lynx);
        Race(players[1]).CurrentRace = PlayerRace.Race.Deer;
        // The failsafe's clock runs on from the tests before: wait for its tick
        for (var seconds = 0; players[1].transform.Find("RaceSystem/deer(Clone)") == null; seconds++)
        {
            Assert.True(seconds <= 30);
            mod.UpdateWorld(1f);
        }

        Race(players[1]).CurrentRace = PlayerRace.Race.Dog;
        // After the tick, 29 seconds pass with no change and the 30th brings the collie, so the
        // period is 30 seconds of deltaTime.
        Frames(29, 1f);
        Assert.Null(players[1].transform.Find("RaceSystem/collie(Clone)"));
        mod.UpdateWorld(1f);
        Assert.NotNull(players[1].transform.Find("RaceSystem/collie(Clone)"));
    }

    [Fact]
    public void TailsFollowTheHipAndDestroyedTailsAreDropped()
    {
        var local = StartGame(PlayerRace.Race.Fox)[0];
        var hip = local.transform.Find("PlayerAnimator/Root/Hips/Spine");
        var tailHip = hip.Find("fox_tail(Clone)/Spine");
        // Positions here are never derived from parents, so the tail's Spine matches only if the
        // mod copies the hip each frame.
        hip.position = new Vector3(1f, 2f, 3f);
        hip.rotation = new Quaternion(0f, 1f, 0f, 0f);

        Frames(7, 0.1f);

        Assert.Equal(hip.position, tailHip.position);
        Assert.Equal(hip.rotation, tailHip.rotation);
        // Anthrofying again destroys the old tail, so tailHip turns false. The next frames must
        // drop it without touching it, because its gameObject would throw
        // MissingReferenceException.
        SonsOfTheFurrest.Anthrofy(local);
        Frames(7, 0.1f);
        Assert.False(tailHip);
    }

    [Fact]
    public void LocalArmsGetTheirMaterialsBackWhenTheTrimsAreReplaced()
    {
        var local = StartGame(PlayerRace.Race.Deer)[0];
        // 8 frames of 0.5 seconds, 4 seconds in all.
        Frames(8, 0.5f);

        foreach (var name in new[] { "LeftHandTrim", "RightHandTrim" })
        {
            // Destroy detaches the old trim, so Find then reaches the new one of the same name.
            GameObject.Destroy(local.transform.Find(name).gameObject);
            var trim = new GameObject(name);
            trim.transform.SetParent(local.transform);
            // The new trim starts with no material at all.
            trim.AddComponent<SkinnedMeshRenderer>();
        }
        // Another 4 seconds, in which the mod must give the new trims the deer arm materials.
        Frames(8, 0.5f);

        Assert.Same(FurrestPrefab.DeerArmLeftMat, Mesh(local, "LeftHandTrim").sharedMaterial);
        Assert.Same(FurrestPrefab.DeerArmRightMat, Mesh(local, "RightHandTrim").sharedMaterial);
    }
}
