using UnityEngine;
using System.Collections.Generic;

// 世界地图上的岛屿，及驻扎其上的军队
public class IslandIcon : MonoBehaviour {

	public IslandBase island;
	public IslandPlayer player;

	public TextMesh nameLabel;
	// 按归属着色：自己、同一王国、敌人
	public Renderer flag;
	// 王城才显示
	public GameObject cityObj;
	public ArmyIcon armyIconPrefab;
	public float armyRadius = 12;

	List<ArmyIcon> armyIcons = new List<ArmyIcon>();

	// 国王的岛屿为王城
	public bool boolCity {
		get { return player != null && player.king == island.playerID; }
	}

	public void Initial(IslandBase island) {
		this.island = island;
		Refresh();
	}

	public void Refresh() {
		player = IslandPlayerManager.Instance.Get(island.playerID);
		nameLabel.text = island.name;
		cityObj.SetActive(boolCity);
		if(player != null)
		{
			if(player.playerID == Account.Instance.playerID)
				flag.sharedMaterial = IslandWorldPanel.Instance.hpMats[1];
			else if(player.king == Account.Instance.kingID)
				flag.sharedMaterial = IslandWorldPanel.Instance.hpMats[3];
			else
				flag.sharedMaterial = IslandWorldPanel.Instance.hpMats[5];
		}
		RefreshArmy();
	}

	void RefreshArmy() {
		for(int i = armyIcons.Count - 1; i >= 0; i--)
		{
			if(!armyIcons[i] || !island.armyList.Contains(armyIcons[i].player.playerID))
			{
				if(armyIcons[i])
					Destroy(armyIcons[i].gameObject);
				armyIcons.RemoveAt(i);
			}
		}
		foreach(int playerID in island.armyList)
		{
			if(armyIcons.Exists(a => a.player.playerID == playerID))
				continue;
			IslandPlayer p = IslandPlayerManager.Instance.Get(playerID);
			if(p == null)
				continue;
			ArmyIcon army = Instantiate(armyIconPrefab) as ArmyIcon;
			army.player = p;
			army.transform.parent = transform;
			armyIcons.Add(army);
		}
		for(int i = 0; i < armyIcons.Count; i++)
		{
			float angle = Mathf.PI * 2 * i / armyIcons.Count;
			armyIcons[i].island = island;
			armyIcons[i].transform.position = transform.position + new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * armyRadius;
		}
	}
}
