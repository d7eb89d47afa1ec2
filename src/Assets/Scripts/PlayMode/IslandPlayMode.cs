/*
 * Runs an island attack. The local player's saved fleet (team 0) fights the island's listed
 * defenders (team 1) one at a time. If none of them can field a ship, the island owner's fleet
 * fights instead, paid from a fixed defence budget. Open works out point costs for the attacker,
 * and Fight spawns both sides. Each death frees points, reports the loss, tries a replacement and,
 * when a side is empty, ends the battle or brings on the next defender. Generate is the spawn path
 * for both teams and enforces their point budgets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IslandPlayMode : PlayMode
{
	public dfLabel label;

	public dfControl leftButton, rightButton;

	public dfLabel[] ptsLabels;

	public dfSlicedSprite[] hpBars;

	public static IslandPlayMode Instance {get;private set;}

	private IslandBase island;
	private bool boolWin;

	private int islandDefence;

	private int controlIndex;

	/// <summary>
	/// Caps the number of ships per spawn round and also sets how many spawn slots span the map
	/// width.
	/// </summary>
	private int maxShipNum = 5;

	/// <summary>
	/// These per-team arrays use index 0 for the local player and 1 for the defender. popIndex is
	/// the next fleet entry to spawn, lostShipNum counts deaths, livePts sums the points of ships
	/// alive, and totalIndex is the next spawn slot.
	/// </summary>
	private int[] popIndex = new int[2];
	private int[] lostShipNum = new int[2];
	private int[] livePts = new int[2];
	private int[] totalIndex = new int[2];

	private List<Ship>[] liveShips = new List<Ship>[2];
	private IslandPlayer[] players = new IslandPlayer[2];

	public class ShipInfor
	{
		public BE be;
		public int pts;
	}
	private List<ShipInfor>[] shipInfors = new List<ShipInfor>[2];
	protected override void Start ()
	{
		base.Start ();
		Instance = this;

		leftButton.IsVisible = rightButton.IsVisible = false;
	}
	
	public void Open(IslandBase toIsland,byte[] mapData)
	{
        base.Open(mapData);
		label.Text = string.Empty;
		boolWin = false;
		// This budget pays for the island's own ships when no listed defender can field any, and
		// it shrinks as those ships die.
		islandDefence = GSet.islandShipPtCapacity;
		island = toIsland;
		for(int t=0;t<2;t++)
		{
			totalIndex[t] = popIndex[t] = lostShipNum[t] = livePts[t] = 0;
			liveShips[t] = new List<Ship>();
			shipInfors[t] = new List<ShipInfor>();
		}


		players[0] = IslandPlayerManager.Instance.Get(Account.Instance.playerID);


		// The local player takes the blue side when their king matches the island owner's king,
		// and red otherwise.
		bool boolBlue = Account.Instance.kingID == IslandPlayerManager.Instance.Get(toIsland.playerID).king;

		MapData.Instance.team = boolBlue ? Vehicle.Team.Blue : Vehicle.Team.Red;
		
		for(int t=0;t<players[0].shipInfors.Count;t++)
		{
			ShipInfor si = new ShipInfor();
			si.be = new BE(CommonUtility.UnCompress(players[0].shipInfors[t].data));
			byte[] data;
			si.be.Read(out data);
			si.pts = Chunk.GetWeight(data,BattlePrefab.Instance.shipCubeWeight);
			// Every ship costs at least 600 points, however light its cubes are.
			si.pts = Mathf.Max(si.pts,600);
			shipInfors[0].Add(si);
		}

		ActionModeManager.Instance.mode = ActionModeType.combat;
		GameUI.Instance.Open();
	}

	void RefreshEnemy()
	{

		for(int s=0;s<island.armyList.Count;s++)
		{
			int t = 1;
			// Team 1 state is reset for each defender tried, but totalIndex is kept so spawn slots
			// keep rotating.
			popIndex[t] = lostShipNum[t] = livePts[t] = 0;
			liveShips[t] = new List<Ship>();
			shipInfors[t] = new List<ShipInfor>();
			int playerID = island.armyList[s];
			IslandPlayer defender = IslandPlayerManager.Instance.Get(playerID);
			
			if(defender == null)
			{
				Debug.LogError("cant find playerid:" + playerID);
				continue;
			}
			
			players[t] = defender;
			
			FillShipInfors(defender);
			
			for(int i =0;i<maxShipNum;i++)
			{
				if(!Generate(t))
				{
					break;
				}
			}
			// Stops at the first defender that fields a ship. When that group is wiped out, the
			// death handler calls this method again.
			if(liveShips[1].Count >0)
			{
				break;
			}
			else
			{
				Debug.Log(defender.nickname + " 没有兵力跳过");
			}
		}
		// No defender fielded a ship, so the island's own defence budget is used if any remains;
		// otherwise the attacker wins.
		if(liveShips[1].Count <=0)
		{
			if(islandDefence>0)
			{
				IslandPlayer defender = IslandPlayerManager.Instance.Get(island.playerID);
				
				players[1] = defender;
				
				FillShipInfors(defender);
				
				for(int i =0;i<maxShipNum;i++)
				{
					if(!Generate(1,true))
					{
						// If not even one defence ship fits the remaining budget, the attacker
						// wins.
						if(liveShips[1].Count <=0)
							LackPts(1);
						return;
					}
				}
				print("动用岛屿自身防御 " + defender.nickname);
			}
			else
			{
				LackPts(1);
			}
		}
	}

	void FillShipInfors(IslandPlayer player)
	{
		foreach(var si in player.shipInfors)
		{
			ShipInfor s = new ShipInfor();
			s.be = new BE(CommonUtility.UnCompress(si.data));
			byte[] data;
			s.be.Read(out data);
			s.pts = Chunk.GetWeight(data,BattlePrefab.Instance.shipCubeWeight);
			s.pts = Mathf.Max(s.pts,600);
			shipInfors[1].Add(s);
		}
		// A defender with no saved ships still fights, using the bundled default enemy ship.
		if(shipInfors[1].Count == 0)
		{
			TextAsset a = Resources.Load("enemy/default") as TextAsset;
			BE be = new BE(CommonUtility.UnCompress(a.bytes));
			
			ShipInfor s = new ShipInfor();
			s.be = be;
			byte[] data;
			s.be.Read(out data);
			s.pts = Chunk.GetWeight(data,BattlePrefab.Instance.shipCubeWeight);
			s.pts = Mathf.Max(s.pts,600);
			shipInfors[1].Add(s);
			Debug.Log("对方舰队没设置飞船!");
		}
		else
		{
			Debug.Log("敌人:" + player.nickname + " 共" + island.armyList.Count + "个");
		}
	}
	protected override void Close ()
	{
		base.Close ();
		StopAllCoroutines();
		
		// winner is 0 when the local player won and 1 otherwise.
		Net.TrySend(BE.New("warReport",island.pos)
		            .A("winner",boolWin?0:1),
		            Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
	}

	public override bool OnEscape()
	{
		IslandPlayer player0 = IslandPlayerManager.Instance.Get(Account.Instance.playerID);
		IslandPlayer player1 = IslandPlayerManager.Instance.Get(island.playerID);

		string lostShip = Translator.Instance.Translate("lostship");

		string msg = Translator.Instance.Translate("wantquitgame");



		string text = player0.nickname+" [color red]VS[/color] "+player1.nickname
				+ "\n\n" + player0.nickname + " " +  lostShip + ":" + lostShipNum[0] + "\n"
			+player1.nickname+ " "  +  lostShip+ ":" + lostShipNum[1] + "\n"
				+ msg ;

		PopPanel.Show(text,()=>{

			Screen.lockCursor = false;
			Close();
			TouchManager.Escape();
		});
		// Closing happens in the popup's confirm callback, not here.
		return false;
	}
	protected override void Fight ()
	{
		base.Fight();
		// Without map bytes, a random island layout is built.
		if(cachedBytes == null)
		{
			MapData.Instance.RandomIsland(island);
		}
		for(int i =0;i<maxShipNum;i++)
		{
			if(!Generate(0))
			{
				break;
			}
		}
		// An attacker who cannot afford even one ship loses at once.
		if(liveShips[0].Count == 0)
		{
			LackPts(0);
		}
		
		RefreshEnemy();
		
		// A delay of 0 makes the first points readout immediate.
		StartCoroutine(LaterRefreshPts(0));
	}

	bool Generate(int team,bool boolIslandDefence = false)
	{
		if(shipInfors[team].Count == 0)
			return false;
		ShipInfor si = shipInfors[team][popIndex[team]];

		if(boolIslandDefence)
		{
			if(si.pts > islandDefence - livePts[team])
			   return false;
		}
		else
		{
			// A ship spawns only if its points fit the unspent budget. With armyPts 2000 and 1500
			// already alive, a 600-point ship fails because 600 > 500, and that also ends the
			// calling spawn loop.
			if(si.pts > players[team].armyPts - livePts[team])
			{
				return false;
			}
		}
		livePts[team] += si.pts;
		Vector3 p;
		float len = MapData.Instance.visibleRect.width * MapParams.Current.blockSize;
		float offset = len / maxShipNum;
		
		// Ships take one of maxShipNum slots across the visible width. With a width of 10 blocks,
		// block size 1 and five slots, len is 10 and offset is 2, so slots 0 to 4 give x = -3, -1,
		// 1, 3, 5.
		p.x = offset + offset * totalIndex[team] - len/2f;
		totalIndex[team] ++;
		totalIndex[team] %= maxShipNum;

		p.y = BattlePrefab.Instance.defaultShipHeight;
		// Team 0 spawns 1.5 blocks beyond zMax and team 1 half a block before zMin, so the sides
		// start at opposite ends.
		if(team ==0)
		{
			p.z = (MapData.Instance.visibleRect.zMax+1.5f) * MapParams.Current.blockSize;
		}
		else
		{
			p.z = (MapData.Instance.visibleRect.zMin-0.5f) * MapParams.Current.blockSize;
		}
		
		Ship ship = Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;

		ship.LoadData(si.be);
		ship.position = p;
		BattleManager.Instance.AddShip(ship);
		liveShips[team].Add(ship);

		ship.team = (Vehicle.Team)team;
		// Every spawned ship starts AI-driven. ChangeControlShip puts EnemyAI back on a ship that
		// is released from control.
		ship.gameObject.AddComponent<EnemyAI>();
		// On death, the ship's points return to its team's budget. Island-defence losses also
		// reduce islandDefence, while player losses are sent as reduceArmy. A replacement is then
		// tried, and an emptied team ends the battle (team 0) or brings on the next defender (team
		// 1).
		ship.onDie += ()=>
		{
			lostShipNum[team]++;
			liveShips[team].Remove(ship);
			livePts[team] -= si.pts;
			if(boolIslandDefence)
			{
				islandDefence -= si.pts;
				Debug.Log("islandDefence " + islandDefence);
			}
			else
			{
				Net.TrySend(BE.New("reduceArmy",players[team].playerID)
				            .A("pts",si.pts),
				            Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
			}
			Generate(team,boolIslandDefence);

			if(liveShips[team].Count <=0)
			{
				if(team == 0)
					TeamLose(team);
                else
                    RefreshEnemy();
			}
		};

		// Ships are drawn round-robin from the fleet list: with three entries, popIndex runs 0, 1,
		// 2, 0.
		popIndex[team]++;
		
		popIndex[team] %= shipInfors[team].Count;

		// Each defender ship gets a UI marker showing the defender's avatar, attached to the
		// ship's transform.
		if(team == 1)
		{
			dfControl ui = GetComponent<dfControl>().AddPrefab(BattlePrefab.Instance.enemyAvatarPrefab);
			dfTextureSprite sprite = ui as dfTextureSprite;
			
			IslandPlayerManager.Instance.Get(players[1].playerID).AddAvatarListener(m=>
			                                                                        {
				sprite.Texture = m.mainTexture;
			});
			
			Follow3DUI follow = ui.GetComponent<Follow3DUI>();
			follow.attach = ship.trans;
			follow.autoDestory = true;
			
			ui.SendToBack();
		}
		return true;
	}



	void TeamLose(int team)
	{
		if(team == 0)
		{
			label.Text = Translator.Instance.Translate("yourshiplose");
		}
		else
		{
			label.Text = Translator.Instance.Translate("yourshipwin");
			boolWin = true;
		}
		// Both outcomes go through OnEscape, so the result is shown in the confirm popup before
		// Close reports it.
		OnEscape();
	}
	void LackPts(int team)
	{
		if(team == 0)
		{
			label.Text =  Translator.Instance.Translate("notenoughships");
		}
		else
		{
			label.Text = Translator.Instance.Translate("yourshipwin");
			boolWin = true;
		}
		OnEscape();
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.LeftArrow))
			LeftShip();
		else if(Input.GetKeyDown(KeyCode.RightArrow))
			RightShip();
	}

	void ChangeControlShip()
	{
		if(BattleManager.Instance.controlShip)
		{
			Destroy(BattleManager.Instance.controlShip.GetComponent<ShipControl>());
			BattleManager.Instance.controlShip.gameObject.AddComponent<EnemyAI>();
		}
		// An index equal to the ship count means no ship is controlled, and the camera is freed.
		if(controlIndex < liveShips[0].Count)
		{
			BattleManager.Instance.controlShip = liveShips[0][controlIndex];
		}
		else
		{
			BattleManager.Instance.controlShip = null;
			MapAnchor.Instance.ControlCamera();
		}
	}

	void RightShip()
	{
		if(liveShips[0].Count<=0)
			return;
		controlIndex--;
		if(controlIndex <0)
		{
			controlIndex = liveShips[0].Count;
		}
		ChangeControlShip();
	}

	void LeftShip()
	{
		if(liveShips[0].Count<=0)
			return;
		// Left steps forward and Right steps backward through Count + 1 positions. With 3 ships,
		// Left goes 0, 1, 2, 3 (free camera), 0.
		controlIndex ++;
		if(controlIndex > liveShips[0].Count)
		{
			controlIndex = 0;
		}
		ChangeControlShip();
	}

	IEnumerator LaterRefreshPts(float time)
	{
		yield return new WaitForSeconds(time);
		for(int i=0;i<2;i++)
		{
			// The bars show armyPts as a fraction of ArmyBase's capacity. The loop reschedules
			// itself every second until Close stops all coroutines.
			hpBars[i].FillAmount = (float)players[i].armyPts/(float)ArmyBase.GetPtsCapacity();
			ptsLabels[i].Text = players[i].armyPts.ToString();
		}
		StartCoroutine(LaterRefreshPts(1));
	}
}
