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
    private static readonly SonsOfTheFurrest mod = SonsMod.Load<SonsOfTheFurrest>();

    [Fact]
    public void ModLoads()
    {
        Assert.NotNull(mod);
        var patches = Harmony.GetPatchInfo(typeof(CoopPlayerRemoteSetup).GetMethod(nameof(CoopPlayerRemoteSetup.UpdatePlayerView)));
        Assert.Single(patches.Postfixes);
        Assert.All(typeof(FurrestPrefab).GetProperties(), property => Assert.NotNull(property.GetValue(null)));
        Assert.Equal("SonsOfTheFurrest.cfg", Config.Category.FileName);
    }
}
