// The scenes and prefabs that the game's scripts look up, built as Unity would load them.
using UnityEngine;

namespace balmy.Host
{
    public static class Scenes
    {
        public static void Register()
        {
            Builder.Prefabs("Prefabs");
            Builder.Prefabs("UIPrefabs");
            Builder.Prefabs("LobbyPrefabs");
            Builder.Prefabs("Players");
            Builder.Prefabs("MatchPrefabs");
            Builder.Prefabs("Bombs");
            Builder.Prefabs("Items");
            Builder.Prefabs("Hazards");
            foreach (GameObject drone in Builder.Prefabs("Drone")) drone.GetComponent<NodeCanvas.BehaviourTrees.BehaviourTreeOwner>().behaviour = DroneTree.Build();
            Engine.scenes["Main"] = BuildMain;
            foreach (string arena in BomsyData.environments) Engine.scenes[arena] = () => Builder.Build("Arena_" + arena);
        }

        // The Main scene holds the menus and the managers (and the tutorial's prompts); it stays while the arenas load.
        static void BuildMain()
        {
            foreach (GameObject root in Builder.Build("Main")) Object.DontDestroyOnLoad(root);
            foreach (GameObject root in Builder.Build("Tutorial")) Object.DontDestroyOnLoad(root);
        }
    }
}
