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

        // A player as the mod finds it: its race system with the vanilla head and arms, its bones, and the local player's hand trims
        public static GameObject SpawnPlayer(PlayerRace.Race race, bool local)
        {
            var root = new GameObject(local ? "LocalPlayer" : "RemotePlayer" + _playerEntities.Count);
            _playerEntities.Add(root.AddComponent<BoltEntity>());
            var raceSystem = Child(root, "RaceSystem").AddComponent<PlayerRaceSystem>();
            raceSystem.CurrentRace = race;
            raceSystem.head = Child(Child(raceSystem.gameObject, "VanillaHead"), "HeadMesh");
            raceSystem.leftArm = Mesh(Child(raceSystem.gameObject, "LeftArm"));
            raceSystem.rightArm = Mesh(Child(raceSystem.gameObject, "RightArm"));
            var bone = root;
            foreach (var name in "PlayerAnimator/Root/Hips/Spine/Spine1/Spine2/Neck/Head".Split('/'))
            {
                bone = Child(bone, name);
            }
            if (local)
            {
                Mesh(Child(root, "LeftHandTrim"));
                Mesh(Child(root, "RightHandTrim"));
                LocalPlayer.GameObject = root;
            }
            else
            {
                root.AddComponent<Client.CoopPlayerRemoteSetup>();
            }
            return root;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        private static GameObject Mesh(GameObject gameObject)
        {
            gameObject.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material { name = "vanilla_" + gameObject.name };
            return gameObject;
        }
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
