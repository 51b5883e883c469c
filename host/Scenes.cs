// The scenes and prefabs that the game's scripts look up, built as Unity would load them.
using UnityEngine;

namespace balmy.Host
{
    public static class Scenes
    {
        public static void Register()
        {
            Engine.scenes["Main"] = BuildMain;
        }

        static void BuildMain()
        {
        }
    }
}
