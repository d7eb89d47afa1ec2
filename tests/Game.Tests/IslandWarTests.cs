using System;
using System.Linq;
using UnityEngine;
using Xunit;
using W = IslandWorldTests;

// The island world's army, wars, kingdoms and shop against the server stand-in (started as IslandWorldTests starts it).
public class IslandWarTests
{
    // how many times faster than real time the server's points and oil grow
    static void Speed(double s) { Type.GetType("Clock, GameServer").GetField("Speed").SetValue(null, s); }

    static W.Peer Bob()
    {
        var bob = new W.Peer("bob");
        bob.Send(BE.New("newIsland"));
        bob.Send(BE.New("getKingdom"));
        bob.Next("kingdomMember");
        return bob;
    }

    static string Pop(W.Peer p) { string key; p.Next("popmsg").Read(out key); return key; }

    static bool Mine(IslandIcon i) => i.island.playerID == Account.Instance.playerID;

    // alice on the world map with her own island; with a ship designed and added to her army
    static void Alice(bool army)
    {
        Play.Start("alice");
        Play.Do("click /UIRoot/MainMenu/worldMapButton");
        W.Until(() => IslandWorldPanel.Instance.playersNumLabel.Text.EndsWith("Online"));
        Play.Do("click /UIRoot/IslandWorldPanel/newButton");
        W.Until(() => UnityEngine.Object.FindObjectsOfType<ArmyIcon>().Any(a => a.player.playerID == Account.Instance.playerID));
        if (!army) return;
        Play.Do("click /UIRoot/IslandWorldPanel/armyButton", "submit /UIRoot/NamePanel/textBox a1", "key Escape",
            "click /UIRoot/ItemListPanel(Clone)/scrollPanel/a1", "click /UIRoot/ArmyUI/addButton");
        W.Until(() => Play.Visible("/UIRoot/ArmyUI/itemListPanel/scrollPanel/a1"));
    }

    [Fact]
    public void Army()
    {
        W.Server();
        Speed(1000); // a point each millisecond of the wall clock, which the server's time follows
        try
        {
            Alice(true);
            Assert.Equal("+1/s", ArmyUI.Instance.rateLabel.Text);
            int pts = int.Parse(ArmyUI.Instance.ptsLabel.Text);
            System.Threading.Thread.Sleep(2000);
            Play.Do("wait 1"); // between the server's updates the panel counts the points from the clock, as the rate says
            Assert.True(int.Parse(ArmyUI.Instance.ptsLabel.Text) >= pts + 2);
            Play.Do("click /UIRoot/ArmyUI/itemListPanel/scrollPanel/a1");
            Assert.NotNull(ShipEditor.Instance.focusShip.core);
            Play.Do("click /UIRoot/ArmyUI/removeButton");
            W.Until(() => ArmyUI.Instance.myPlayer.shipInfors.Count == 0 && !Play.Visible("/UIRoot/ArmyUI/itemListPanel/scrollPanel/a1"));
            Assert.True(int.Parse(ArmyUI.Instance.ptsLabel.Text) > pts); // the server's points, grown
        }
        finally { Speed(1); }
    }

    [Fact]
    public void Attack()
    {
        W.Server();
        Speed(1000);
        try
        {
            var bob = Bob();
            Alice(true);
            System.Threading.Thread.Sleep(2500); // the server's clock is the wall clock: alice's points grow past several ships
            var heavy = new ChunkData(); // 25 columns of 8 blocks about a core: 2050 points, four of them to the island's 9000
            for (int x = 0; x < 16; x++)
                for (int z = 0; z < 16; z++)
                    heavy.Set(x, z, new ChunkData.Data((byte)(x / 5 == 1 && z / 5 == 1 ? 8 : 0), (byte)(x == 8 && z == 8 ? 1 : 255), 0));
            bob.Send(BE.New("addArmyShip").A("shipdata", CommonUtility.Compress(BE.New("ship", heavy.bytes).SaveBytes())).A("shipname", "b1"));
            Play.Do("key Escape", "wait 0.5");
            var army = UnityEngine.Object.FindObjectsOfType<ArmyIcon>().First(a => a.player.playerID == Account.Instance.playerID);
            var target = W.Icon(0, 0);
            // drag the sea until both are in view, then the army onto bob's island
            var mid = (army.transform.position + target.transform.position) / 2 - IslandAnchor.Instance.transform.position;
            Play.Do("mouse 640 100", "press 0", FormattableString.Invariant($"mouse {640 - mid.x / 0.05f} {100 - mid.z / 0.05f}"), "unpress 0", "wait 1");
            bob.Send(BE.New("reduceArmy", bob.id).A("pts", 18000)); // bob's army spent: few ships, then the island's defence
            Play.Do(Play.At(army.transform.position), "press 0", Play.At(target.transform.position), "unpress 0");
            W.Until(() => IslandPlayMode.Instance.gameObject.activeSelf && BattleManager.Instance.ships.Any(s => s.team == Vehicle.Team.Red));
            Assert.False(Play.Visible("/UIRoot/PopPanel")); // the defence pays for four ships, and they fight
            Assert.InRange(BattleManager.Instance.ships.Count(s => s.team == Vehicle.Team.Blue), 1, 5); // five a side at most
            Assert.NotEmpty(IslandPlayMode.Instance.GetComponentsInChildren<Follow3DUI>());
            var ctl = BattleManager.Instance.controlShip;
            Play.Do("key LeftArrow");
            Assert.NotEqual(ctl, BattleManager.Instance.controlShip);
            // the fight's outcome (the weapons are the battles' issue): the defenders fall
            for (int n = 0; n < 60 && !Play.Visible("/UIRoot/PopPanel"); n++)
            {
                foreach (var s in BattleManager.Instance.ships.Where(s => s && s.team == Vehicle.Team.Red && !s.boolDead).ToList()) s.Die();
                Play.Do("wait 0.05");
            }
            Assert.Equal(Translator.Instance.Translate("yourshipwin"), IslandPlayMode.Instance.label.Text);
            Play.Do("click /UIRoot/PopPanel/okButton");
            W.Until(() => Mine(W.Icon(0, 0)) && Play.Visible("/UIRoot/IslandWorldPanel/newMailIcon"));
            Assert.True(Camera.main.transform.forward.z > 0.7f); // the world map sees from its own direction, not the steered ship's
            int winner = -1;
            bob.Next("mail").GetSon(0).ReadSon("winner", ref winner);
            Assert.Equal(0, winner);
        }
        finally { Speed(1); }
    }

    [Fact]
    public void LeaderboardAndKingdom()
    {
        W.Server();
        Speed(1e7); // the oil that surrender spends is back at once
        try
        {
            var bob = Bob();
            Alice(false);
            Play.Do("click /UIRoot/IslandWorldPanel/leaderButton");
            W.Until(() => LeaderBoard.Instance.scrollPanel.transform.childCount == 2 &&
                LeaderBoard.Instance.scrollPanel.GetComponentsInChildren<dfTextureSprite>().All(a => a.Texture != null));
            Assert.Equal(new[] { "alice", "bob" }, LeaderBoard.Instance.scrollPanel.GetComponentsInChildren<dfLabel>().Where(l => l.name == "name").Select(l => l.Text));
            Play.Do("key Escape", "wait 1");
            Play.Do(Play.At(W.Icon(0, 0).transform.position), "press 0", "unpress 0");
            W.Until(() => Play.Visible("/UIRoot/IslandWorldPanel/focusIcon/surrenderButton"));
            Play.Do("click /UIRoot/IslandWorldPanel/focusIcon/surrenderButton", "click /UIRoot/PopPanel/okButton");
            W.Until(() => Account.Instance.kingID == bob.id);
            Play.Do("click /UIRoot/IslandWorldPanel/kingdomButton");
            W.Until(() => KingdomPanel.Instance.scrollPanel.transform.childCount == 2);
            Assert.Contains("bob", KingdomPanel.Instance.title.Text);
            Play.Do("click /UIRoot/KingdomPanel/betrayButton", "click /UIRoot/PopPanel/okButton");
            W.Until(() => Account.Instance.kingID == Account.Instance.playerID);
        }
        finally { Speed(1); }
    }

    [Fact]
    public void ShopAndBank()
    {
        W.Server();
        Play.Start("alice");
        W.Until(() => Account.Instance.goldNum == 1000);
        var gold = (dfRichTextLabel)Play.Control("/UIRoot/HomeMenu/ResourcePanel/goldLabel"); // the bank, shown with the home menu
        Assert.True(gold.IsVisible && gold.Text == "1000");
        Play.Do("click /UIRoot/HomeMenu/shopButton");
        W.Until(() => ShopPanel.Instance.scrollPanel.transform.childCount == 4);
        var first = ShopPanel.Instance.scrollPanel.GetComponentInChildren<StoreItem>();
        Assert.Equal(("10", "shop_diamonds_01", "1000", "shop_coins_01"), (first.costLabel.Text, first.costIcon.SpriteName, first.awardLabel.Text, first.awardIcon.SpriteName));
        Play.Do("click /UIRoot/ShopPanel/scrollPanel/StoreItem(Clone)");
        W.Until(() => Account.Instance.goldNum == 2000 && Account.Instance.diamondNum == 40 && Play.Visible("/UIRoot/PopPanel"));
        Assert.Equal("2000", gold.Text);
        Account.Instance.AddReward(3, 100);
        Account.Instance.goldNum = 0; // what the bank says back is what counts
        W.Until(() => Account.Instance.goldNum == 2100 && Account.Instance.batteryNum == 3);
    }

    // points grow by the rate (islands) a second, battery by 10 a day, both capped; capture points fall by 0.5 a
    // second, or grow by the invaders' count; the server's answers to moves, betrayals and buys it refuses
    [Fact]
    public void Rules()
    {
        var now = DateTime.UtcNow;
        Assert.Equal(300, ArmyBase.GetPts(100, 2, now.AddSeconds(-100)));
        Assert.Equal(ArmyBase.GetPtsCapacity(), ArmyBase.GetPts(100, 2, now.AddDays(-1)));
        Assert.Equal(3, ArmyBase.GetBattery(2, now.AddSeconds(-4320)));
        Assert.Equal(ArmyBase.maxBattery, ArmyBase.GetBattery(2, now.AddDays(-1)));
        var island = new IslandBase { capturePoint = 100 };
        island.calTime = DateTime.UtcNow.AddSeconds(-20);
        Assert.InRange(island.capturePoint, 89.5f, 90.1f);
        island.calTime = DateTime.UtcNow.AddSeconds(-1000);
        Assert.Equal(0, island.capturePoint);
        island.boolInvade = true;
        island.armyList.AddRange(new[] { 1, 2 });
        island.calTime = DateTime.UtcNow.AddSeconds(-10);
        Assert.InRange(island.capturePoint, 19.9f, 20.1f);

        W.Server();
        var p = new[] { "p0", "p1", "p2" }.Select(n => new W.Peer(n)).ToArray();
        foreach (var x in p) { x.Send(BE.New("newIsland")); x.Send(BE.New("getKingdom")); x.Next("kingdomMember"); }
        // islands at (0,0), (1,0), (2,0): an odd column's neighbours lie a row up, an even one's a row down
        p[2].Send(BE.New("moveArmy", new Vector2Int(0, 0)));
        Assert.Equal("notneighbour", Pop(p[2]));
        p[2].Send(BE.New("moveArmy", new Vector2Int(1, 0)));
        Assert.Equal("noarmy", Pop(p[2]));
        p[0].Send(BE.New("betrayKingdom"));
        Assert.Equal("kingcantbetray", Pop(p[0]));
        p[1].Send(BE.New("surrender", p[0].id), BE.New("surrender", p[0].id));
        Assert.Equal("alreadyinkingdom", Pop(p[1]));
        p[1].Send(BE.New("buy").A("index", 3), BE.New("buy").A("index", 3));
        Assert.Equal("buysuccess", Pop(p[1]));
        Assert.Equal("notenoughgold", Pop(p[1]));
    }
}
