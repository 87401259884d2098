// The game's part: spawns the players (the first one local), loads the mod, starts the game and prints each player.
using RedLoader;
using Sons.Multiplayer;
using Sons.Multiplayer.Client;
using Sons.Wearable.Race;
using SonsSdk;
using UnityEngine;

// Each argument names one race and becomes one player.
var players = new List<GameObject>();
foreach (var arg in args)
{
    // TryParse ignores case, so "fox" gives Fox. It also accepts any number, so "99" parses to a
    // value with no name; IsDefined rejects that value and the program exits with 1.
    if (!Enum.TryParse<PlayerRace.Race>(arg, true, out var race) || !Enum.IsDefined(race))
    {
        Console.Error.WriteLine($"'{arg}' is no race; races: {string.Join(", ", Enum.GetNames<PlayerRace.Race>())}");
        return 1;
    }
    // Count is zero only for the first race, so that player alone is spawned local. SpawnPlayer
    // gives each later player a CoopPlayerRemoteSetup.
    players.Add(MultiplayerUtilities.SpawnPlayer(race, players.Count == 0));
}
if (players.Count == 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- RACE [RACE...]");
    return 1;
}

var mod = SonsMod.Load<SonsOfTheFurrest.SonsOfTheFurrest>();
mod.StartGame();
// Skipping the first player leaves only the remote ones, so every player here has the
// CoopPlayerRemoteSetup that GetComponent looks for.
players.Skip(1).ToList().ForEach(player => player.GetComponent<CoopPlayerRemoteSetup>().UpdatePlayerView());
// Ten frames of 0.1 seconds each drive one second of world updates before the tree is printed.
for (var i = 0; i < 10; i++)
{
    mod.UpdateWorld(0.1f);
}
players.ForEach(player => Print(player, ""));
return 0;

static void Print(GameObject gameObject, string indent)
{
    Console.WriteLine($"{indent}{gameObject.name}{(gameObject.activeSelf ? "" : " (inactive)")}");
    var mesh = gameObject.GetComponent<SkinnedMeshRenderer>();
    // Unity's bool conversion is false when there is no renderer or when it was destroyed.
    if (mesh)
    {
        var bones = string.Join(", ", mesh.bones.Select(bone => bone.name));
        Console.WriteLine($"{indent}  [mesh] material: {mesh.sharedMaterial?.name}, shader: {mesh.sharedMaterial?.shader?.name}, bones: [{bones}], shadows: {mesh.shadowCastingMode}");
    }
    // Recurses depth first with two more spaces per level, so each child prints under its parent.
    gameObject.GetChildren().ForEach(child => Print(child.gameObject, indent + "  "));
}
