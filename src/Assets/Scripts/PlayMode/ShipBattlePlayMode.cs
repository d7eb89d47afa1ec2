/*
 * Runs a wave survival battle with a design phase between waves. Fight places a starter ship at a
 * random player spawn and moves to Edit, which previews the next wave's enemies, grants design
 * points and opens BaseDesign. The fight button removes the previews and spawns the wave. Clearing
 * the last wave wins, and clearing an earlier one returns to Edit. If the player ship dies, the
 * wave counter steps back so the same wave is replayed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShipBattlePlayMode : PlayMode
{
	public dfControl fightButton;
	public dfLabel label;
	

	
	public static ShipBattlePlayMode Instance { get; private set;}

	/// <summary>
	/// The spawn pose is chosen in Fight, and Edit returns the player ship to it before each wave.
	/// </summary>
	private Vector3 oriShipPos;
	private float oriShipDir;

	protected override void Start ()
	{
		base.Start ();
		Instance = this;
		fightButton.Click += delegate {
			OnClickFight();
		};

		// Hooks the base class's NPC death callback to keep the wave label current.
		onNPCDie = OnNPCDie;
	}

	public override void Open (byte[] bytes)
	{
        base.Open(bytes);
		ActionModeManager.Instance.mode = ActionModeType.combat;
		GameUI.Instance.Open();
	}

	protected override void  Close ()
	{
		base.Close ();
		BaseDesign.Instance.Close();
		DestoryShowNPC();
	}

	public override bool OnEscape()
	{
		if(BaseDesign.Instance.IsOpen)
		{
			return base.OnEscape();
		}
		// Mid-wave, escape destroys the player ship, which starts the retry path instead of
		// quitting.
		BattleManager.Instance.controlShip.Die();
		return false;
	}

	void DestoryShowNPC()
	{
		for(int t=0;t<2;t++)
		{
			foreach(Ship ship in npcLists[t])
			{
				// The lists are not cleared, so this check skips ships that were already
				// destroyed.
				if(ship)Destroy(ship.gameObject);
			}
		}
	}

	void OnClickFight()
	{
		DestoryShowNPC();
		SkillUI.Instance.Open();
		BattleManager.Instance.controlShip.boolMeshCollider = false;
		BattleManager.Instance.controlShip.FinishLoad();
		BattleManager.Instance.controlShip = BattleManager.Instance.controlShip;
		BaseDesign.Instance.Close();
		fightButton.IsVisible = false;
		// Spawns the red team's next wave; GenerateNPCs advances m_Wave[1] first.
		GenerateNPCs(1);	
		RefreshLabel();
	}
	void RefreshLabel()
	{
		label.Text = Translator.Instance.Translate("wave") +m_Wave[1] +  Translator.Instance.Translate("leftenemynum")+  leftNum;
	}
	void OnNPCDie(Vehicle.Team team)
	{
		if(team == Vehicle.Team.Red)
			RefreshLabel();
	}
	protected override void OnEnemyClear (int team)
	{
		base.OnEnemyClear(team);
		if(team == 1)
		{
			// All waves are done when the current wave equals the highest wave found in the level.
			if(totalWaves[team] == m_Wave[1])
			{
				label.Text = Translator.Instance.Translate("youwin");
				Win();
			}
			else
			{
				label.Text = Translator.Instance.Translate("yousruvivedwave") + m_Wave[1];
				// Time slows for the wave-survived message, then Edit opens the next design phase.
				StartCoroutine(DelayEdit());
			}
		}
	}

	IEnumerator DelayEdit()
	{
		Time.timeScale =0.1f;
		Time.fixedDeltaTime = fixedDeltaTime* 0.1f;
		yield return new WaitForSeconds(0.3f);
		
		Time.timeScale =1;
		Time.fixedDeltaTime = fixedDeltaTime;
		Edit();
	}

	void Update()
	{

	}
	void Edit()
	{
		for(int t=0;t<2;t++)
		{
			foreach(Ship ship in npcLists[t])
			{
				if(ship)Destroy(ship.gameObject);
			}
			ShowNPCs(t);
		}

		// Design points grow with each wave: wave 0 gives (0+10)*60 = 600 and wave 2 gives
		// (4+10)*60 = 840.
		int sumSeconds = (m_Wave[1]*2+10) * 60;
	
		// The player ship is rebuilt if it was destroyed or died in the last wave.
		if(!BattleManager.Instance.controlShip || BattleManager.Instance.controlShip.boolDead)
		{
			CreatePlayerShip();
		}
		BattleManager.Instance.controlShip.position = oriShipPos;
		BattleManager.Instance.controlShip.rotationY = oriShipDir;
		BattleManager.Instance.controlShip.rigid.velocity = Vector3.zero;
		BattleManager.Instance.controlShip.rigid.angularVelocity = Vector3.zero;
		
		BaseDesign.Instance.designPoints = sumSeconds;
		BaseDesign.Instance.Open(false,BattleManager.Instance.controlShip);
		SkillUI.Instance.Close();
		fightButton.IsVisible = true;
		label.Text = Translator.Instance.Translate("prepareforwave") + (m_Wave[1]+1);
	}

	void ShowNPCs(int team)
	{
		foreach(EnemyBirth birth in LevelData.Instance.teamNPCList[team])
		{
			// Previews the wave that GenerateNPCs will start next, m_Wave + 1.
			if(birth.wave != m_Wave[team]+1)
				continue;
			
			ShowNPC(birth);
		}
	}
	private void ShowNPC(EnemyBirth e)
	{
		if(e.data == null || e.data.Length == 0)
			return;
		Vector3 pos = e.trans.position;
		pos.y = BattlePrefab.Instance.defaultShipHeight;
		
		Ship ship =  Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
		BE be = new BE(e.data);
		ship.LoadData(be);
		ship.position = pos;
		ship.team = e.team;

		// Preview ships get no AI and are not registered with BattleManager.
		npcLists[(int)e.team].Add(ship);		
	}
	protected override void Fight ()
	{
		base.Fight();

		oriShipPos = Vector3.zero;
		// With no player spawn points, the ship starts at the origin and keeps the previous value
		// of oriShipDir.
		if(LevelData.Instance.teamPlayerList[0].Count > 0)
		{
			int rd = Random.Range(0, LevelData.Instance.teamPlayerList[0].Count);
			oriShipPos = LevelData.Instance.teamPlayerList[0][rd].trans.position;
			oriShipDir = LevelData.Instance.teamPlayerList[0][rd].RotationToAngle();
		}
		oriShipPos.y = BattlePrefab.Instance.defaultShipHeight;
		CreatePlayerShip();
		Edit();
	}
	private void CreatePlayerShip()
	{
		Ship ship =  Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
		ship.position = oriShipPos;
		ship.rotationY = oriShipDir;
		ChunkData standard = new ChunkData();
		ChunkData.Data data = new ChunkData.Data();
		data.height = 1;
		data.device = 1;
		// The starter ship is built from a single cell at (8, 8).
		standard.Set(8,8,data);
		ship.LoadData(standard.bytes);
		
		ship.boolMeshCollider = true;
		
		MapAnchor.Instance.transform.position = ship.trans.position;
		
		ship.team = Vehicle.Team.Blue;
		// The player ship's death restarts the wave through Retry.
		ship.onDie += ()=>{
			StartCoroutine(Retry());
		}	;
		BattleManager.Instance.AddShip(ship);
		BattleManager.Instance.controlShip = ship;
	}
	IEnumerator Retry()
	{
		label.Text = Translator.Instance.Translate("youfailed");
		for(int t=0;t<2;t++)
		{
			// Stepping both wave counters back makes Edit preview, and the next fight replay, the
			// wave just lost. Dying in wave 3 sets m_Wave[1] to 2, so Edit shows wave 3 and
			// GenerateNPCs runs wave 3 again.
			m_Wave[t]--;
		}
		
		Time.timeScale =0.1f;
		Time.fixedDeltaTime = fixedDeltaTime* 0.1f;
		yield return new WaitForSeconds(0.3f);
		
		Time.timeScale =1;
		Time.fixedDeltaTime = fixedDeltaTime;
		Edit();
	}
}
