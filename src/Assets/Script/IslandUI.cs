/*
 * Detail panel for one island: shows its name, owner and the owner's king, and lists the island's
 * army players with avatars when the owner serves the local account's king. SetIsland sets the
 * focus and opens or closes the panel. The owner may rename the island by clicking its name, which
 * sends setIslandName to the server.
 */
using UnityEngine;
using System;

public class IslandUI : TweenPanel
{
    public dfLabel nameLabel , ownerLabel , kingLabel;
    public ItemListPanel itemListPanel;
    public dfControl islandPlayerItemPrefab;

    public static IslandUI Instance { get; private set; }

    protected override void Start()
    {
        base.Start();
        Instance = this;

        nameLabel.Click += delegate
        {
            if(focus.playerID == Account.Instance.playerID)
            {
                // The position is copied now so the rename targets this island even if focus
                // changes before the name is entered.
                var pos = focus.pos;
                NamePanel.Instance.Show(true).onEnter = (string name) =>
                {
                    Net.TrySend(BE.New("setIslandName", name ).A("pos" , pos ));
                };
            }
            else
            {
                // say can not edit other player island
                PopPanel.Show(Translator.Instance.Translate("canteditotherplayislandname") , ()=>{});
            }
        };
    }

    public IslandBase focus;

    public override void Open()
    {
        base.Open();
        selectShipIndex = -1;
    }

    public void SetIsland( IslandBase island )
    {
        focus = island;
        if(island == null)
        {
            // A null island closes the panel before Refresh is reached.
            Close();
            return;
        }
        else
        {
            Open();
        }
        Refresh();
    }

    int selectShipIndex = -1;

    public void Refresh()
    {
        if(focus == null)
        {
            Debug.Log("refresh null");
            return;
        }
        nameLabel.Text = focus.name;

        IslandPlayer player = IslandPlayerManager.Instance.Get(focus.playerID);
        ownerLabel.Text = player.nickname;

        IslandPlayer kingPlayer = IslandPlayerManager.Instance.Get(player.king);
        kingLabel.Text = kingPlayer.nickname;

        // The army list is only shown when the island owner's king matches the account's king;
        // otherwise the list panel is closed.
        if (player.king == Account.Instance.kingID)
        { 
            itemListPanel.Clear();
            itemListPanel.onChangePage = null;
            itemListPanel.Open();
            foreach (var armyPlayerID in focus.armyList)
            {
                IslandPlayer armyPlayer = IslandPlayerManager.Instance.Get(armyPlayerID);

                var item = Instantiate(islandPlayerItemPrefab) as dfControl;

                item.transform.Find("name").GetComponent<dfLabel>().Text = armyPlayer.nickname;
                // The avatar texture is set by callback rather than read directly, so it is
                // applied once the player's material is available.
                armyPlayer.AddAvatarListener(delegate (Material m)
                {
                    item.transform.Find("avatar").GetComponent<dfTextureSprite>().Texture = m.mainTexture;
                });

                itemListPanel.Add(item , null);
            }
        }
        else
        { 
            itemListPanel.Close();
        }

    }
}
