using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Lidgren.Network;
using UnityEngine;
using Xunit;

// The online island world against the server stand-in, started in this process on a free port for each test.
public class IslandWorldTests
{
    static int port;

    internal static void Server()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var main = Assembly.Load("GameServer").EntryPoint;
        new Thread(() => main.Invoke(null, new object[] { new[] { port.ToString() } })) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port.ToString());
        for (var end = DateTime.UtcNow.AddSeconds(10); ; Thread.Sleep(20))
            try { using (new TcpClient("127.0.0.1", port)) break; }
            catch (SocketException) { Assert.True(DateTime.UtcNow < end, "the server did not start"); }
    }

    // frames pass (in game time) until the server's answers have come in
    internal static void Until(Func<bool> done)
    {
        for (var end = DateTime.UtcNow.AddSeconds(10); !done(); Thread.Sleep(5))
        {
            Assert.True(DateTime.UtcNow < end, "no answer from the server");
            Play.Do("wait 0.05");
        }
    }

    internal static IslandIcon Icon(int x, int z) => UnityEngine.Object.FindObjectsOfType<IslandIcon>().FirstOrDefault(i => i.island.pos == new Vector2Int(x, z));

    static void ClickIsland(int x, int z)
    {
        Play.Do(Play.At(Icon(x, z).transform.position), "press 0", "unpress 0");
        Until(() => IslandUI.Instance.IsOpen && IslandUI.Instance.focus.pos == new Vector2Int(x, z));
    }

    // alice on the world map, with carol (another player, who has an island at 0,0) online
    static Peer World(bool ownIsland)
    {
        Server();
        var carol = new Peer("carol");
        carol.Send(BE.New("getWorld"), BE.New("newIsland"));
        carol.Next("Islands");
        // as in a fresh process: the avatar asks in flight are statics that outlive GameLoop.Reset
        const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
        typeof(IslandPlayer).GetField("downloadingRequestNum", statics).SetValue(null, 0);
        ((System.Collections.Generic.Queue<BE>)typeof(IslandPlayer).GetField("cachedRequests", statics).GetValue(null)).Clear();
        Play.Start("alice");
        Play.Do("click /UIRoot/MainMenu/worldMapButton");
        Until(() => Icon(0, 0)?.player != null);
        if (ownIsland)
        {
            Play.Do("click /UIRoot/IslandWorldPanel/newButton");
            Until(() => UnityEngine.Object.FindObjectsOfType<IslandIcon>().Length == 2);
            Play.Do("wait 1");
        }
        return carol;
    }

    // another player: a bare connection speaking the game's messages
    internal class Peer
    {
        readonly NetClient c = new NetClient(new NetPeerConfiguration("BlockShips"));
        public readonly int id;

        public Peer(string name, byte[] avatar = null)
        {
            c.Start();
            c.Connect("127.0.0.1", port);
            Next("getPlayerInfor");
            Send(BE.New("register", name).A("avatar", avatar ?? new byte[0]));
            Next("playersInfor").GetSon(0).Read(out id);
        }

        public void Send(params BE[] bes)
        {
            foreach (var be in bes)
            {
                byte[] b = be.SaveBytes();
                var m = c.CreateMessage();
                m.Write((byte)NetCommon.CustomMessageIDTypes.BE);
                m.Write((uint)b.Length);
                m.Write(b);
                c.SendMessage(m, NetDeliveryMethod.ReliableOrdered);
            }
        }

        public BE Next(string root)
        {
            for (var end = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < end;)
            {
                var im = c.WaitMessage(100);
                if (im == null || im.MessageType != NetIncomingMessageType.Data) continue;
                im.ReadByte();
                var be = new BE(im.ReadBytes((int)im.ReadUInt32()));
                if (be.NodeName == root) return be;
            }
            throw new Exception("no " + root + " came");
        }
    }

    static int Heights() => MapData.Instance.terrainList.Sum(t => Enumerable.Range(0, 256).Sum(i => (int)t.chunk.GetData(i % 16, i / 16).height));

    static void Edit(int x, int z)
    {
        ClickIsland(x, z);
        Play.Do("click /UIRoot/IslandWorldPanel/focusIcon/editButton");
        Until(() => TerrainEdit.Instance.IsOpen);
        Play.Do("wait 1");
    }

    // Escape leaves the editor for the world map (the camera flies back)
    static void Back()
    {
        Play.Do("key Escape");
        Until(() => IslandWorldPanel.Instance.IsOpen);
        Play.Do("wait 1");
    }

    [Fact]
    public void AccountRegistersTheSteamNameAndGetsItsPlayerAndBank()
    {
        Server();
        new Peer("carol");
        Play.Start("Fifteen_letters"); // Steam sets no length on the name
        Until(() => Account.Instance.diamondNum == 50);
        Assert.Equal(1000, Account.Instance.goldNum);
        Assert.Equal(1200, Account.Instance.shipCapacity);
        Assert.Equal("Fifteen_letters", IslandPlayerManager.Instance.Get(Account.Instance.playerID).nickname);
        Assert.Equal(Account.Instance.playerID, Account.Instance.kingID);
        // the register panel with another player's name: refused, and the account stays this player's
        int id = Account.Instance.playerID;
        Play.Do("click /UIRoot/HomeMenu/userNameButton", "click /UIRoot/LoginWindow/registerButton", "set /UIRoot/RegisterPanel/email/box Text f@mail.com",
            "set /UIRoot/RegisterPanel/nickName/box Text carol", "set /UIRoot/RegisterPanel/pw/box Text secret1", "set /UIRoot/RegisterPanel/pw2/box Text secret1",
            "set /UIRoot/RegisterPanel/pw/box Text secret2"); // the second box no longer confirms the first
        Assert.False(Play.Control("/UIRoot/RegisterPanel/registerButton").IsEnabled);
        Play.Do("set /UIRoot/RegisterPanel/pw2/box Text secret2", "click /UIRoot/RegisterPanel/registerButton");
        Until(() => PopPanel.instance.IsOpen);
        Assert.Equal(Translator.Instance.Translate("nicknameexists"), PopPanel.instance.label.Text);
        Assert.Equal(id, Account.Instance.playerID);
    }

    [Fact]
    public void WorldMapShowsIslandsSelectsOneAndPansAndZooms()
    {
        World(false);
        Assert.Equal("2 Online", IslandWorldPanel.Instance.playersNumLabel.Text);
        Play.Do("click /UIRoot/IslandWorldPanel/newButton");
        Until(() => Icon(1, 0) != null);
        Assert.Equal(IslandWorldPanel.Instance.GetPos(new Vector2Int(1, 0)), Icon(1, 0).transform.position);
        Assert.Equal(Account.Instance.playerID, Icon(1, 0).island.playerID);
        Play.Do("click /UIRoot/IslandWorldPanel/newButton");
        Until(() => PopPanel.instance.IsOpen);
        Assert.Equal(Translator.Instance.Translate("alreadyhaveisland"), PopPanel.instance.label.Text);
        Play.Do("click /UIRoot/PopPanel/okButton", "wait 1");
        ClickIsland(0, 0);
        var ui = IslandUI.Instance;
        Assert.Equal(new[] { "carol", "carol", "carol" }, new[] { ui.nameLabel.Text, ui.ownerLabel.Text, ui.kingLabel.Text });
        Assert.False(ui.itemListPanel.IsOpen); // not of alice's kingdom: its army is not shown
        ClickIsland(1, 0);
        Assert.Equal("alice", ui.itemListPanel.GetComponentsInChildren<dfLabel>().First(l => l.name == "name").Text);
        Play.Do("mouse 5 5", "press 0", "unpress 0");
        Assert.False(ui.IsOpen);
        Assert.False(IslandWorldPanel.Instance.editButton.IsVisible); // no island focused, no island buttons
        var anchor = IslandAnchor.Instance.transform;
        Vector3 from = anchor.position, zoom = IslandAnchor.Instance.camPos.localPosition;
        Play.Do("mouse 600 300", "press 0", "mouse 700 300", "unpress 0", "hold LeftControl", "mouse 700 290", "release LeftControl");
        Assert.True(anchor.position.x < from.x);
        Assert.True(IslandAnchor.Instance.camPos.localPosition.magnitude > zoom.magnitude);
    }

    [Fact]
    public void RenamingOnesOwnIslandShowsTheNameAnothersSaysNo()
    {
        World(true);
        ClickIsland(1, 0);
        Play.Do("click /UIRoot/IslandUI/nameLabel", "submit /UIRoot/NamePanel/textBox Alice Isle");
        Until(() => Icon(1, 0).nameLabel.text == "Alice Isle");
        Assert.Equal("Alice Isle", IslandUI.Instance.nameLabel.Text);
        Play.Do("click /UIRoot/IslandUI/nameLabel", "submit /UIRoot/NamePanel/textBox  ");
        Until(() => PopPanel.instance.IsOpen);
        Assert.Equal(Translator.Instance.Translate("invalidname"), PopPanel.instance.label.Text);
        Play.Do("click /UIRoot/PopPanel/okButton");
        ClickIsland(0, 0);
        Play.Do("click /UIRoot/IslandUI/nameLabel");
        Assert.Equal(Translator.Instance.Translate("canteditotherplayislandname"), ((dfLabel)Play.Control("/UIRoot/PopPanel/label")).Text);
    }

    [Fact]
    public void EditOpensTheIslandsMapAndSavingSendsItBack()
    {
        var carol = World(true);
        Edit(1, 0);
        Assert.Equal(6000, BaseDesign.Instance.designPoints);
        Assert.Equal(16, MapData.Instance.terrainList.Count);
        int before = Heights();
        Play.Do("click /UIRoot/BaseDesign/devicePanel/designerUI/panel/AddBlockTool", Play.At(new Vector3(0.5f, 3, 0.5f)), "press 0", "unpress 0", "press 1", "unpress 1");
        Assert.Equal(before + 1, Heights());
        Back();
        Assert.False(IslandWorldPanel.Instance.editButton.IsVisible);
        Edit(1, 0);
        Assert.Equal(before + 1, Heights());
        // surrendered to carol's kingdom, alice's island is no king's city: 1800 points
        Back();
        ClickIsland(0, 0);
        Play.Do("click /UIRoot/IslandWorldPanel/focusIcon/surrenderButton", "click /UIRoot/PopPanel/okButton");
        Until(() => Account.Instance.kingID == carol.id);
        Edit(1, 0);
        Assert.Equal(1800, BaseDesign.Instance.designPoints);

        // at the limit, a block more on a column above the default height weighs one block
        var cube = MapData.Instance.terrainList.SelectMany(t => t.chunk.cubeList).OrderBy(c => (c.GetTopPos() - new Vector3(0.5f, 0, 0.5f)).sqrMagnitude).First();
        Play.Do(Play.At(cube.GetTopPos()), "press 0", "unpress 0");
        while (cube.height < 5) Play.Do("click /UIRoot/ToolBox/upButton");
        BaseDesign.Instance.designPoints = BaseDesign.Instance.GetWeight() + 1;
        Play.Do("click /UIRoot/ToolBox/upButton");
        Assert.Equal(6, cube.height);
        Assert.False(Play.Visible("/UIRoot/PopPanel"));
    }

    static byte[] Png(Color c)
    {
        var t = new Texture2D(32, 32);
        for (int i = 0; i < 32 * 32; i++) t.SetPixel(i % 32, i / 32, c);
        return t.EncodeToPNG();
    }

    static string Last(string file)
    {
        string t;
        BE be = BE.Load(file);
        be.GetSon(be.GetSonNum() - 1).Read(out t);
        return t;
    }

    static dfTextureSprite[] MailAvatars() => MailPanel.Instance.scrollPanel.GetComponentsInChildren<dfTextureSprite>();

    [Fact]
    public void ChatGoesToEveryoneAndTextMailsArriveAreKeptAndAnswered()
    {
        var carol = World(false);
        Play.Do("click /UIRoot/IslandWorldPanel/pvpButton", "submit /UIRoot/TalkPanel/box hi all");
        string text;
        carol.Next("disscuss").Read(out text);
        Assert.Equal("alice:hi all", text);
        carol.Send(BE.New("disscuss", "carol:hello"));
        Until(() => TalkPanel.Instance.history.Text.EndsWith("carol:hello"));

        ClickIsland(0, 0);
        Play.Do("click /UIRoot/IslandWorldPanel/focusIcon/talkButton", "submit /UIRoot/TextPanel/textBox see you");
        var mail = carol.Next("mail").GetSon(0);
        int from = 0;
        mail.ReadSon("from", ref from);
        Assert.Equal(Account.Instance.playerID, from);

        string file = CommonPrefab.dataPath + "/mail.be";
        for (int i = 0; i <= 40; i++) carol.Send(BE.New("talkto", "n" + i).A("to", from));
        Until(() => File.Exists(file) && BE.Load(file).GetSonNum() == 40 && Last(file) == "n40");
        Assert.True(IslandWorldPanel.Instance.newMailIcon.IsVisible);
        Play.Do("click /UIRoot/IslandWorldPanel/mailButton");
        Assert.False(IslandWorldPanel.Instance.newMailIcon.IsVisible);
        Assert.StartsWith("carol:n40", MailPanel.Instance.scrollPanel.GetComponentsInChildren<dfLabel>().First(l => l.name == "text").Text);
        Play.Do("click /UIRoot/MailPanel/scrollPanel/MailButton(Clone)", "submit /UIRoot/TextPanel/textBox thanks");
        carol.Next("mail").GetSon(0).Read(out text);
        Assert.Equal("thanks", text);
        // a mail after the list was opened (sorted newest first): the newest forty are kept, n2..n41
        carol.Send(BE.New("talkto", "n41").A("to", from));
        Until(() => Last(file) == "n41");
        BE.Load(file).GetSon(0).Read(out text);
        Assert.Equal("n2", text);
    }

    [Fact]
    public void AvatarsAreAskedForWhenShownFiveAtOnceAndArrive()
    {
        World(false);
        var colors = new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta, Color.black };
        for (int i = 0; i < colors.Length; i++)
            new Peer("p" + i, Png(colors[i])).Send(BE.New("talkto", "hi").A("to", Account.Instance.playerID));
        Until(() => File.Exists(CommonPrefab.dataPath + "/mail.be") && BE.Load(CommonPrefab.dataPath + "/mail.be").GetSonNum() == 7);
        Play.Do("click /UIRoot/IslandWorldPanel/mailButton");
        Until(() => MailAvatars().All(a => a.Texture != null));
        Assert.Equal(colors.OrderBy(c => c.r + c.g * 2 + c.b * 4), MailAvatars().Select(a => ((Texture2D)a.Texture).GetPixel(3, 3)).OrderBy(c => c.r + c.g * 2 + c.b * 4));
    }
}
