/*
 * Two-team PvP scoreboard in which each team has its own join button, row prefab, scroll list and
 * player counter, all indexed by team 0 or 1. Tab opens the board during a PvP game, but closes it
 * only once the local player exists.
 */
using UnityEngine;

public class TeamPanel : Panel {
    public static TeamPanel Instance { get; private set; }

    public Transform[] playerInforPrefab;
    public dfControl[] joinButton;
    public Transform[] scrolls;
    public dfLabel[] playerNumLabel;
    public dfLabel tipsLabel;

    private int[] playerNum = new int[2];

    // Use this for initialization
    void Awake()
    {
        // A second instance logs an error and then replaces the first.
        if (Instance)
        {
            Debug.LogError("TeamPanel");
        }
        Instance = this;
    }

    public override void Open()
    {
        base.Open();
        Screen.lockCursor = false;
    }

    void Start()
    {
        for (int i = 0; i < 2; ++i)
        {
            // Copying i into team gives each button its own captured value, since the loop
            // variable itself is shared across iterations.
            byte team = (byte)i;
            joinButton[i].Click += delegate { OnClickJoin(team); };
        }
    }

    void OnClickJoin(int t)
    {
        PvPGame.Instance.JoinTeam((byte)t);
    }

    public override void Close()
    {
        base.Close();
        if (ShipControl.Instance)
        {
            Screen.lockCursor = true;
        }
    }

    void Update()
    {
        if (PvPGame.Instance.enabled && Input.GetKeyDown(KeyCode.Tab))
        {
            if (!GetComponent<dfControl>().IsVisible)
            {
                Open();
            }
            else if (PvPGame.Instance.localPlayer != null)
            {
                Close();
            }
        }
    }

    public void Clear()
    {
        for (int i = 0; i < 2; ++i)
        {
            playerNum[i] = 0;
            playerNumLabel[i].Text = "0";
            foreach (Transform item in scrolls[i])
            {
                Destroy(item.gameObject);
            }
        }
    }

    public void AddPlayer(PvPPlayer p)
    {
        // p.team picks the prefab, scroll list and counter, so it must be 0 or 1.
        Transform t = Instantiate(playerInforPrefab[p.team]) as Transform;
        t.parent = scrolls[p.team];
        t.Find("avatar").GetComponent<dfTextureSprite>().Texture = p.avatarTex;
        t.Find("name").GetComponent<dfRichTextLabel>().Text = p.nickName;
        t.Find("kill").GetComponent<dfRichTextLabel>().Text = p.kill.ToString();
        t.Find("die").GetComponent<dfRichTextLabel>().Text = p.die.ToString();
        // The counter only grows here; Clear resets it and its label to 0.
        playerNum[p.team]++;
        playerNumLabel[p.team].Text = playerNum[p.team].ToString();
    }
}
