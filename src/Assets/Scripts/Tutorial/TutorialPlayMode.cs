/*
 * Runs the tutorial as an ordered list of step closures. Each step shows or hides guide panels and
 * arms one trigger: a UI event, a per-frame poll in updateFunc, onClickFight, onEnemyClear or
 * StyleManager.onCombine. When the trigger fires, it calls Next to run the following step. Open
 * resets progress, starts step 0 and loads the tutorial level. Fight builds the player's ship and
 * opens the designer. Enemy waves come from GenerateEnemy. If the player's ship dies, or the
 * player escapes during a wave, Retry clears the wave and reruns the step that led to it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialPlayMode : PlayMode
{
    public dfControl guid_selectweapon;
    public dfControl guid_toolbox;
    public dfControl guid_dragtoolbox;
    public dfControl fightButton;
    public dfControl retryButton;
    public dfControl guid_super;
    public dfControl guid_newweapon;
    public dfControl guid_move;
    public dfControl picPanel;
    public dfControl guid_attachtoship;
    public dfControl guid_heightdesc;
    public dfControl guid_combine;
    public dfLabel guid_tips;

    /// <summary>
    /// Assigned by each step that shows the fight button. The button's click handler calls it after
    /// handing control to mainShip and opening SkillUI.
    /// </summary>
    private System.Action onClickFight;

    public Device[] toUnlockDevices;
    public Ship mainShip;

    /// <summary>
    /// Ordered steps. Each one receives its own index, so its trigger can call Next(index + 1).
    /// </summary>
    List<System.Action<int>> steps = new List<System.Action<int>>();
    List<Device> unlockedDevices = new List<Device>();

    /// <summary>
    /// Polled every frame by Update. A step that sets it advances on the first frame it returns
    /// true.
    /// </summary>
    System.Func<bool> updateFunc;

    /// <summary>
    /// Index of the step run most recently. Next only accepts the step directly after it.
    /// </summary>
    int stepIndex;


    public static TutorialPlayMode Instance { get; private set; }
    protected override void Start()
    {
        base.Start();

        gameObject.SetActive(false);

        Instance = this;
        fightButton.Click += (dfControl control, dfMouseEventArgs mouseEvent) =>
        {
            fightButton.IsVisible = false;
            BaseDesign.Instance.Close();

            BattleManager.Instance.controlShip = Instance.mainShip;
            SkillUI.Instance.Open();
            onClickFight.Invoke();
        };

        
        // Handlers that steps add are never removed, so an earlier step's handler can fire again
        // later. Next ignores it unless index + 1 is exactly one past stepIndex.
        steps.Add((int index) => 
        {
            guid_selectweapon.IsVisible = true;
            BaseDesign.Instance.devicePanel.IsVisibleChanged += (dfControl c, bool b) =>
            {
                if (!b)
                {
                    Next(index + 1);
                }
            };
        });
        steps.Add((int index) => 
        {
            guid_selectweapon.IsVisible = false;
            picPanel.IsVisible = true;
            guid_attachtoship.IsVisible = true;

            updateFunc = () =>
            {
                return TouchManager.Instance.boolPress;
            };
        });
        steps.Add((int index) => 
        {
            picPanel.IsVisible = false;
            guid_attachtoship.IsVisible = false;
            guid_tips.IsVisible = true;
            guid_tips.Text = Translator.Instance.Translate("pressrightmousebuttontocancel");

            updateFunc = () =>
            {
                return TouchManager.Instance.boolRClick;
            };
        });

        steps.Add((int index) =>
        {
            guid_tips.Text = Translator.Instance.Translate("guide_camara_rot");

            updateFunc = () =>
            {
                return Input.GetMouseButtonUp(1);
            };
        });
        steps.Add((int index) =>
        {
            guid_tips.Text = Translator.Instance.Translate("scrollwheeltoscale");

            updateFunc = () =>
            {
                return TouchManager.Instance.Pitch != 0;
            };
        });

        steps.Add((int index) =>
        {
            guid_tips.IsVisible = false;
            guid_toolbox.IsVisible = true;

            ToolBoxUI.Instance.GetComponent<dfControl>().IsVisibleChanged += (dfControl c, bool b) =>
            {
                if (b)
                {
                    Next(index + 1);
                }
            };
        });
        steps.Add((int index) =>
        {
            guid_toolbox.IsVisible = false;
            picPanel.IsVisible = true;
            guid_dragtoolbox.IsVisible = true;

            // Advances once the top device on ToolBoxUI's current cube has a non-zero rotation.
            // The null checks keep the poll returning false until such a cube and device exist.
            updateFunc = () =>
            {
                if (ToolBoxUI.Instance.cube != null && ToolBoxUI.Instance.cube.topDevice)
                {
                    return ToolBoxUI.Instance.cube.topDevice.rotation != 0;
                }

                return false;
            };
        });
        steps.Add((int index) =>
        {
            guid_dragtoolbox.IsVisible = false;
            guid_heightdesc.IsVisible = true;
            
            ToolBoxUI.Instance.upButton.Click += (dfControl control, dfMouseEventArgs mouseEvent) =>
            {
                Next(index + 1);
            };
        });
        steps.Add((int index) => 
        {
            picPanel.IsVisible = false;
            guid_heightdesc.IsVisible = false;
            guid_move.IsVisible = false;
            guid_tips.IsVisible = false;
            
            fightButton.IsVisible = true;
            onClickFight = () => 
            {
                Next(index + 1);
            };
        });
        steps.Add((int index) => 
        {
            guid_move.IsVisible = true;
            // Wave steps arm onEnemyClear, which GenerateEnemy's death handlers call when the last
            // ship of the wave dies.
            GenerateEnemy("enemy/repair", 3);
            onEnemyClear = (int t) =>
            {
                Next(index + 1);
            };
        });
        //获得新武器
        steps.Add((int index) => 
        {
            guid_move.IsVisible = false;

            guid_newweapon.IsVisible = true;
            // Each new weapon goes into unlockedDevices, the list the designer is reopened with.
            // Device 0 is unlocked in Open, and devices 1, 2 and 3 in these steps.
            UnlockADevice(toUnlockDevices[1]);
            BaseDesign.Instance.Open(false, mainShip, unlockedDevices);
            BaseDesign.Instance.devicePanel.IsVisibleChanged += (dfControl c, bool b) =>
            {
                if (!b)
                {
                    Next(index + 1);
                }
            };

            StartCoroutine(BaseDesign.Instance.designerUI.ScrollToBottom());
        });
        steps.Add((int index) =>
        {
            guid_newweapon.IsVisible = false;
            fightButton.IsVisible = true;
            onClickFight = () =>
            {
                Next(index + 1);
            };
        });
        steps.Add((int index) => 
        {
            UnityEngine.Screen.lockCursor = true;

            guid_super.IsVisible = true;
            GenerateEnemy("enemy/minigun", 4);
            onEnemyClear = (int t) =>
            {  
                Next(index + 1);
            };        
        });
        //获得新武器
        steps.Add((int index) => 
        {
            guid_super.IsVisible = false;
            
            guid_newweapon.IsVisible = true;
            UnlockADevice(toUnlockDevices[2]);
            BaseDesign.Instance.Open(false, mainShip, unlockedDevices);
            StartCoroutine(BaseDesign.Instance.designerUI.ScrollToBottom());
            fightButton.IsVisible = true;
            onClickFight = () =>
            {
                Next(index + 1);
            };
        });
        steps.Add((int index) =>
        {
            UnityEngine.Screen.lockCursor = true;

            guid_tips.Text = Translator.Instance.Translate("torpedotodefeatshield");
            guid_tips.IsVisible = true;
            GenerateEnemy("enemy/shield", 4);
            onEnemyClear = (int t) =>
            {
                Next(index + 1);
            };
        });
        steps.Add((int index) =>
        {
            guid_tips.IsVisible = false;
            guid_newweapon.IsVisible = true;
            UnlockADevice(toUnlockDevices[3]);
            BaseDesign.Instance.Open(false, mainShip, unlockedDevices);
            StartCoroutine(BaseDesign.Instance.designerUI.ScrollToBottom());
            fightButton.IsVisible = true;
            onClickFight = () =>
            {
                Next(index + 1);
            };
        });
        steps.Add((int index) =>
        {
            guid_newweapon.IsVisible = false;

            UnityEngine.Screen.lockCursor = true;

            guid_tips.Text = Translator.Instance.Translate("aaguntodefeattorpedo");
            guid_tips.IsVisible = true;
            GenerateEnemy("enemy/torpedo", 4);
            onEnemyClear = (int t) =>
            {
                Next(index + 1);
            };
        });
        //介绍组合
        steps.Add((int index) =>
        {
            picPanel.IsVisible = true;
            guid_combine.IsVisible = true;
            guid_tips.IsVisible = false;
            // The ship is reloaded from a new ChunkData with the cell at (8, 8) set to height 1
            // and device 1 before the combine guide appears.
            var data  = new ChunkData();
            data.Set(8, 8, new ChunkData.Data() { height = 1, device = 1 });
            mainShip.LoadData(data.bytes);

            BaseDesign.Instance.Open(false, mainShip, unlockedDevices);
            StartCoroutine(BaseDesign.Instance.designerUI.ScrollToBottom());
            // Advances on the first combine reported through StyleManager.onCombine. The delegate
            // is assigned rather than added, so it replaces any earlier handler.
            StyleManager.onCombine = (SquareStyle.SqureInfor infor) =>
            {
                Next(index + 1);
            };
        });
        steps.Add((int index) =>
        {
            picPanel.IsVisible = false;
            guid_combine.IsVisible = false;
            
            fightButton.IsVisible = true;
            onClickFight = () =>
            {
                Next(index + 1);
            };
        });
        
        steps.Add((int index) =>
        {
            UnityEngine.Screen.lockCursor = true;

            guid_tips.Text = Translator.Instance.Translate("largeweaponisverypowerful");
            guid_tips.IsVisible = true;
            GenerateEnemy("enemy/minigun", 4);
            onEnemyClear = (int t) =>
            {
                Next(index + 1);
            };
        });
        //介绍boss
        steps.Add((int index) =>
        {
            guid_tips.IsVisible = false;
            guid_newweapon.IsVisible = true;
            BaseDesign.Instance.Open(false, mainShip, null);
            StartCoroutine(BaseDesign.Instance.designerUI.ScrollToBottom());
            fightButton.IsVisible = true;
            onClickFight = () =>
            {
                Next(index + 1);
            };
        });
        steps.Add((int index) =>
        {
            UnityEngine.Screen.lockCursor = true;

            guid_newweapon.IsVisible = false;
            GenerateEnemy("enemy/boss", 1);
            onEnemyClear = (int t) =>
            {
                Next(index + 1);
            };
        });
        
        steps.Add((int index) =>
        {
            guid_tips.IsVisible = false;
            // The last step leaves through OnEscape. The boss wave is cleared by this point, so
            // the call reaches base.OnEscape.
            OnEscape();
        });


    }

    /// <summary>
    /// While ships remain in npcLists[1], escaping restarts the wave through Retry and returns
    /// false instead of leaving the mode.
    /// </summary>
    public override bool OnEscape()
    {
        if (npcLists[1].Count > 0)
        {
            Retry();
            retryButton.IsVisible = false;
            return false;
        }

        return base.OnEscape();
    }

    /// <summary>
    /// Adds a device only once, so unlocking the same device again leaves the list unchanged.
    /// </summary>
    void UnlockADevice(Device d)
    {
        if (unlockedDevices.IndexOf(d) == -1)
        {
            unlockedDevices.Add(d);
        }
    }

    /// <summary>
    /// Runs step i only if it exists and is exactly one past stepIndex. Duplicate triggers, stale
    /// triggers and requests past the last step do nothing.
    /// </summary>
    void Next(int i)
    {
        if (i < steps.Count && i == stepIndex + 1)
        {
            ExeStep(i);
        }
    }

    void ExeStep(int i)
    {
        // stepIndex is updated only after the step body runs, so a Next call made synchronously
        // from inside the step is rejected.
        steps[i].Invoke(i);        
        stepIndex = i;
    }

    void Update()
    {
        // The poll is cleared before advancing so it fires only once. A step that sets no new poll
        // leaves Update idle.
        if (updateFunc != null && updateFunc.Invoke())
        {
            updateFunc = null;
            Next(stepIndex + 1);
        }
    }

    public override void Open(byte[] bytes)
    {
        // Resets all progress so that reopening starts over. Step 0 is invoked directly because
        // Next would need stepIndex to be -1.
        unlockedDevices.Clear();
        mainShip = null;
        updateFunc = null;
        stepIndex = 0;
        onClickFight = null;
        fightButton.IsVisible = false;

        steps[0].Invoke(0);
        UnlockADevice(toUnlockDevices[0]);
        // The level data given to base.Open always comes from the tutorial TextAsset in Resources
        // and replaces the argument.
        var ta = Resources.Load("tutorial") as TextAsset;
        bytes = ta.bytes;
        base.Open(bytes);
        
        ActionModeManager.Instance.mode = ActionModeType.combat;
        GameUI.Instance.Open();
    }

    protected override void Close()
    {
        base.Close();
        BaseDesign.Instance.Close();
    }

    protected override void Fight()
    {
        base.Fight();

        // The designer gets a budget of 1200 points for the tutorial ship.
        BaseDesign.Instance.designPoints = 1200;
        CreatePlayerShip();
        BaseDesign.Instance.Open(false, mainShip, unlockedDevices);
    }

    void CreatePlayerShip()
    {
        // Each player ship starts from the enemy/default layout, on the blue team, at x = 16 and
        // the default ship height.
        mainShip = GameObject.Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
        var ta = Resources.Load("enemy/default") as TextAsset;
        var be = new BE(CommonUtility.UnCompress(ta.bytes));
        mainShip.LoadData(be);
        mainShip.position = new Vector3(16, BattlePrefab.Instance.defaultShipHeight, 0);
        mainShip.team = Vehicle.Team.Blue;
        mainShip.boolMeshCollider = true;
        BattleManager.Instance.AddShip(mainShip);
        // On death a new ship takes its place and Retry restarts the current wave.
        mainShip.onDie += () =>
        {
            Debug.Log("onDie");
            CreatePlayerShip();
            Retry();
        };
    }

    void Retry()
    {
        // Destroys what is left of the wave, then reruns the step before the current one. Every
        // wave step is preceded by a step that shows the fight button and sets onClickFight. For
        // example, during wave step 9, Retry runs step 8, stepIndex becomes 8, and the next fight
        // click calls Next(9). The designer is reopened only if it is closed.
        foreach(var ship in npcLists[1])
        {
            if (ship)
                GameObject.Destroy(ship.gameObject);
        }
        npcLists[1].Clear();
        ExeStep(stepIndex - 1);
        if (!BaseDesign.Instance.IsOpen)
        {
            BaseDesign.Instance.Open(false, mainShip, unlockedDevices);
        }
    }

    public void GenerateEnemy(string name, int num)
    {
        retryButton.IsVisible = true;

        // Every copy spawns at the first entry of team 1's NPC list, raised to the default ship
        // height, and all copies share one parsed BE.
        var birth = LevelData.Instance.teamNPCList[1][0];
        var pos = birth.trans.position;
        pos.y = BattlePrefab.Instance.defaultShipHeight;
        var ta = Resources.Load(name) as TextAsset;
        var be = new BE(CommonUtility.UnCompress(ta.bytes));
        
        for (int i = 0; i < num; i++)
        {
            Ship ship = GameObject.Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
            ship.bestDistance = 0.2f;
            ship.LoadData(be);
            ship.position = pos;
            ship.team = Vehicle.Team.Red;
            ship.gameObject.AddComponent<EnemyAI>();
            BattleManager.Instance.AddShip(ship);
            // Each death removes that ship from npcLists[1]. When the list becomes empty,
            // onEnemyClear(1) runs and the retry button is hidden.
            ship.onDie += () =>
            {
                npcLists[1].Remove(ship);
                if (npcLists[1].Count == 0)
                {
                    onEnemyClear(1);
                    retryButton.IsVisible = false;
                }
            };
            npcLists[1].Add(ship);
        }
    }
}
