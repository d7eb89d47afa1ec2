/*
 * Opening the shop asks the server for its stock. Load then rebuilds one StoreItem for each child
 * of the reply, setting its cost, award and icon, and clicking an item sends a buy request with
 * its index. Closing the shop reopens the home menu.
 */
using UnityEngine;
using Lidgren.Network;
using System.Collections.Generic;

public class ShopPanel : Panel
{
	public static ShopPanel Instance { get; private set;} 
	public StoreItem storeItemPrefab;
	public dfScrollPanel scrollPanel;
	public dfControl returnButton;

	private Dictionary<string, string> nameToSprite = new Dictionary<string, string>();
	private List<StoreItem> items = new List<StoreItem>();

	void Awake()
	{
        Instance = this;
		// Maps cost and award type names from the server to sprite names; a type missing here
		// throws in Load.
		nameToSprite["goldNum"] = "shop_coins_01";
		nameToSprite["diamondNum"] = "shop_diamonds_01";
		nameToSprite["Money"] = "UI_star_02";
		nameToSprite["shipCapacity"] = "shop_icon_kg02";
		nameToSprite["homeDeviceCapacity"] = "shop_icon_kg02";
		nameToSprite["homeCubeCapacity"] = "shop_icon_kg01";
	}

	void Start()
	{
		returnButton.Click += (arg1, arg2) => 
		{
			Close();
		};
	}

	public void Load(BE be)
	{
		foreach(var it in items)
			Destroy(it.gameObject);
		items.Clear();
		var sonNum = be.GetSonNum();
		for(int i = 0 ; i < sonNum ; ++i)
		{
			be.GetSon(i);
			
			var storeItem = Instantiate(storeItemPrefab) as StoreItem;

			{
				var costType = "";
				var costValue = 0;
				be.ReadSon("costType", ref costType);
				storeItem.costIcon.SpriteName = nameToSprite[costType];
				be.ReadSon("costValue", ref costValue);
				storeItem.costLabel.Text = costValue.ToString();
			}
			{
				var awardType = "";
				var awardValue = 0;
				be.ReadSon("awardType", ref awardType);
				storeItem.awardIcon.SpriteName = nameToSprite[awardType];
				be.ReadSon("awardValue", ref awardValue);
				storeItem.awardLabel.Text = awardValue.ToString();
			}
			{
				var icon = "";
				be.ReadSon("icon", ref icon);
				storeItem.frontSprite.SpriteName = icon;
			}
			storeItem.index = i;
			storeItem.transform.parent = scrollPanel.transform;
			items.Add(storeItem);
			storeItem.GetComponent<dfControl>().Click += (c, e) =>
			{
				// Ignores the click when TouchManager reports a drag.
				if(TouchManager.Instance.boolDraged)
					return;
				var si = c.GetComponent<StoreItem>();
				// The index is the item's position in the server's list, so the buy request refers
				// to that order.
				Net.TrySend(BE.New("buy").A("index", si.index),  NetDeliveryMethod.ReliableOrdered);
			};
				
			be.ToParent();
		}
		// ZOrder is set after every item is parented, so display order matches the server's list.
		for(int i = 0 ; i < items.Count ; ++i)
			items[i].GetComponent<dfControl>().ZOrder = i;
	}

	public override void Open()
	{
		base.Open();
		Net.TrySend(BE.New("getShop"),  NetDeliveryMethod.ReliableOrdered);
	}

	public override void Close()
	{
		base.Close();
		HomeMenu.Instance.Open();
	}
}
