/*
 * Runs a defence mode. Open gives the base designer 5000 points and ties every core device's death
 * to Lose, Fight starts enemy wave 1, and each cleared enemy wave immediately starts the next.
 */
using UnityEngine;
using System.Collections.Generic;

public class TowerDefencePlayMode : PlayMode {

	public static TowerDefencePlayMode Instance { get; private set;}
	
	protected override void Start ()
	{
		base.Start ();
		Instance = this;
	}


    public override void Open(byte[] bytes)
    {
        base.Open(bytes);
		ActionModeManager.Instance.mode = ActionModeType.combat;
		GameUI.Instance.Open();
		BaseDesign.Instance.designPoints = 5000;
		BaseDesign.Instance.Open(true,null);
		
		List<Device> devs = MapData.Instance.GetAllDevices();
		
		foreach(Device dev in devs)
		{
			CoreDevice core = dev as CoreDevice;
			// Only core devices end the game when they die; other devices are not hooked.
			if(core)
				core.body.onDie += OnCoreDie;
		}
    }

	protected override void OnEnemyClear(int team)
	{
		base.OnEnemyClear (team);
		// The next wave follows at once, with no pause or design phase between waves.
		if(team ==1)
			GenerateNPCs(1);
	}
	protected override void Close()
	{
		base.Close();
		BaseDesign.Instance.Close();
	}
	void OnCoreDie(Target t)
	{
		Lose();
	}
	protected override void Fight ()
	{
		base.Fight();
		GenerateNPCs(1);
	}
}
