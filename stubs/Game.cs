// Stand-in for the game (Sons Of The Forest) and its Photon Bolt entities: the players, their races and their spawning.
using System.Runtime.CompilerServices;
using Sons.Wearable.Race;
using TheForest.Utils;
using UnityEngine;

public class BoltEntity : MonoBehaviour
{
}

namespace Sons.Wearable.Race
{
    public class PlayerRace
    {
        public enum Race
        {
            Fox,
            Lynx,
            RedLynx,
            Deer,
            GoldenDeer,
            Dog,
            Frostfox
        }
    }

    public class PlayerRaceSystem : MonoBehaviour
    {
        internal GameObject head;
        internal GameObject leftArm;
        internal GameObject rightArm;

        public PlayerRace.Race CurrentRace { get; set; }

        public GameObject GetHead() => head;

        public GameObject GetLeftArm() => leftArm;

        public GameObject GetRightArm() => rightArm;
    }
}

namespace Sons.Multiplayer
{
    public static class MultiplayerUtilities
    {
        public static List<BoltEntity> _playerEntities = new();
    }
}

namespace Sons.Multiplayer.Client
{
    public class CoopPlayerRemoteSetup : MonoBehaviour
    {
        // Kept from inlining, so that Harmony's patch takes
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdatePlayerView()
        {
        }
    }
}

namespace TheForest.Utils
{
    public static class LocalPlayer
    {
        public static GameObject GameObject { get; set; }
    }
}
