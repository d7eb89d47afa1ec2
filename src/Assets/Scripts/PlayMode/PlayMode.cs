/*
 * Base class for play modes. Open caches the level bytes and arms the fight button, Fight starts
 * the network sync loop and counts each team's waves, and Close destroys every ship and restores
 * time. Subclasses call GenerateNPCs to spawn a team's next wave from the level's birth points.
 * Each NPC death respawns from the same birth point until its total is used, and when the wave
 * count reaches zero OnEnemyClear is raised. Win and Lose close after a short slow-motion delay.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Lidgren.Network;

public class PlayMode : MonoBehaviour,EscapeHandler {
    public enum Mode
    {
        ShipBattle,//击败所有星舰
        TowerDefence,//防卫核心设备
        BaseDefence,
        IslandLoot,//岛屿掠夺
        AutoFight,
    }
    public Mode mode;
	public static PlayMode currentMode;

	protected float fixedDeltaTime;

	public System.Action<int> onEnemyClear;

	public bool[] boolPlayerBirth;//红蓝 是否设计员可以出生
	public bool[] boolNPCBirth;//红蓝 是否有怪可以出生
    protected List<Ship>[] npcLists = new List<Ship>[2];

    protected int leftNum;
	protected int[] totalWaves = new int[2];
    protected int[] m_Wave = new int[2];

    protected byte[] cachedBytes;

	protected virtual void Start ()
    {
        // The original physics step is kept so slow-motion effects can restore it.
        fixedDeltaTime = Time.fixedDeltaTime;
        gameObject.SetActive(false);
	}

    public virtual void Open(byte[] bytes)
    {
		for(int i=0;i<2;++i)
		{
			npcLists[i] = new List<Ship>();
			totalWaves[i] = 0;
			m_Wave[i] = 0;
		}
		leftNum = 0;


        cachedBytes = bytes;
		TouchManager.focusUI = this;
		gameObject.SetActive(true);
		GetComponent<dfControl>().IsVisible = true;
		// Each fight press reloads the level data from the same cached bytes before Fight runs.
		GameUI.Instance.onFight = () =>
		{
            LevelData.Instance.LoadBytes(bytes,false);
			Fight();
		};
    }

	public virtual  bool OnEscape()
	{
		PopPanel.Show(
			Translator.Instance.Translate("wanttoquittomenu"),
			()=>{
			Screen.lockCursor = false;
			Close();
			TouchManager.Escape();
		});
		return false;
	}
	public void OnEscapeTo()
	{
		Open(cachedBytes);
	}

	protected virtual void Fight()
	{
		enabled = true;
		StartCoroutine(NetUpdate());
		for(int t=0;t<2;t++)
		{
			// totalWaves becomes the highest wave number among a team's birth points; births in
			// waves 1, 1 and 3 give 3.
			foreach(EnemyBirth b in LevelData.Instance.teamNPCList[t])
			{
				totalWaves[t] = Mathf.Max(totalWaves[t],b.wave);
			}
		}
	}
	protected virtual void Lose()
	{
		StartCoroutine(DelayClose(0.3f));
	}
	protected virtual void Win()
	{
		StartCoroutine(DelayClose(0.3f));
	}
	IEnumerator DelayClose(float delay)
	{
		// Time slows to a tenth, and fixedDeltaTime shrinks with it so physics steps keep their
		// real-time rate. Because WaitForSeconds uses scaled time, a 0.3 s delay lasts about 3
		// real seconds.
		Time.timeScale =0.1f;
		Time.fixedDeltaTime = fixedDeltaTime* 0.1f;
		yield return new WaitForSeconds(delay);
		
		Time.timeScale =1;
		Time.fixedDeltaTime = fixedDeltaTime;
		Close();
		TouchManager.Escape();
	}
	protected virtual void Close()
	{
		gameObject.SetActive(false);
		
		Time.timeScale = 1;
		Time.fixedDeltaTime = fixedDeltaTime;
		StopAllCoroutines();
		
		MapAnchor.Instance.ControlCamera();
		
		foreach(Ship ship in BattleManager.Instance.ships)
		{
			Destroy(ship.gameObject);
		}
		BattleManager.Instance.ships.Clear();
		
		GameUI.Instance.Close();
	}

	IEnumerator NetUpdate(){
		
		yield return new WaitForSeconds(GSet.syncElapse);
		// Exceptions are logged and not rethrown, so the rescheduling below still runs and syncing
		// continues.
		try
		{
			List<Ship> ships = BattleManager.Instance.ships;
			for(int i=0;i<ships.Count;i++)
			{
				ships[i].NetFrame ++;
				ships[i].NetUpdate();
			}
			List<Terrain> terrains = MapData.Instance.terrainList;
			for(int i=0;i<terrains.Count;i++)
			{
				terrains[i].NetFrame ++;
				terrains[i].NetUpdate();
			}
		}catch(System.Exception e)
		{
			Debug.LogError(e.Message + " stack:" + e.StackTrace);
		}
		StartCoroutine(NetUpdate());
	}
	protected virtual void OnEnemyClear(int team)
	{
		if(onEnemyClear != null)
			onEnemyClear(team);
	}
    protected void GenerateNPCs(int team)
    {
		m_Wave[team] ++;
		// leftNum is a single counter for the wave, summed over every birth point that matches it.
		leftNum = 0;
        foreach(EnemyBirth birth in LevelData.Instance.teamNPCList[team])
		{
			if(birth.wave != m_Wave[team])
				continue;
			
			birth.leftNum = birth.total;
			leftNum += birth.total;
			// At most maxNum of a birth point's ships spawn at once. With total 10 and maxNum 3, 3
			// spawn now, and each death spawns the next until e.leftNum reaches 0.
			int count = Mathf.Min(birth.total, birth.maxNum);

			for(int i=0;i<count;i++)
			{
				GenerateNPC(birth);
			}
		}
		if(npcLists[team].Count ==0)
		{
			Debug.Log("npc清空" + team);
		}
    }
	private void GenerateNPC(EnemyBirth e)
	{
		if(e.data == null)
			return;
		Vector3 pos = e.trans.position;
		pos.y = BattlePrefab.Instance.defaultShipHeight;

        Ship ship =  Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
        BE be = new BE(e.data);
        ship.LoadData(be);
		// Ships appear at a random point within 5 units of the birth point, kept at the default
		// height.
		Vector3 birthPos = pos + Random.insideUnitSphere * 5;
		birthPos.y = pos.y;
        ship.position = birthPos;
        ship.team = e.team;
        BattleManager.Instance.AddShip(ship);
		EnemyAI ai = ship.gameObject.AddComponent<EnemyAI>();
		if(e.aiType == EnemyBirth.AIType.Collide)
		{
			ai.maxDistance = 2;
			ai.minDistance = 1;
		}
		ship.onDie += ()=>{
			leftNum--;
			npcLists[(int)e.team].Remove(ship);
			if(onNPCDie!=null)
				onNPCDie(e.team);
			// A respawn ends the handler early. The wave cannot be clear then, because the new
			// ship is still counted in leftNum.
			if(e.leftNum>0)
			{
				GenerateNPC(e);return;
			}
				
			if(leftNum <=0)
			{
				OnEnemyClear((int)e.team);
			}
			
		};
		npcLists[(int)e.team].Add(ship);
		// Counts down the ships this birth point may still spawn.
		e.leftNum--;
    }


	protected System.Action<Vehicle.Team> onNPCDie;
}
