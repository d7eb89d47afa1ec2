/*
 * Lets the player pick a play mode, then pick a single-player map of that mode from a remote file
 * list, and then starts it. A single click stores the map's bytes and previews them. A double
 * click or the fight button plays those stored bytes, so nothing starts until an item has been
 * clicked.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayModeSelector : MonoBehaviour, EscapeHandler
{
	public dfControl fightButton;
	private RemoteFileView remoteView;
	private byte[] levelBytes;

	public static PlayModeSelector Instance { get; private set;}


	void Start()
	{
		Instance = this;
		fightButton.Click += delegate {
			Play(levelBytes);
		};
	}


	public void Show()
	{
		SPMenu.Instance.multiplayerButton.IsVisible = false;
		SPMenu.Instance.onSelect = OnSelect;
		SPMenu.Instance.Open();

		TouchManager.focusUI = this;
	}

	public bool OnEscape()
	{
        SPMenu.Instance.Close();
		// A new remote list is created for each selection, so it is destroyed both on escape and
		// when play starts.
		if(remoteView)Destroy(remoteView.gameObject);
		return true;
	}
	public void OnEscapeTo()
	{
		Show();
	}

	public void OnSelect (PlayMode playmode, bool boolSingle)
	{
		PlayMode.currentMode = playmode;

		List<string> filter = new List<string>();
		filter.Add("SPMap");
		filter.Add(playmode.mode.ToString());
		
		remoteView =  RemoteFileView.CreateInstance();
		remoteView.onClick = OnClickItem;
		remoteView.onDbClick = OnDBClickItem;
		remoteView.Show(Translator.Instance.Translate("selectmap"),filter);
		fightButton.IsVisible = true;
	}

	void OnClickItem(object details,byte[] bytes)
	{
		levelBytes = bytes;
		LevelData.Instance.LoadBytes(bytes,false);
	}
	void OnDBClickItem(object details,byte[] bytes)
	{
		Play(levelBytes);
	}

	public void Play(byte[] bytes)
	{
		// Null means no map has been clicked yet, so the list stays open.
		if(bytes == null)return;

		if(remoteView)Destroy(remoteView.gameObject);

		PlayMode.currentMode.Open(bytes);
		fightButton.IsVisible = false;
	}
}
