/*
 * Army roster screen: lists the player's army ships, lets one be previewed in ShipEditor, and
 * sends add or remove requests to the server. Open hands control to ShipEditor, whose callbacks
 * close this panel on edit and reopen it on escape. Refresh rebuilds the list whenever new player
 * data arrives, and a timed coroutine keeps the points and battery labels current.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ArmyUI : TweenPanel
{
    public dfLabel ptsLabel, rateLabel;
    public ItemListPanel itemListPanel;
    public dfSlicedSprite ptsPercentSprite;
    public dfControl addButton, removeButton;

    Ship focusShip;

    public static ArmyUI Instance { get; private set; }

    public IslandPlayer myPlayer { get; private set; }

    protected override void Start()
    {
        base.Start();
        Instance = this;

        addButton.Click += delegate
        {
            OnChooseShip();
        };

        removeButton.Click += delegate
        {
            // Open and Refresh reset the index to -1 and only a list click sets it, so the request
            // is sent only for a current selection.
            if (selectShipIndex == -1) return;
            Net.TrySend(BE.New<int>("removeArmyShip", selectShipIndex));
        };

        StartCoroutine(LaterRefreshShipPts(1));
    }

    public override void Open()
    {
        base.Open();
        selectShipIndex = -1;
        OnAddShip();
    }

    int selectShipIndex = -1;

    public void Refresh(IslandPlayer p)
    {
        myPlayer = p;

        // The selection is carried across the rebuild by name, not index, because the server's
        // list may have shifted; e.g. if "B" was at index 2 and index 0 was removed, the item "B"
        // is re-clicked below and the index becomes 1.
        string lastShipName = null ;
        if(selectShipIndex != -1)
        {

            if(selectShipIndex < p.shipInfors.Count)
            {
                lastShipName = p.shipInfors[selectShipIndex].name;
            }

            selectShipIndex = -1;
        }
        rateLabel.Text = "+" + p.islandNum.ToString() + "/s";
        itemListPanel.Clear();
        itemListPanel.onChangePage = null;
        itemListPanel.Open();
        for(int i = 0 ; i < p.shipInfors.Count; i++)
        {
            var item = p.shipInfors[i];

            dfControl panel = itemListPanel.Add(item.name, null);
            // Copies the loop variable so each click handler keeps its own index.
            int index = i ;
            panel.Click += delegate
            { 
                selectShipIndex = index;
                OnSelectArmyShip();
            };


            if(IsOpen)
            {
                // Re-selecting is skipped while the action panel is open, since OnSelectArmyShip
                // would close it.
                if (item.name == lastShipName && !ShipEditor.Instance.actionPanel.IsOpen)
                {
                    panel.DoClick();
                }
            }

        }

        RefreshPts();
    }

    void OnSelectArmyShip()
    {
        if (ShipEditor.Instance.focusShip) Destroy(ShipEditor.Instance.focusShip.gameObject);

        ShipEditor.Instance.focusShip = Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
        ShipEditor.Instance.focusShip.position = ShipEditor.Instance.shipPosition;

        // The stored ship data is compressed, so it is unpacked before loading.
        BE be = new BE(CommonUtility.UnCompress(myPlayer.shipInfors[selectShipIndex].data));
        ShipEditor.Instance.focusShip.LoadData(be);
        ShipEditor.Instance.actionPanel.Close();
    }

    void OnAddShip()
    {
        IslandWorldPanel.Instance.Close();

        ShipEditor.Instance.boolEnemy = false;
        ShipEditor.Instance.onDBClick = OnChooseShip;
        ShipEditor.Instance.fightButton.IsVisible = false;
        ShipEditor.Instance.onEdit = delegate
        {
            Close();
        };
        ShipEditor.Instance.onEscapTo = delegate
        {
            Open();
        };
        ShipEditor.Instance.shipPosition = new Vector3(0, BattlePrefab.Instance.defaultShipHeight, 0);

        ShipEditor.Instance.Open();
        MapData.Instance.Clear();
    }

    void OnChooseShip()
    {
        if (string.IsNullOrEmpty(ShipEditor.Instance.itemListPanel.focusName)) return;

        Net.TrySend(BE.New("addArmyShip").A("shipdata", ShipEditor.Instance.GetLocalShipBytes(true)).A("shipname", ShipEditor.Instance.itemListPanel.focusName));
    }

    /// <summary>
    /// Waits, refreshes, then starts a fresh copy of itself, so the labels update every time
    /// seconds for as long as it runs.
    /// </summary>
    IEnumerator LaterRefreshShipPts(float time)
    {
        yield return new WaitForSeconds(time);
        RefreshPts();

        StartCoroutine(LaterRefreshShipPts(time));
    }

    void RefreshPts()
    {
        if (myPlayer == null) return;

        IslandWorldPanel.Instance.batteryLabel.Text =
            Mathf.FloorToInt(myPlayer.battery).ToString() + "/" + ArmyBase.maxBattery;

        ptsLabel.Text = myPlayer.armyPts.ToString();
        // Fill ratio of points to capacity, e.g. 50 of 200 gives 0.25; the float cast keeps the
        // division from truncating.
        ptsPercentSprite.FillAmount = (float)myPlayer.armyPts / ArmyBase.GetPtsCapacity();
    }
}
