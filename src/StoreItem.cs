/*
 * Holds the sprites, the labels and the server list index for one shop entry, filled in by
 * ShopPanel.
 */
using UnityEngine;

public class StoreItem : MonoBehaviour
{
	public dfSprite costIcon;
	public dfSprite backSprite;
	public dfSprite frontSprite;
	public dfSprite awardIcon;
	public dfLabel costLabel;
	public dfLabel awardLabel;
	public int index;

	void Start()
	{
	}
}
