/*
 * Keeps a global registry of battle ships, both in one list and split into two team lists. Each
 * ship is dropped from both lists when its destroy event fires. Assigning the controlled ship
 * attaches a control component to it and rebuilds the skill panel for that ship.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleManager : MonoBehaviour {

	public static BattleManager Instance { get; private set;}

	public List<Ship> ships = new List<Ship>();
	public List<Ship>[] teams;

	void Awake()
	{
		Instance = this;
		enabled = false;

		teams = new List<Ship>[2];
		for(int i=0;i<2;i++) teams[i] = new List<Ship>();
	}

	public Ship controlShip{
		set{
			m_ControlShip = value;
			if(value){
				value.gameObject.AddComponent<ShipControl>();

				if(SkillUI.Instance) Destroy(SkillUI.Instance.gameObject);

				dfControl gameUI = GameUI.Instance.GetComponent<dfControl>();

				dfControl skillUI = gameUI.AddPrefab(BattlePrefab.Instance.skillUIPrefab);
				skillUI.PerformLayout();
				SkillUI.Instance.Load(value);

			}
		}//set

		get
		{
			return m_ControlShip;
		}//get
	}
	private Ship m_ControlShip;

	public void AddShip(Ship ship)
	{
		ships.Add(ship);
		// The team value cast to int must be 0 or 1, because only two team lists are created.
		teams[(int)ship.team].Add(ship);

		ship.onDestroy += ()=>{
			RemoveShip(ship);
		};
	}

	public void RemoveShip(Ship ship)
	{
		ships.Remove(ship);
		teams[(int)ship.team].Remove(ship);
	}	
}
