using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    const string T = "/UIRoot/TutorialPlayMode/", Parts = "/UIRoot/BaseDesign/devicePanel/designerUI/panel/";

    static Ship Me => TutorialPlayMode.Instance.mainShip;

    static bool Shows(params string[] guides) => guides.All(g => Play.Visible(T + g));

    // the pointer over the top of the ship's cell (x, z), seen through the camera as it is now
    static string Aim(int x, int z)
    {
        int h = Me.chunk.GetData(x + 8, z + 8).height;
        return Play.At(Me.trans.TransformPoint(new Vector3(x, h == 0 ? -0.5f : h - 1, z)));
    }

    static void Place(string part, int x, int z)
    {
        Play.Do("click " + Parts + part);
        Play.Do(Aim(x, z), "press 0", "unpress 0", "press 1", "unpress 1");
    }

    static void Open()
    {
        Play.Start();
        Play.Do("click /UIRoot/MainMenu/tutorialButton", "wait 0.5");
    }

    [Fact]
    public void TheTutorialGuidesThroughTheDesignToTheFightsRetryAndLeave()
    {
        Open();
        Assert.True(Shows("guid_selectweapon"));
        Assert.Equal(new[] { "AddBlockTool", "RemoveBlockTool", "Cannon" }, BaseDesign.Instance.designerUI.panel.GetComponentsInChildren<PartsButton>().Select(b => b.name));
        Play.Do("click " + Parts + "Cannon");
        Assert.True(Shows("picPanel", "guid_attachtoship"));
        Play.Do(Aim(0, 1), "press 0", "unpress 0", "wait 0.1");
        Assert.Equal(2, Me.chunk.GetData(8, 9).device);
        Assert.Equal("Press the right mouse button to cancel", ((dfLabel)Play.Control(T + "guid_tips")).Text);
        Play.Do("press 1", "unpress 1");
        Assert.Equal(BaseDesign.State.Normal, BaseDesign.Instance.state);
        Play.Do("press 1", "mouse 700 360", "mouse 760 360", "unpress 1");
        Assert.Contains("wheel", ((dfLabel)Play.Control(T + "guid_tips")).Text);
        Play.Do("scroll 0.1", "wait 1");
        Assert.True(Shows("guid_toolbox"));
        Play.Do(Aim(0, 1), "press 0", "unpress 0");
        Assert.True(Shows("guid_dragtoolbox"));
        Play.Do("set /UIRoot/ToolBox/rotSlider Value 1");
        Assert.Equal(1, Me.chunk.GetData(8, 9).rotation);
        Assert.True(Shows("guid_heightdesc"));
        Play.Do("click /UIRoot/ToolBox/upButton");
        Assert.Equal(2, Me.chunk.GetData(8, 9).height);
        Assert.True(Shows("fightButton"));

        // the fight: the repair ships come; the retry button or Escape take the step back to the design
        Play.Do("click " + T + "fightButton", "wait 0.5");
        Assert.True(Shows("guid_move", "retryButton"));
        Assert.False(BaseDesign.Instance.IsOpen);
        Assert.Equal(3, BattleManager.Instance.teams[1].Count);
        Play.Do("click " + T + "retryButton", "wait 0.1");
        Assert.True(Shows("fightButton") && BaseDesign.Instance.IsOpen);
        Assert.Empty(BattleManager.Instance.teams[1]);
        Play.Do("click " + T + "fightButton", "wait 0.5", "key Escape", "wait 0.1");
        Assert.True(Shows("fightButton") && !Play.Visible(T + "retryButton"));

        // out of a fight Escape asks before leaving
        Play.Do("key Escape");
        Assert.Equal("Quit to the main menu?", ((dfLabel)Play.Control("/UIRoot/PopPanel/label")).Text);
        Play.Do("click /UIRoot/PopPanel/okButton", "wait 0.1");
        Assert.True(Play.Visible("/UIRoot/MainMenu/tutorialButton"));
        Assert.False(Play.Visible("/UIRoot/TutorialPlayMode") || BaseDesign.Instance.IsOpen);

        // a second run goes step by step again: a block clicked while the camera lesson shows takes no later step
        Play.Do("click /UIRoot/MainMenu/tutorialButton", "wait 0.5", "click " + Parts + "Cannon", Aim(0, 1), "press 0", "unpress 0", "press 1", "unpress 1", "wait 1");
        Play.Do(Aim(0, 1), "press 0", "unpress 0");
        Assert.True(ToolBoxUI.Instance.GetComponent<dfControl>().IsVisible);
        Assert.True(Shows("guid_tips") && !Shows("guid_toolbox") && !Shows("guid_dragtoolbox"));
    }

    // a weapon placed on the frame of the ship's NetUpdate, which fires it at once, has started before (no error logged)
    [Fact]
    public void AWeaponPlacedAsTheShipFiresHasStarted()
    {
        Open();
        Play.Do("click " + Parts + "Cannon", Aim(0, 1), "wait 1.5");
        for (int f = Me.NetFrame; Me.NetFrame == f; ) Play.Do("wait 0");
        string log = Play.Logged("press 0", "wait 0.05", "unpress 0"); // the sixth frame: the next NetUpdate
        Assert.Equal(2, Me.chunk.GetData(8, 9).device);
        Assert.DoesNotContain("[Error]", log);
    }

    // Cleared fights unlock the next device; a lost ship comes back as the default one and the fight is retried;
    // four same weapons in a square combine, the last fights come and the tutorial ends with the question to leave.
    [Fact]
    public void ClearedFightsUnlockDevicesALostShipRetriesAndASquareCombines()
    {
        Open();
        System.Action fight = () => Play.Do("click " + T + "fightButton", "wait 0.5");
        System.Action clear = () =>
        {
            foreach (var s in BattleManager.Instance.teams[1].ToArray()) if (s && !s.boolDead) s.Die();
            Play.Do("wait 0.1");
        };
        Play.Do("click " + Parts + "Cannon", Aim(0, 1), "press 0", "unpress 0", "press 1", "unpress 1",
            "press 1", "mouse 700 360", "unpress 1", "scroll 0.1", "wait 1");
        Play.Do(Aim(0, 1), "press 0", "unpress 0", "set /UIRoot/ToolBox/rotSlider Value 1", "click /UIRoot/ToolBox/upButton");
        fight();
        clear();
        Assert.True(Shows("guid_newweapon"));
        Place("Minigun", 1, 0);
        Assert.True(Shows("fightButton"));
        fight();
        Assert.Equal(4, BattleManager.Instance.teams[1].Count(s => !s.boolDead));
        var lost = Me;
        lost.Die();
        Play.Do("wait 0.1");
        Assert.True(Me != lost && Shows("fightButton") && BaseDesign.Instance.IsOpen);
        Assert.Equal(0, BattleManager.Instance.teams[1].Count(s => s && !s.boolDead));
        fight();
        clear();
        Assert.Contains("Torpedo", BaseDesign.Instance.designerUI.panel.GetComponentsInChildren<PartsButton>().Select(b => b.name));
        fight();
        Assert.Equal("Use torpedoes to defeat shielded ships!", ((dfLabel)Play.Control(T + "guid_tips")).Text);
        clear();
        Assert.Contains("Autogun", BaseDesign.Instance.designerUI.panel.GetComponentsInChildren<PartsButton>().Select(b => b.name));
        fight();
        Assert.Equal("Use the auto turret to shoot down torpedoes!", ((dfLabel)Play.Control(T + "guid_tips")).Text);
        clear();

        // the combine lesson: the ship is down to its core; a 2×2 of cannons next to it makes one big cannon
        Assert.True(Shows("guid_combine"));
        Assert.Single(Me.GetDeviceList());
        Play.Do("wait 1");
        foreach (var (x, z) in new[] { (1, 0), (2, 0), (1, 1), (2, 1) })
            Place("Cannon", x, z);
        Assert.Equal(4, Me.GetDeviceList().Count(d => d.combineInfor != null));
        Assert.All(Me.GetDeviceList().Where(d => d.combineInfor != null), d => Assert.Equal(4, d.cube.defence)); // a hit on any block of it counts alike
        Assert.True(Shows("fightButton"));
        fight();
        clear();
        Assert.True(Shows("guid_newweapon"));
        Assert.Equal(PartsManager.Instance.partsPrefabs.Count(d => d.boolRegisterForShip) + 2, BaseDesign.Instance.designerUI.panel.GetComponentsInChildren<PartsButton>().Length);
        fight();
        Assert.Equal(1, BattleManager.Instance.teams[1].Count(s => s && !s.boolDead));
        clear();
        Assert.True(Play.Visible("/UIRoot/PopPanel/okButton"));
    }
}
