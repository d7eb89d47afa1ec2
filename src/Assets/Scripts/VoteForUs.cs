/*
 * Clicking this control opens the Steam overlay dialog named "OfficialGameGroup".
 */
using UnityEngine;
using Steamworks;

public class VoteForUs : MonoBehaviour {
    
	// Use this for initialization
	void Start () {
        GetComponent<dfControl>().Click += (param1, param2) =>
        {
			SteamFriends.ActivateGameOverlay("OfficialGameGroup");
        };
	}
}
