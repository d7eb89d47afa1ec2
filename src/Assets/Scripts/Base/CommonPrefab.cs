using UnityEngine;
using Steamworks;

// Prefabs and looks shared by every mode, and where the game keeps its files.
public class CommonPrefab : MonoBehaviour {
	public static CommonPrefab Instance { get; private set; }

	public static AppId_t appID = new AppId_t(480);

	public static string dataPath {
		get { return Application.persistentDataPath; }
	}

	public Ship Ship_prefab;

	// brightness of a terrain top next to a higher block, and under a device
	public float grayRate = 0.8f;
	public float grayRate2 = 0.6f;
	// scale of the perlin noise that mixes the terrain colours
	public float perlinScale = 4f;

	void Awake() {
		Instance = this;
	}
}
