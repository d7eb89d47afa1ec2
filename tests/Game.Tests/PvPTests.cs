using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Steamworks;
using UnityEngine;
using Xunit;

// Two players: alice is this process (Play), bob is a second host process on the same Steam folder.
public class PvPTests : IDisposable
{
    const string Scroll = "/UIRoot/ServerListPanel/scroll/ServerInfor(Clone)", Maps = "/UIRoot/ItemListPanel(Clone)/scrollPanel/";
    // a block beside the core, then a cannon on it, through the ship designer
    static readonly string[] Boat = { "submit /UIRoot/NamePanel/textBox boat", "wait 0.3", "click /UIRoot/BaseDesign/devicePanel/designerUI/panel/AddBlockTool",
        "mouse 662 360", "press 0", "wait 0.1", "unpress 0", "click /UIRoot/BaseDesign/backButton", "click /UIRoot/BaseDesign/devicePanel/designerUI/panel/Cannon",
        "mouse 661 356", "press 0", "wait 0.1", "unpress 0", "wait 0.1", "click /UIRoot/ShipEditor/fightButton", "wait 0.3" };
    Peer bob;

    public void Dispose() { if (bob != null) bob.Dispose(); }

    // The map designer: a multiplayer ShipBattle map "arena" with a blue and a red player birth, saved and published.
    static void PublishArena()
    {
        Play.Do("click /UIRoot/MainMenu/mapEditorButton", "click /UIRoot/SPMenu/multiplayerButton",
            "submit /UIRoot/NamePanel/textBox arena", "click /UIRoot/MapSettingPanel/okButton");
        var births = BaseDesign.Instance.playerBirths;
        MapData.Instance.terrainList[0].DynamicChangeDataAt(8, 8, new ChunkData.Data(1, (byte)births[0].typeIndex, 0), true);
        MapData.Instance.terrainList[15].DynamicChangeDataAt(8, 8, new ChunkData.Data(1, (byte)births[1].typeIndex, 0), true);
        MapData.Instance.OnChangeDataInEditor();
        Play.Do("key Escape", "click " + Maps + "arena", "click /UIRoot/MapEditor/FileActionPanel(Clone)/publishButton", "wait 0.1",
            "click /UIRoot/Workshop/panel/publishButton", "wait 0.1", "key Escape", "key Escape");
    }

    static readonly string[] Create = { "click /UIRoot/MainMenu/multiButton", "click /UIRoot/ServerListPanel/createButton", "wait 0.1",
        "click " + Maps + "arena", "click /UIRoot/MapSelectPanel/fightButton", "wait 0.1" };

    static CSteamID Lobby()
    {
        SteamMatchmaking.RequestLobbyList();
        return SteamMatchmaking.GetLobbyByIndex(0);
    }

    // as Play.Start, with bob's host starting meanwhile
    void Start(bool withBob)
    {
        Play.Fresh("alice");
        if (withBob) bob = new Peer("bob");
        GameLoop.Start(typeof(OpenningUI).Assembly);
        GameLoop.Step();
        Play.Do("key Space", "wait 1");
        PublishArena();
    }

    // alice's room with bob in it
    void Room()
    {
        Start(true);
        Play.Do(Create);
        Assert.Contains("EnterRoom", bob.Do("click /UIRoot/MainMenu/multiButton", "click " + Scroll, "wait 0.2"));
        Play.Do("wait 0.2");
    }

    static string Label(string path) { return ((dfRichTextLabel)Play.Control(path)).Text; }

    [Fact]
    public void TheServerListShowsTheOpenRoomsWithMapAndPlayersAndRefreshListsAgain()
    {
        Start(true);
        Play.Do("click /UIRoot/MainMenu/multiButton");
        Assert.True(Play.Visible("/UIRoot/ServerListPanel"));
        Assert.Null(Play.Control(Scroll));

        bob.Do(Create);
        Assert.Null(Play.Control(Scroll));
        Play.Do("click /UIRoot/ServerListPanel/refreshButton");
        Assert.Equal("arena", ((dfLabel)Play.Control(Scroll + "/name")).Text);
        Assert.Equal("1/8", ((dfLabel)Play.Control(Scroll + "/players")).Text);
    }

    [Fact]
    public void CreateListsTheMultiplayerMapsCyclesThePlayerCountAndOpensALobbyWithTheMapData()
    {
        Start(false);
        Play.Do("click /UIRoot/MainMenu/multiButton", "click /UIRoot/ServerListPanel/createButton", "wait 0.1");
        var count = (dfLabel)Play.Control("/UIRoot/MapSelectPanel/playerNumLabel");
        Assert.Equal("4 vs 4", count.Text);
        Play.Do("click /UIRoot/MapSelectPanel/addPlayerNumButton");
        Assert.Equal("1 vs 1", count.Text);
        Play.Do("click /UIRoot/MapSelectPanel/reducePlayerNumButton", "click /UIRoot/MapSelectPanel/reducePlayerNumButton");
        Assert.Equal("3 vs 3", count.Text);
        // no map picked yet: OK does nothing
        Play.Do("click /UIRoot/MapSelectPanel/fightButton", "wait 0.1");
        Assert.True(Play.Visible("/UIRoot/MapSelectPanel"));
        Assert.Equal(0UL, Lobby().m_SteamID);

        Play.Do("click " + Maps + "arena", "click /UIRoot/MapSelectPanel/fightButton", "wait 0.1");
        var lobby = Lobby();
        Assert.Equal("arena", SteamMatchmaking.GetLobbyData(lobby, "map"));
        Assert.True(ulong.Parse(SteamMatchmaking.GetLobbyData(lobby, "ugchandle")) > 0);
        Assert.True(uint.Parse(SteamMatchmaking.GetLobbyData(lobby, "ugctime")) > 0);
        Assert.Equal(6, SteamMatchmaking.GetLobbyMemberLimit(lobby));
        Assert.True(PvPGame.Instance.enabled && P2P.Instance.enabled);
        Assert.True(Play.Visible("/UIRoot/TeamPanel") && !Play.Visible("/UIRoot/MapSelectPanel"));
        Assert.Equal(16, MapData.Instance.terrainList.Count);
    }

    [Fact]
    public void AJoinerDownloadsTheMapEntersTheRoomAndBothSeeEachOtherInTheTeamPanel()
    {
        Room();
        Assert.Equal(2, SteamMatchmaking.GetNumLobbyMembers(Lobby()));
        Assert.Contains("地图下载完成", bob.Log);
        Play.Do("click /UIRoot/TeamPanel/joinButton0");
        Assert.Contains("BluePlayerInfor(Clone)/name \"alice\"", bob.Do("wait 0.1", "show"));
        bob.Do("click /UIRoot/TeamPanel/joinButton1");
        Play.Do("wait 0.1");
        Assert.Equal("bob", Label("/UIRoot/TeamPanel/scrolls1/RedPlayerInfor(Clone)/name"));
        Assert.Equal("1", ((dfLabel)Play.Control("/UIRoot/TeamPanel/playerNumLabel1")).Text);
    }

    void Fighters()
    {
        Room();
        Play.Do("click /UIRoot/TeamPanel/joinButton0");
        Assert.True(Play.Visible("/UIRoot/ShipEditor"));
        Play.Do(Boat);
        bob.Do("click /UIRoot/TeamPanel/joinButton1");
        bob.Do(Boat);
        Play.Do("wait 0.2");
    }

    static PvPPlayer Bob { get { return PvPGame.Instance.playerList.First(p => p.nickName == "bob"); } }

    [Fact]
    public void FightersSpawnAtTheirBirthsAndMovesFiringSuperAndChatReachTheOthers()
    {
        Fighters();
        var me = PvPGame.Instance.localPlayer.ship;
        var births = LevelData.Instance.teamPlayerList;
        Assert.Equal(new Vector3(births[0][0].trans.position.x, BattlePrefab.Instance.defaultShipHeight, births[0][0].trans.position.z), me.position);
        var ship = Bob.ship;
        Assert.True(ship.IsRemoteControl);
        Vector3 red = births[1][0].trans.position, at = ship.position;
        Assert.True(Mathf.Abs(at.x - red.x) < 1 && Mathf.Abs(at.z - red.z) < 1);

        bob.Do("hold W", "wait 1", "release W", "press 0", "wait 1", "key Alpha1");
        Play.Do("wait 0.3");
        Assert.True((Bob.pos - at).magnitude > 0.1f);
        Assert.True((ship.position - Bob.pos).magnitude < 0.5f);
        Assert.True(ship.NetFire);
        Assert.True(ship.GetDeviceList().First(d => d is Cannon).superTimer > Time.time);

        bob.Do("unpress 0", "key Return", "submit /UIRoot/TalkPanel/box hi all", "key Return");
        Play.Do("wait 0.1");
        Play.Do("key Return", "submit /UIRoot/TalkPanel/box hi bob");
        Assert.EndsWith("[color red]bob:[/color]hi all\n[color blue]alice:[/color]hi bob", ((dfLabel)Play.Control("/UIRoot/TalkPanel/history")).Text);
        Play.Do("key Tab");
        Assert.True(Play.Visible("/UIRoot/TeamPanel"));
        Play.Do("key Tab");
        Assert.False(Play.Visible("/UIRoot/TeamPanel"));
    }

    [Fact]
    public void HitsAndKillsReachTheOthersTheShipComesBackAndChangingTeamKillsIt()
    {
        Fighters();
        var me = PvPGame.Instance.localPlayer;
        // alice's shell lands on bob's core: the block change goes to bob, whose ship dies of it
        Bob.ship.chunk.GetAtIndex(8, 8).Hit(1e6f, me.ship.chunk.GetAtIndex(8, 8));
        string seen = bob.Do("wait 0.1", "key Tab", "show");
        Play.Do("wait 0.1");
        Assert.Equal(1, me.kill);
        Assert.Equal(1, Bob.die);
        Assert.Equal("1", Label("/UIRoot/TeamPanel/scrolls0/BluePlayerInfor(Clone)/kill"));
        Assert.Equal("1", Label("/UIRoot/TeamPanel/scrolls1/RedPlayerInfor(Clone)/die"));
        Assert.Contains("BluePlayerInfor(Clone)/kill \"1\"", seen);
        Assert.Contains("RedPlayerInfor(Clone)/die \"1\"", seen);
        // two seconds later bob picks his ship again
        Assert.Contains("/UIRoot/ShipEditor/fightButton", bob.Do("wait 2", "show"));

        // alice changes team: her ship dies and she picks a ship again, red now
        int logged = bob.Log.Length; // bob's host steps on after each command: its log is counted from before the click
        Play.Do("key Tab", "click /UIRoot/TeamPanel/joinButton1", "wait 2.1");
        Assert.Equal(1, me.die);
        Assert.Equal(1, me.team);
        Assert.True(Play.Visible("/UIRoot/ShipEditor"));
        Assert.Contains("RedPlayerInfor(Clone)/name \"alice\"", bob.Do("wait 0.1", "show"));
        Assert.Equal(2, bob.Log.Substring(logged).Split("ChangeTeam").Length); // one click, one change
    }

    [Fact]
    public void EscapeAsksThenLeavesTheLobbyAndReloadsTheWorldMapAndTheOthersSeeItGo()
    {
        Room();
        var lobby = Lobby();
        Play.Do("click /UIRoot/TeamPanel/joinButton0");
        bob.Do("click /UIRoot/TeamPanel/joinButton1");
        // out of the new ship's name and the ship editor, then asked
        Play.Do("key Escape", "key Escape", "key Escape");
        Assert.True(Play.Visible("/UIRoot/PopPanel"));
        Play.Do("click /UIRoot/PopPanel/okButton", "wait 0.1");
        Assert.Equal(1, SteamMatchmaking.GetNumLobbyMembers(lobby));
        Assert.True(Play.Visible("/UIRoot/MainMenu") && !PvPGame.Instance.enabled);
        string seen = bob.Do("wait 0.1", "key Tab", "show");
        Assert.Contains("k_EChatMemberStateChangeLeft", seen);
        Assert.DoesNotContain("\"alice\"", seen);
        Assert.Contains("playerNumLabel0 \"0\"", seen);
    }

    [Fact]
    public void AJoinerUsesItsCopyOfTheMapOnlyWhileItIsAsNewAsTheWorkshops()
    {
        Start(true);
        bob.Do(Create);
        var lobby = Lobby();
        string copy = CommonUtility.GetTmpFileName(new UGCHandle_t(ulong.Parse(SteamMatchmaking.GetLobbyData(lobby, "ugchandle"))));
        var time = CommonUtility.UnixTime2DataTime(uint.Parse(SteamMatchmaking.GetLobbyData(lobby, "ugctime")));
        var small = CommonUtility.Compress(BE.New("map").A("width", 1).A("height", 1).SaveBytes());
        // an older copy: downloaded again
        File.WriteAllBytes(copy, small);
        File.SetLastWriteTimeUtc(copy, time.AddDays(-1));
        Play.Do("click /UIRoot/MainMenu/multiButton", "click " + Scroll, "wait 0.1");
        Assert.Equal(16, MapData.Instance.terrainList.Count);
        Assert.Equal(time, File.GetLastWriteTimeUtc(copy));
        // a copy as new as the workshop's: used as it is
        Play.Do("key Escape", "click /UIRoot/PopPanel/okButton", "wait 0.1");
        File.WriteAllBytes(copy, small);
        File.SetLastWriteTimeUtc(copy, time);
        Play.Do("click /UIRoot/MainMenu/multiButton", "click " + Scroll, "wait 0.1");
        Assert.Single(MapData.Instance.terrainList);
    }

    [Fact]
    public void JoiningARoomThatIsGoneListsTheRoomsAgain()
    {
        Start(true);
        bob.Do(Create);
        Play.Do("click /UIRoot/MainMenu/multiButton");
        bob.Do("key Escape", "click /UIRoot/PopPanel/okButton");
        Assert.DoesNotContain("[Error]", Play.Logged("click " + Scroll, "wait 0.1"));
        Assert.Null(Play.Control(Scroll));
    }

    [Fact]
    public void AJoinerPassesOverAHitOnAFighterItDoesNotKnowYet()
    {
        Fighters();
        using (var carol = new Peer("carol"))
        {
            carol.Do("click /UIRoot/MainMenu/multiButton", "click " + Scroll, "wait 0.2");
            Play.Do("wait 0.1"); // alice answers carol; bob's host waits, so carol does not know him yet
            Bob.ship.chunk.GetAtIndex(8, 8).Hit(1e6f, PvPGame.Instance.localPlayer.ship.chunk.GetAtIndex(8, 8));
            string seen = carol.Do("wait 0.1");
            Assert.Contains("_PlayerInfor alice", seen);
            Assert.DoesNotContain("[Error]", seen);
        }
    }

    // A host process of its own: another Steam user and data folder on the same Steam folder, fed the host's commands.
    sealed class Peer : IDisposable
    {
        readonly Process p;
        readonly StringBuilder output = new StringBuilder();
        int calls;

        public Peer(string user)
        {
            var si = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "UnityPlayer.dll"))
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            si.Environment["UNITY_PERSISTENT_DATA"] = Path.Combine(Play.Dir, user);
            si.Environment["STEAM_STANDIN_DIR"] = Path.Combine(Play.Dir, "steam");
            si.Environment["STEAM_STANDIN_USER"] = user;
            p = Process.Start(si);
            p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.StandardInput.WriteLine("key Space\nwait 1");
        }

        public string Log { get { lock (output) return output.ToString(); } }

        // Runs the commands; returns what the host printed meanwhile.
        public string Do(params string[] lines)
        {
            int start = Log.Length;
            string end = "wait 0.00000" + ++calls;
            foreach (var l in lines.Append(end)) p.StandardInput.WriteLine(l);
            for (int i = 0; i < 600 && !Log.Substring(start).Contains("> " + end); i++) Thread.Sleep(50);
            string s = Log.Substring(start);
            Assert.True(s.Contains("> " + end), s);
            return s;
        }

        public void Dispose()
        {
            p.Kill();
            p.WaitForExit();
        }
    }
}
