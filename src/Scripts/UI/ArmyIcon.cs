/*
 * Draws an island player's army marker: a name, an avatar, a colored health bar and a bar filled
 * by army points. For the local player, it also adds a glow child and moves the island camera
 * anchor onto the marker.
 */
using UnityEngine;
using System.Collections;

public class ArmyIcon : MonoBehaviour {

	public Renderer avatar;
	public Renderer hpBar;
	public Renderer hpBack;
	public Transform percentSprite;
	public IslandPlayer player;
	public IslandBase island;
	public TextMesh nameLabel;

	public Transform glowPrefab;

	void Start () {

		if (player.playerID == Account.Instance.playerID) {
			Transform t = Instantiate(glowPrefab) as Transform;
			t.position = transform.position + Vector3.up;
			t.parent = transform;

			IslandAnchor.Instance.transform.position = transform.position;
		}

		nameLabel.text = player.nickname;

		player.AddAvatarListener((m)=>{ if(avatar != null) avatar.material = m;});

		// Materials come in back/bar pairs: 0–1 for the local player, 2–3 for players under the
		// account's king, and 4–5 for everyone else.
		if(player.playerID == Account.Instance.playerID)
		{
			hpBack.sharedMaterial = IslandWorldPanel.Instance.hpMats[0];
			hpBar.sharedMaterial = IslandWorldPanel.Instance.hpMats[1];
		}
		else if(player.king == Account.Instance.kingID)
		{
			hpBack.sharedMaterial = IslandWorldPanel.Instance.hpMats[2];
			hpBar.sharedMaterial = IslandWorldPanel.Instance.hpMats[3];
		}
		else
		{
			hpBack.sharedMaterial = IslandWorldPanel.Instance.hpMats[4];
			hpBar.sharedMaterial = IslandWorldPanel.Instance.hpMats[5];
		}

		RefreshPts();

		StartCoroutine(LaterRefreshShipPts(1));
	}

	/// <summary>
	/// Refreshes after the delay and then restarts itself, so the points bar updates every time
	/// seconds.
	/// </summary>
	IEnumerator LaterRefreshShipPts(float time)
	{
		yield return new WaitForSeconds(time);
		RefreshPts();
		StartCoroutine(LaterRefreshShipPts(time));
	}

	void RefreshPts()
	{
		int nowPts = player.armyPts;
		float ratio = (float)nowPts / ArmyBase.GetPtsCapacity();
		percentSprite.localScale = new Vector3(ratio,1,1);
		// Shifting by half the empty share keeps the left edge of a unit-wide sprite fixed. For
		// example, ratio 0.4 gives scale 0.4 and x -0.3.
		percentSprite.localPosition = new Vector3(-(1-ratio)/2,0,-0.1f);
	}
}
