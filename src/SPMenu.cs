/*
 * Menu whose buttons each pass a play mode singleton to onSelect and then close the menu;
 * multiplayer reports false for single-player, the others true. Opening the menu also refreshes
 * home data.
 */
using UnityEngine;
using Lidgren.Network;
public class SPMenu : TweenPanel
{
	public System.Action<PlayMode, bool> onSelect;

	public static SPMenu Instance { get; private set;} 

	public dfControl shipBattleButton;
	public dfControl towerDefenceButton;
	public dfControl baseDefenceButton;
	public dfControl islandLootButton;
	public dfControl autoFightButton;
	public dfControl multiplayerButton;

	
	protected override void Start()
	{
		base.Start();
        // Instance is assigned in Start, so it stays null until this panel's Start has run.
        Instance = this;
		shipBattleButton.Click += (arg1, arg2) => 
		{
			Select(ShipBattlePlayMode.Instance);
		};
		
		towerDefenceButton.Click += (arg1, arg2) =>
		{
			Select(TowerDefencePlayMode.Instance);
		};
		
		autoFightButton.Click += (arg1, arg2) =>
		{
			Select(AutoPlayMode.Instance);
		};
		
		multiplayerButton.Click += (arg1, arg2) =>
		{
			Select(MultiPlayMode.Instance, false);
		};
	}

	void Select(PlayMode playmode, bool boolSingle = true)
	{
		onSelect.Invoke(playmode, boolSingle);
		Close();
	}
	
	public override void Open()
	{
		base.Open();
		HomeData.Instance.Refresh();
	}
}
