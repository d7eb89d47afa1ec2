/*
 * Shows the world map of islands as clickable icons on a staggered grid, and lets the player focus
 * an island or drag an army to it. Server data arrives through Add and the Refresh overloads,
 * which create or update one IslandIcon per grid position and widen IslandAnchor's range
 * rectangle; Clear resets both. Update raycasts under the pointer each frame to pick islands,
 * start army drags and send moveArmy when a drag ends on the same or an adjacent island. The
 * focusIsland setter drives the button row and IslandUI, while Open and Close show or hide the
 * icons and move camera control between IslandAnchor and MapAnchor.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

public class IslandWorldPanel : Panel,EscapeHandler
{
    public static IslandWorldPanel Instance
    {
        get;
        private set;
    }

	public int numX = 10;
    public float initDistance = 100f;
    public float randomDis = 30f;
    public IslandIcon islandPrefab;
    public Transform islandsTrans;
    public dfControl newButton;
    public dfControl mailButton;
    public dfControl leaderButton;
    public dfControl armyButton;
    public dfControl kingdomButton;
    public dfControl pvpButton;
    public dfControl newMailIcon;
    public LineRenderer armyArrow;
    public dfControl focusIcon;
    public dfControl talkButton;
    public dfControl surrenderButton;
    public dfControl editButton;
    public Material[] hpMats;
    public ArmyIcon focusArmy;
    public dfLabel helpLabel;
    public dfLabel batteryLabel;
    public dfLabel playersNumLabel;

    /// <summary>
    /// Holds one icon per grid position, because Add looks for an icon at the position before it
    /// creates one.
    /// </summary>
    List<IslandIcon> islandList = new List<IslandIcon>();
    List<Transform> armyTransList = new List<Transform>();
    bool boolFirstLoad = true;

    /// <summary>
    /// The talk, surrender and edit handlers read focusIsland when they are clicked, so they act on
    /// whichever island has focus at that moment.
    /// </summary>
    void Start ()
    {
        Instance = this;

        this.newButton.Click += (x, y) =>
        {
            Net.TrySend(BE.New("newIsland"), NetDeliveryMethod.ReliableOrdered);
        };
        this.mailButton.Click += (x, y) =>
        {
            MailPanel.Instance.Open();
        };
        this.leaderButton.Click += (x, y) =>
        {
            Net.TrySend(BE.New("getLeaderboard"), NetDeliveryMethod.ReliableOrdered);
            LeaderBoard.Instance.Open();
        };
        this.kingdomButton.Click += (x, y) =>
        {
            Net.TrySend(BE.New("getKingdom"), NetDeliveryMethod.ReliableOrdered);
            KingdomPanel.Instance.Open();
        };
        this.armyButton.Click += (x, y) =>
        {
            ArmyUI.Instance.Open();
        };
        this.talkButton.Click += (x, y) =>
        {
            TextPanel.Instance.Show().onEnter=(str) =>
            {
                Net.TrySend(BE.New("talkto", str).A("to", focusIsland.island.playerID), NetDeliveryMethod.ReliableOrdered);
            };
        };
        surrenderButton.Tooltip += " -5[sprite UI_main_oil]";
        surrenderButton.Click += (x, y) =>
        {
            PopPanel.Show(Translator.Instance.Translate("surrender"), () =>
              {
                  Net.TrySend(BE.New("surrender", focusIsland.player.king), NetDeliveryMethod.ReliableOrdered);
              });
        };
        this.editButton.Click += (x, y) =>
        {
            Net.TrySend(BE.New("editIsland", focusIsland.island.pos), NetDeliveryMethod.ReliableOrdered); 
        };
        this.pvpButton.Click += (x, y) =>
        {
            TalkPanel.Instance.ShowBox(true);
        };
        batteryLabel.Parent.Tooltip += " +" + 10 + "/Day";
        // This mask covers the Terrain and Default layers and is used by Update while no army is
        // being dragged.
        this.layerMask = 1 << LayerMask.NameToLayer("Terrain") | 1 << LayerMask.NameToLayer("Default");
        TalkPanel.Instance.OnInput+= OnInputWord;
    }
    int layerMask;
    /// <summary>
    /// Sends TalkPanel input to the server with the local nickname in front, and echoes it into the
    /// local history with the name in blue.
    /// </summary>
    private void OnInputWord(string msg)
    {
        Net.TrySend(BE.New("disscuss", Account.Instance.nickname + ":" + msg), NetDeliveryMethod.ReliableOrdered);
        TalkPanel.Instance.AddHistory("[color blue]" + Account.Instance.nickname + ":[/color]" + msg);
    }

    /// <summary>
    /// The rectangle is reset to inverted extremes, so the first Add after this sets both edges of
    /// each axis to that island's position.
    /// </summary>
    public void Clear()
    {
        foreach (var v in islandList)
        {
            Destroy(v.gameObject);
        }
        islandList.Clear();

        var tmpRect = IslandAnchor.Instance.rangeRect;

        tmpRect.yMin = float.MaxValue;
        tmpRect.xMin = float.MaxValue;
        tmpRect.yMax = float.MinValue;
        tmpRect.xMax = float.MinValue;
        IslandAnchor.Instance.rangeRect = tmpRect;
    }

    /// <summary>
    /// Does nothing while the panel is closed. If icons already exist at island.pos, the last match
    /// is reused; otherwise a new icon is created at the grid position. Either way, Initial binds
    /// the icon to the new data.
    /// </summary>
    public void Add(IslandBase island)
    {
        if (!IsOpen) return;

        Vector3 pos = this.GetPos(island.pos);

        IslandIcon ii = null;
        foreach (var item in islandList)
        {
            if (item.island.pos == island.pos)
                ii = item;
        }

        if (!ii)
        {
            ii = Instantiate(islandPrefab) as IslandIcon;
            ii.transform.position = pos;
            ii.transform.parent = islandsTrans;
            islandList.Add(ii);

            // The rect's y axis tracks world z. Example after Clear: adding an island at (86.6, 0,
            // -150) gives x 86.6..86.6 and y -150..-150; a later island at (0, 0, 0) widens this
            // to x 0..86.6 and y -150..0.
            var tmpRect=IslandAnchor.Instance.rangeRect;

            tmpRect.xMin = Mathf.Min(tmpRect.xMin, pos.x);
            tmpRect.xMax = Mathf.Max(tmpRect.xMax, pos.x);
            tmpRect.yMin = Mathf.Min(tmpRect.yMin, pos.z);
            tmpRect.yMax = Mathf.Max(tmpRect.yMax, pos.z);
 
            IslandAnchor.Instance.rangeRect = tmpRect;
  
        }
        ii.Initial(island);   
    }

    /// <summary>
    /// Columns are initDistance*0.8660254 apart along x, rows are initDistance apart along negative
    /// z, and odd columns shift half a row toward +z. Example with initDistance 100 and p=(1,2):
    /// x=86.60254, z=-200+50=-150. A negative odd x leaves a remainder of -1, which is non-zero, so
    /// that column is shifted too.
    /// </summary>
    public Vector3 GetPos(Vector2Int p)
    {
        var pos = new Vector3(p.x * initDistance * 0.8660254f, 0, -p.z * initDistance);
        if (p.x % 2 != 0)
            pos.z += initDistance / 2;
        return pos;
    }

    /// <summary>
    /// Searches linearly by position and returns the object held by the icon, or null when no icon
    /// has that position.
    /// </summary>
    public IslandBase Get(Vector2Int pos)
    {
        foreach (var item in islandList)
        {
            if (item.island.pos == pos)
                return item.island;
        }
        return null;
    }

    /// <summary>
    /// Redraws every icon, passes the focused island to IslandUI again, then destroys and forgets
    /// every transform in armyTransList.
    /// </summary>
    public void Refresh()
    {
        foreach (var item in islandList)
        {
            item.Refresh();

            if (item == focusIsland)
                IslandUI.Instance.SetIsland(focusIsland.island);
        }

        foreach (var item in armyTransList)
        {
            Destroy(item.gameObject);
        }
        armyTransList.Clear();
    }

    /// <summary>
    /// The icon's data is swapped before the focus check. So when this icon has focus,
    /// focusIsland.island already refers to island and the reference comparison holds.
    /// </summary>
    public void Refresh(IslandBase island)
    {
        foreach (var item in islandList)
        {
            if (item.island.pos == island.pos)
            {
                item.island = island;
                item.Refresh();
                if (focusIsland && island == focusIsland.island && IslandUI.Instance.IsOpen)
                {
                    IslandUI.Instance.SetIsland(island);
                }
                return;
            }
        }
        Debug.LogError("无法找到island:" + island.pos);
    }

    IslandIcon mFocusIsland;

    /// <summary>
    /// Null hides the focus marker, clears IslandUI and shows the colour tips. A non-null icon
    /// shows surrender only when the island's player has a different king than the local kingdom,
    /// and talk only when another player owns it. It also asks the server for fresh island data.
    /// </summary>
    public IslandIcon focusIsland
    {
        get
        {
            return mFocusIsland;
        }
        private set
        {
            mFocusIsland = value;
            if (value == null)
            {
                this.focusIcon.IsVisible = false;
                IslandUI.Instance.SetIsland(null);
                this.helpLabel.Text =  Translator.Instance.Translate("islandcolortips");
            }
            else
            {
                bool isMyIsland = value.island.playerID == Account.Instance.playerID;
                bool isEnemyIsland = value.player.king != Account.Instance.kingID;
                focusIcon.IsVisible = true;
                surrenderButton.IsVisible = isEnemyIsland;
                talkButton.IsVisible = !isMyIsland;
                editButton.IsVisible = true;
                Net.TrySend(BE.New("getIsland", value.island.pos), NetDeliveryMethod.ReliableOrdered);
                IslandUI.Instance.SetIsland(value.island);
                this.helpLabel.Text = string.Empty;
            }
        }
    }

    /// <summary>
    /// If the local fleet has no ships, it opens the army panel and stays on this map. Otherwise it
    /// closes the island UI and this panel, then opens play mode on the target.
    /// </summary>
    public void Attack(IslandBase toIsland, byte[] mapData)
    {
        if(ArmyUI.Instance.myPlayer.shipInfors.Count==0)
        {
            ArmyUI.Instance.Open();
            return;
        }
        IslandUI.Instance.Close();
        this.Close();
        IslandPlayMode.Instance.Open(toIsland, mapData);
    }

    /// <summary>
    /// Asks the server for the world, clears focus and map data, and reactivates the icons that
    /// Close deactivated.
    /// </summary>
    public override void Open()
    {
        base.Open();
        TouchManager.focusUI = this;
        Net.TrySend(BE.New("getWorld"), NetDeliveryMethod.ReliableOrdered);
        focusIsland = null;
        ArmyUI.Instance.Close();
        MapData.Instance.Clear();
		IslandAnchor.Instance.ControlCamera(true);
        this.helpLabel.Text =  Translator.Instance.Translate("islandcolortips");

        TalkPanel.Instance.Open();
        foreach (var item in islandList)
        {
            item.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Icons are deactivated, not destroyed, so reopening the panel reuses them until Clear.
    /// </summary>
    public override void Close()
    {
        base.Close();
        foreach (var item in islandList)
        {
            item.gameObject.SetActive(false);
        }

        MapAnchor.Instance.ControlCamera();
        TalkPanel.Instance.Close();
	    IslandAnchor.Instance.ControlCamera(false);
    }

    public bool OnEscape()
    {
        this.Close();
        this.focusIsland = null;
        return true;
    }

    public void OnEscapeTo()
    {
		this.Open ();
    }

    /// <summary>
    /// True while the panel is open and the pointer is over no GUI control, or only a
    /// non-interactive one, so clicks on buttons don't reach world picking.
    /// </summary>
    bool MouseOver
    {
        get 
        {
            return IsOpen
            && (dfInputManager.ControlUnderMouse == null ||
            !dfInputManager.ControlUnderMouse.IsInteractive);
        }
    }

    void OnClickBackground()
    {
        focusIsland = null;

	}

    void Update()
    { 
        IslandIcon icon = null;
        RaycastHit hit = new RaycastHit();

        // While an army is dragged, only terrain is hit, so the drop point comes from the ground;
        // otherwise the Default layer is included so icons can be picked.
        var layer = focusArmy == null ? this.layerMask : 1<<SPhyxManager.Instance.terrainLayer;
        if (MouseOver && RaycastManager.Instance.GetFront(layer, out hit))
        {
            // A press on a collider whose parent holds an ArmyIcon starts a drag and locks
            // IslandAnchor movement. Otherwise the IslandIcon is looked up on the collider, then
            // on its parents.
            var tmpArmy = hit.collider.transform.parent.GetComponent<ArmyIcon>();
            if (tmpArmy && TouchManager.Instance.boolPress)
            {
                focusArmy = tmpArmy;
                IslandAnchor.Instance.boolLockMove = true;
            }
            else
            {
                icon = hit.collider.GetComponent<IslandIcon>();
                if (icon == null) icon = hit.collider.GetComponentInParent<IslandIcon>();
            }
        }

        if (TouchManager.Instance.boolClick && icon != null)
        {   
            focusArmy = null;
            focusIsland = icon;
        }

        // A press that hits no island, with the pointer off interactive UI, clears the focus.
        if (TouchManager.Instance.boolPress && icon == null)
        {  
            if (MouseOver)
            {
                this.OnClickBackground();
            }
        }

        // Projects the focused island to the screen, converts that to GUI coordinates, flips y and
        // subtracts the parent's absolute position, so the marker's relative Position sits over
        // the island.
        if(focusIsland!=null)
        {
            var tmpVec= this.focusIcon.GetManager().ScreenToGui(ShipCamera.Instance.cam.WorldToScreenPoint(focusIsland.transform.position));
            tmpVec.y = -tmpVec.y;
            var parentPos = this.focusIcon.Parent.GetAbsolutePosition();
            this.focusIcon.Position = tmpVec-new Vector2(parentPos.x, -parentPos.y);
        }

        // Only the local player's own army moves, and only to its own island or an adjacent one.
        // The else-if belongs to the inner boolHold check, so both the lift and the drop need that
        // adjacency.
        if (focusArmy && focusArmy.player.playerID == Account.Instance.playerID && icon)
        {
            if (focusArmy.island == icon.island || IsNear(focusArmy.island, icon.island))
            if (TouchManager.Instance.boolHold)
            {
                focusArmy.transform.position = hit.point + Vector3.up * 3;
            }
            else if(TouchManager.Instance.boolRelease)
            {
                    focusArmy.transform.position = hit.point;
                // A drop on another island asks the server to move the army there; a drop on its
                // own island only repositions it locally.
                if (icon.island != focusArmy.island)
                {
                    Net.TrySend(BE.New("moveArmy", icon.island.pos), NetDeliveryMethod.ReliableOrdered);
                }
                }
        }

        // Any release ends the drag and unlocks IslandAnchor, whether or not the drop was
        // accepted.
        if (TouchManager.Instance.boolRelease)
        {
            focusArmy = null;
            IslandAnchor.Instance.boolLockMove = false;
        }
	}
    /// <summary>
    /// Checks the six neighbours of a, with offsets picked by the parity of a's column to match
    /// GetPos. Example: a=(2,3) checks (1,3), (2,2), (3,3), (3,4), (2,4) and (1,4). The match is by
    /// reference, so b must be the object Get returns.
    /// </summary>
    bool IsNear(IslandBase a, IslandBase b)
    {
        Vector2Int[] ps;
        if (a.pos.x % 2 == 0)
        {
            ps = new Vector2Int[] { new Vector2Int(-1, 0), new Vector2Int(0, -1), new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(0, 1)
            , new Vector2Int(-1, 1)};
        }
        else
        {
            ps = new Vector2Int[] { new Vector2Int(-1, -1), new Vector2Int(0, -1), new Vector2Int(1, -1), new Vector2Int(1, 0), new Vector2Int(0, 1)
            , new Vector2Int(-1, 0)};
        }
        foreach (var item in ps)
        {
           var t= this.Get(item + a.pos);
            if (t == null) continue;
            if (t == b) return true;
        }
        return false;
    }
}
