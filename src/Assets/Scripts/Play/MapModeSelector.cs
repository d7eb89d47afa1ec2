/*
 * Opens the shared mode menu for map editing, with the multiplayer option shown, and passes the
 * picked mode to the map editor. Show must run first because it installs the selection callback.
 */
using UnityEngine;

public class MapModeSelector : MonoBehaviour, EscapeHandler 
{
	public static MapModeSelector Instance { get; private set;}

	void Start()
	{
		Instance = this;
	}



	public void Show()
	{
		SPMenu.Instance.multiplayerButton.IsVisible = true;
		SPMenu.Instance.onSelect = OnSelect;
		SPMenu.Instance.Open();
		
		TouchManager.focusUI = this;
	}
	
	public bool OnEscape()
	{
		SPMenu.Instance.Close();
		return true;
	}
	public void OnEscapeTo()
	{
		Show();
	}

	void OnSelect (PlayMode playmode, bool boolSingle)
	{
		PlayMode.currentMode = playmode;
		MapEditor.Instance.boolSingle = boolSingle;
		// A single-player ShipBattle pick, for example, gives the tags SPMap and ShipBattle and
		// the folder spmap/ShipBattle.
		MapEditor.Instance.tags = new []{boolSingle?"SPMap":"MPMap",playmode.mode.ToString()};
		MapEditor.Instance.folder = (boolSingle?"spmap/":"mpmap/")+ playmode.mode.ToString();
		MapEditor.Instance.Open();
	}
}
