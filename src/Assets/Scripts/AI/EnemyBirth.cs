/*
 * Spawn marker for NPC ships in the designer, registered only when the current mode enables NPC
 * birth for its team. OnCustomToolBox opens the NPC info panel, OnClickShip loads the chosen ship
 * file into a preview ship above the marker, and OnEscape removes the preview and returns to base
 * design.
 */
using UnityEngine;

public class EnemyBirth : Device, EscapeHandler {
	public string filename;
	
	
	public int total = 1;
	public int maxNum = 10;
	public int wave = 1;
	public int leftNum;
	public AIType aiType;
	
	public enum AIType {
		Shoot,Collide
	}
	
	public Vehicle.Team team;

	[System.NonSerialized]
	public byte[] data;

	Ship ship;

	public override void Register (DesignerUI d)
	{
		if(PlayMode.currentMode.boolNPCBirth[(int) team])
			base.Register (d);
	}

	NPCInforUI npcInforUI;
	public bool OnEscape ()
	{
		if(ship) {
			Destroy(ship.gameObject);
		}
		// npcInforUI is only set in OnCustomToolBox, so that method must run before OnEscape.
		npcInforUI.itemListPanel.Close();
		
		BaseDesign.Instance.Open(true, null, null);
		
		MapData.Instance.saveTask.boolDirty = true;

		ToolBoxUI.Instance.cube = cube;
		
		return true;
	}
	
	public void OnEscapeTo() {
		
	}
	
	public override dfControl OnCustomToolBox ()
	{
		base.OnCustomToolBox ();
		
		dfControl control = ToolBoxUI.Instance.GetComponent<dfPanel>().AddPrefab(LevelData.Instance.NPCInforPanelPrefab);
		control.RelativePosition = new Vector2(0, ToolBoxUI.Instance.GetComponent<dfPanel>().Height);
		control.PerformLayout();
		npcInforUI = control.GetComponent<NPCInforUI>();
		npcInforUI.infor = this;
		
		return control;
	}
	
	public void OnClickShip(object obj) {
		filename = (string) obj;
		// The preview ship is reused across clicks; only the first click instantiates it.
		if(!ship) {
			ship = GameObject.Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
		}
		
		// Reads the file, decompresses it and loads it through BE, then places the ship at the
		// marker's x and z at the default ship height.
		byte[] b = CommonUtility.ReadCloudFile(filename);
		b = CommonUtility.UnCompress(b);
		BE be = new BE(b);
		ship.LoadData(be);
		
		ship.position = new Vector3(trans.position.x, BattlePrefab.Instance.defaultShipHeight, trans.position.z);
	}
	
	public void OnDBClickShip(object obj) {
		OnEscape();
		TouchManager.Escape();
	}
	
}
