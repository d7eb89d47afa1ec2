/*
 * Registers a handler with the shared NetMsgHandler for each named server message. Each handler
 * reads a BE tree and pushes the values into the game's singletons and panels. Child nodes are
 * visited by pairing GetSon(i) with ToParent(), so the cursor is back on the parent before the
 * next index. Player records from "playersInfor", "leaderBoard" and "kingdomMember" all go through
 * ReadPlayer.
 */
using UnityEngine;
using Lidgren.Network;

public class PlayerMsgHandler : MonoBehaviour
{
    void Awake()
    {
        NetMsgHandler nmh = NetMsgHandler.Instance;
        nmh.AddHandler("message", _message);
        nmh.AddHandler("popmsg", _popmsg);
        // The server asks for this client's identity. The reply is a "register" message with the
        // nickname as its value and the avatar file bytes as a child.
        nmh.AddHandler("getPlayerInfor", _getPlayerInfor);
        nmh.AddHandler("playersInfor", _playersInfor);
        nmh.AddHandler("mail", _mail);
        nmh.AddHandler("leaderBoard", _leaderBoard);
        nmh.AddHandler("kingdomMember", _kingdomMember);
        nmh.AddHandler("disscuss", _disscuss);
        nmh.AddHandler("avatar", _avatar);
        nmh.AddHandler("shop", _shop);
        nmh.AddHandler("bank", _bank);
    }

    void Start()
    {
    }

    void _message(BE be)
    {
        string msg;
        be.Read(out msg);
        Debug.LogWarning("Server Say:" + msg);
    }

    void _popmsg(BE be)
    {
        string msg;
        be.Read(out msg);
        PopPanel.Show(Translator.Instance.Translate(msg), () =>
        {
        });
    }

    void _getPlayerInfor(BE be)
    {
        Debug.Log("_getPlayerInfor");
        BE msg = BE.New("register", Account.Instance.nickname).A("avatar", AvatarPanel.Instance.GetFileBytes());
        Net.TrySend(msg, NetDeliveryMethod.ReliableOrdered);
    }

    static System.Action taskAfterLogin;
    void _playersInfor(BE be)
    {
        // Each child node is one player record. The world panel is refreshed once, after all
        // records are read.
        for (int i = 0, imax = be.GetSonNum(); i < imax; i++)
        {
            be.GetSon(i);
            ReadPlayer(be);
            be.ToParent();
        }
        IslandWorldPanel.Instance.Refresh();
    }

    IslandPlayer ReadPlayer(BE be)
    {
        int playerID;
        be.Read(out playerID);
        // The player entry comes from IslandPlayerManager.Add with the ID read as the record's
        // value. The named fields are then read into it.
        IslandPlayer player = IslandPlayerManager.Instance.Add(playerID);
        be.ReadSon("nickname", ref player.nickname);
        be.ReadSon("king", ref player.king);
        be.ReadSon("islandNum", ref player.islandNum);
        int armyPts = 0;
        be.ReadSon("armyPts", ref armyPts);
        player.armyPts = armyPts;
        // The loop and the ToParent() after it assume FindNode leaves the cursor on the "army"
        // node. That extra step returns to the player node before "battery" is read, so battery is
        // only read when an army node exists.
        if (be.FindNode("army", false) != null)
        {
            for (int i = 0, imax = be.GetSonNum(); i < imax; i++)
            {
                be.GetSon(i);
                ArmyBase.ShipInfor s = new ArmyBase.ShipInfor();
                s.name = be.NodeName;
                be.Read(out s.data);
                player.shipInfors.Add(s);
                be.ToParent();
            }
            be.ToParent();
            float battery = 0;
            be.ReadSon("battery", ref battery);
            player.battery = battery;
        }
        // Only the record for the logged-in account updates the king ID and the army UI.
        if (player.playerID == Account.Instance.playerID)
        {
            Account.Instance.kingID = player.king;
            ArmyUI.Instance.Refresh(player);
        }
        return player;
    }

    void _leaderBoard(BE be)
    {
        // The board is cleared first, so a repeated message replaces the entries instead of adding
        // to them.
        LeaderBoard.Instance.Clear();
        for (int i = 0, imax = be.GetSonNum(); i < imax; i++)
        {
            be.GetSon(i);
            LeaderBoard.Instance.Add(ReadPlayer(be));
            be.ToParent();
        }
    }

    void _kingdomMember(BE be)
    {
        KingdomPanel.Instance.Clear();
        for (int i = 0, imax = be.GetSonNum(); i < imax; i++)
        {
            be.GetSon(i);
            KingdomPanel.Instance.Add(ReadPlayer(be));
            be.ToParent();
        }
        // RefreshKing runs only after every member has been added.
        KingdomPanel.Instance.RefreshKing();
    }

    void _disscuss(BE be)
    {
        string msg;
        be.Read(out msg);
        TalkPanel.Instance.AddHistory(msg);
    }

    void _avatar(BE be)
    {
        byte[] avatar;
        be.Read(out avatar);
        int playerID = 0;
        // The avatar bytes are the node's value and the owner's ID is a "playerID" child.
        be.ReadSon("playerID", ref playerID);
        IslandPlayerManager.Instance.Get(playerID).SetAvatar(avatar);
    }

    void _mail(BE be)
    {
        MailPanel.Instance.Load(be);
        // Saving right after loading keeps the stored mail in step with what the server sent.
        MailPanel.Instance.Save();
    }

    void _shop(BE be)
    {
        ShopPanel.Instance.Load(be);
    }

    void _bank(BE be)
    {
        Debug.Log("_bank");
        // These fields are written straight into the account through ref. The account is then
        // saved and the resource panel redrawn.
        be.ReadSon("batteryNum", ref Account.Instance.batteryNum);
        be.ReadSon("goldNum", ref Account.Instance.goldNum);
        be.ReadSon("diamondNum", ref Account.Instance.diamondNum);
        be.ReadSon("shipCapacity", ref Account.Instance.shipCapacity);
        be.ReadSon("homeCapacity", ref Account.Instance.homeCapacity);
        Account.Instance.Save();
        ResourcePanel.Instance.Refresh();
    }
}
