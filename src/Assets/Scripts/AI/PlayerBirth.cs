/*
 * Player spawn marker, registered in the designer only when the current mode enables player birth
 * for its team.
 */
using UnityEngine;

public class PlayerBirth : Device {
	public Vehicle.Team team;
	
	public override void Register (DesignerUI d)
	{
		if(PlayMode.currentMode.boolPlayerBirth[(int) team])
			base.Register (d);
	}
}
