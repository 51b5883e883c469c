// Stand-in for the Steamworks.NET SteamManager helper (global namespace): the first one to wake up in the
// scene stays across scene loads and marks Steam as initialized; a second one destroys itself.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager instance;

    public static bool Initialized { get { return instance != null; } }

    static SteamManager() { Engine.reset += () => instance = null; }

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
