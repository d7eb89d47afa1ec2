/*
 * Leaderboard pop-up listing players in the order they are added, with rank, nickname, island
 * count and avatar on each row; tapping the panel's own background closes it.
 */
using System.Collections.Generic;
using UnityEngine;


public class LeaderBoard : Panel, EscapeHandler {
    public static LeaderBoard Instance { get; private set; }

    public GameObject leaderInforPrefab;
    public dfControl scrollPanel;

    protected List<IslandPlayer> infors = new List<IslandPlayer>();

	// Use this for initialization
	void Start ()
	{
	    Instance = this;
	}

    dfControl Add(IslandPlayer p, int index)
    {
        dfControl d = scrollPanel.AddPrefab(leaderInforPrefab);
        // Ranks are shown 1-based, so the first player added gets "1".
        d.transform.Find("index").GetComponent<dfLabel>().Text = (index + 1).ToString();
        d.transform.Find("name").GetComponent<dfLabel>().Text = p.nickname;
        d.transform.Find("num").GetComponent<dfLabel>().Text = p.islandNum.ToString();
        // The avatar is filled in through the listener whenever the player's avatar material
        // becomes available.
        p.AddAvatarListener(m =>
                                d.transform.Find("avatar").GetComponent<dfTextureSprite>().Texture = m.mainTexture
            );

        d.ZOrder = index;
        return d;
    }

    public void Add(IslandPlayer p)
    {
        infors.Add(p);
        // The new player's index is its position in infors, so ranks follow the order of
        // insertion.
        Add(p, infors.Count - 1);
    }

    public bool OnEscape()
    {
        Close();
        return true;
    }

    public void OnEscapeTo()
    {
    }

    public override void Open()
    {
        base.Open();
        TouchManager.popUI = this;
    }

    public override void Close()
    {
        base.Close();
        TouchManager.popUI = null;
    }

    public void Clear()
    {
        foreach (Transform item in scrollPanel.transform)
        {
            Destroy(item.gameObject);
        }
        infors.Clear();
    }


    void Update()
    {
        // Only a press on the panel control itself, not on a row inside it, closes the board.
        if (TouchManager.Instance.boolPress&&GetComponent<dfControl>() == dfInputManager.ControlUnderMouse)
        {
            Close();
        }
    }
}
