// Stand-in for SteamManager, the MonoBehaviour helper of Steamworks.NET's Unity sample: made on first use, kept across scenes, runs the callbacks every frame.
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour
{
	static SteamManager instance;
	bool initialized;

	public static bool Initialized
	{
		get
		{
			if (instance == null)
				new GameObject("SteamManager").AddComponent<SteamManager>();
			return instance.initialized;
		}
	}

	void Awake()
	{
		// A second SteamManager replaces the stored one here, while the Steamworks.NET sample's
		// Awake destroys the newcomer instead.
		instance = this;
		DontDestroyOnLoad(gameObject);
		initialized = SteamAPI.Init();
	}

	void Update()
	{
		if (initialized)
			SteamAPI.RunCallbacks();
	}
}
