// Stand-in for the SteamManager script that ships with Steamworks.NET (Steam can't be had here): the first use of
// Initialized creates it on its own GameObject that survives scene loads; it starts the local Steam stand-in, runs its
// callbacks every frame and shuts it down when destroyed.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager instance;
    bool initialized;

    static SteamManager Instance
    {
        get
        {
            if (instance == null) new GameObject("SteamManager").AddComponent<SteamManager>();
            return instance;
        }
    }

    public static bool Initialized { get { return Instance.initialized; } }

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        initialized = SteamAPI.Init();
    }

    void Update()
    {
        if (initialized) SteamAPI.RunCallbacks();
    }

    void OnDestroy()
    {
        if (instance != this) return;
        instance = null;
        if (initialized) SteamAPI.Shutdown();
    }
}
