using UnityEngine;

// 主菜单背后显示的玩家家园岛屿
public class HomeData : MonoBehaviour {
	public static HomeData Instance { get; private set; }

	Terrain shownTerrain;

	void Awake() {
		Instance = this;
	}

	// 回到主菜单：显示家园（岛屿由玩家ID决定，每次相同），不保存
	public void Refresh() {
		ActionModeManager.Instance.mode = ActionModeType.home;
		MapData.Instance.onSave = null;
		MapData.Instance.onChange = null;
		MapAnchor.Instance.transform.position = Vector3.zero;
		var terrains = MapData.Instance.terrainList;
		if(shownTerrain && terrains.Count > 0 && terrains[0] == shownTerrain)
			return;
		int id = Account.Instance.playerID;
		IslandBase home = new IslandBase();
		home.pos = new Vector2Int(id % 1000, id / 1000 % 1000);
		MapData.Instance.RandomIsland(home);
		shownTerrain = terrains[0];
	}
}
