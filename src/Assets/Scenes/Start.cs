using UnityEngine;

// The game's start: Unity loaded the scenes the editor built; here their builders are registered, the opening first.
public static class GameStart
{
	[RuntimeInitializeOnLoadMethod]
	static void RegisterScenes()
	{
		GameLoop.RegisterScene("openning", Openning);
		GameLoop.RegisterScene("worldmap", Worldmap.Build);
	}

	// the opening screen: any key loads the worldmap
	static void Openning()
	{
		new GameObject("OpenningUI").AddComponent<OpenningUI>();
		var camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
	}
}
