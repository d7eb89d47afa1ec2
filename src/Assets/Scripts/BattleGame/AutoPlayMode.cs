/*
 * A game mode in which the player chooses an enemy ship design from a remote list and then watches
 * AI-controlled fleets fight. A single click decompresses the chosen design and previews it; a
 * double click opens the ship editor for the player's own ship. Fight spawns a ship at each team
 * birth point: team 0 comes from the editor and team 1 from the stored enemy bytes. Every ship
 * gets EnemyAI and counts toward its team. A death lowers that team's count, and the last death
 * decides win or loss.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

public class AutoPlayMode : PlayMode
{
    public static AutoPlayMode Instance
    {
        get;
        private set;
    }

    public dfLabel label;

    private Ship tmpEnemyShip;

    private byte[] enemyBytes;

    protected override void Start()
    {
        base.Start();
        Instance = this;
    }

    public override void Open(byte[] bytes)
    {
        base.Open(bytes);
        // Clears both team counts, because Fight only ever increments them.
        for (int i = 0; i < 2; i++)
        {
            shipNums[i] = 0;
        }
        ShowEnemyList();
    }
    protected override void Close()
    {
        base.Close();
        if (remoteView)
            Destroy(remoteView.gameObject);
    }

    private RemoteFileView remoteView;

    private void ShowEnemyList()
    {
        MapData.Instance.Clear();
        List<string> itemTypeList = new List<string>();
        itemTypeList.Add("ship");
        remoteView = RemoteFileView.CreateInstance();
        remoteView.onClick = OnClickItem;
        remoteView.onDbClick = OnDBClickItem;
        remoteView.Show(Translator.Instance.Translate("selectenemy"), itemTypeList);
        // Escaping from the list rebuilds it, and closing it destroys the preview ship.
        remoteView.onEspaceTo = () =>
        {
            ShowEnemyList();
        };

        remoteView.onClose = () =>
        {
            if (tmpEnemyShip)
            {
                Destroy(tmpEnemyShip.gameObject);
            }
        };
    }

    /// <summary>
    /// Number of living ships per team, indexed by team number.
    /// </summary>
    int[] shipNums = new int[2];
    protected override void Fight()
    {
        base.Fight();

        for (int k = 0; k < 2; k++)
        {
            foreach (PlayerBirth pb in LevelData.Instance.teamPlayerList[k])
            {
                Vector3 pos = pb.trans.position;
                pos.y = BattlePrefab.Instance.defaultShipHeight;
                Ship ship = null;
                if (k == 0)
                {
                    ship = ShipEditor.Instance.LoadBattleShip(pos);
                }
                else
                {
                    ship = Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
                    // enemyBytes holds the design from the last single click, so a selection must
                    // be made before team 1 can spawn.
                    ship.LoadData(new BE(enemyBytes));
                    ship.position = pos;
                    BattleManager.Instance.AddShip(ship);
                }

                ship.team = (Vehicle.Team)k;

                ship.gameObject.AddComponent<EnemyAI>();
                // The loop variable is shared by all closures, so each ship captures its own copy
                // of the team index.
                int team = k;
                ship.onDie += () =>
                {
                    shipNums[team]--;
                    if (shipNums[team] <= 0)
                    {
                        // When a team reaches zero ships, team 0 means a loss and any other team
                        // means a win.
                        TeamLose(team);
                    }
                    else
                    {
                        RefreshLabel();
                    }

                };
                shipNums[k]++;
            }
        }

        RefreshLabel();
    }

    private void TeamLose(int team)
    {
        if (team == 0)
        {
            label.Text = Translator.Instance.Translate("yourshiplose");
            Lose();
        }
        else
        {
            label.Text = Translator.Instance.Translate("yourshipwin");
            Win();
        }
    }

    private void RefreshLabel()
    {
        label.Text = shipNums[0] + " vs " + shipNums[1];
    }

    void OnClickItem(object details, byte[] bytes)
    {
        bytes = CommonUtility.UnCompress(bytes);
        enemyBytes = bytes;
        // The preview ship is created once and reloaded on every later click.
        if (!tmpEnemyShip)
        {
            tmpEnemyShip = Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
        }
        tmpEnemyShip.LoadData(new BE(bytes));
        tmpEnemyShip.position = new Vector3(0, BattlePrefab.Instance.defaultShipHeight, 0);
    }

    void OnDBClickItem(object details, byte[] bytes)
    {
        if (remoteView)
            Destroy(remoteView.gameObject);
        MapData.Instance.Clear();
        ShipEditor.Instance.boolEnemy = false;
        ShipEditor.Instance.onPlay = () =>
        {
            TouchManager.PopEscapse();
            TouchManager.PopEscapse();
            TouchManager.focusUI = this;
            ActionModeManager.Instance.mode = ActionModeType.combat;
            GameUI.Instance.Open();
        };
        ShipEditor.Instance.onDBClick = ShipEditor.Instance.OnEdit;
        ShipEditor.Instance.fightButton.IsVisible = true;
        ShipEditor.Instance.shipPosition = new Vector3(0, BattlePrefab.Instance.defaultShipHeight, 0);
        ShipEditor.Instance.Open();
    }
}
