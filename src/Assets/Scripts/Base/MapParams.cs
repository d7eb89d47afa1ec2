using UnityEngine;

// Look and scale of the map being edited or played.
public class MapParams : MonoBehaviour {
	public static MapParams Current { get; private set; }

	// low ground from [0] to [1], high ground from [2] to [3], mixed by perlin noise
	public Color[] terrainColors = new Color[] {
		new Color(0.45f, 0.62f, 0.3f), new Color(0.55f, 0.7f, 0.35f),
		new Color(0.6f, 0.55f, 0.45f), new Color(0.7f, 0.65f, 0.55f)
	};
	// world length of one block
	public float blockSize = 16;

	void Awake() {
		Current = this;
	}
}
