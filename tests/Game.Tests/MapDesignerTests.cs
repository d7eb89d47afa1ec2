using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The map designer (issue 8), played from the main menu through the host's commands.
public class MapDesignerTests
{
    const string Parts = "/UIRoot/BaseDesign/devicePanel/designerUI/panel/", Actions = "/UIRoot/MapEditor/FileActionPanel(Clone)/",
        List = "/UIRoot/ItemListPanel(Clone)/", Npc = "/UIRoot/ToolBox/NPCInfor(Clone)/";

    // the mouse over a world point of the map being edited (the empty ground's grid lies at y = -0.5)
    static string At(float x, float z, float y = -0.5f) => Play.At(new Vector3(x, y, z));

    // the part picked from the designer's panel and planted at (x, z), then a right click back to the panel
    static void Plant(string part, float x, float z, float y = -0.5f) =>
        Play.Do("click " + Parts + part, At(x, z, y), "press 0", "unpress 0", "press 1", "unpress 1");

    static void OpenEditor(string modeButton)
    {
        Play.Do("click /UIRoot/MainMenu/mapEditorButton", "click /UIRoot/SPMenu/" + modeButton, "wait 0.5");
    }

    // a new map by name, of the size given, with one raised block
    static void NewMap(string name, string width = "2", string height = "1")
    {
        Play.Do("set /UIRoot/NamePanel/textBox Text " + name, "click /UIRoot/NamePanel/okButton",
            "set /UIRoot/MapSettingPanel/widthTextBox Text " + width, "set /UIRoot/MapSettingPanel/heightTextBox Text " + height,
            "click /UIRoot/MapSettingPanel/okButton");
        Plant("AddBlockTool", 4, 4);
    }

    // a visible list (hidden lists of the screens left may share its path) shows the item
    static bool Listed(string item) => UnityEngine.Object.FindObjectsOfType<ItemListPanel>()
        .Any(l => l.GetComponent<dfControl>().IsVisible && l.transform.Find("scrollPanel/" + item));

    static ChunkData.Data Cell(int tx, int tz, int x, int z) => MapData.Instance.GetTerrainById(tx, tz).chunk.GetData(x, z);

    [Fact]
    public void TheMapEditorButtonPicksAModeWhoseMapsLiveInTheirFolderWithTheirTagsAndBirths()
    {
        Play.Start("mapper");
        OpenEditor("towerDefenceButton");
        Assert.Same(TowerDefencePlayMode.Instance, PlayMode.currentMode);
        Assert.Equal("spmap/TowerDefence", MapEditor.Instance.folder);
        Assert.Equal(new[] { "SPMap", "TowerDefence" }, MapEditor.Instance.tags);
        Assert.True(Play.Visible(Actions + "playButton"));
        NewMap("td");
        Assert.True(Play.Visible(Parts + "EnemyBirthRed"));
        Assert.False(Play.Visible(Parts + "PlayerBirthBlue") || Play.Visible(Parts + "EnemyBirthBlue"));

        Play.Do("key Escape", "key Escape", "wait 0.5");
        Assert.True(Play.Visible("/UIRoot/SPMenu/multiplayerButton"));
        Play.Do("click /UIRoot/SPMenu/multiplayerButton", "wait 0.5");
        Assert.Same(MultiPlayMode.Instance, PlayMode.currentMode);
        Assert.Equal("mpmap/ShipBattle", MapEditor.Instance.folder);
        Assert.Equal(new[] { "MPMap", "ShipBattle" }, MapEditor.Instance.tags);
        Assert.False(Play.Visible(Actions + "playButton"));
        NewMap("duel");
        Assert.True(Play.Visible(Parts + "PlayerBirthBlue") && Play.Visible(Parts + "PlayerBirthRed"));
        Assert.False(Play.Visible(Parts + "EnemyBirthRed"));
    }

    [Fact]
    public void TheMapListAddsShowsAndDeletesTheMapsOfItsCloudFolderAndRefusesATakenName()
    {
        Play.Start("mapper");
        OpenEditor("shipBattleButton");
        Play.Do("set /UIRoot/NamePanel/textBox Text old", "click /UIRoot/NamePanel/okButton",
            "set /UIRoot/MapSettingPanel/widthTextBox Text 0", "set /UIRoot/MapSettingPanel/heightTextBox Text 99",
            "set /UIRoot/MapSettingPanel/heightTextBox Text x", "click /UIRoot/MapSettingPanel/okButton");
        Assert.Equal((0, 0, -5, 4), (MapData.Instance.visibleRect.xMin, MapData.Instance.visibleRect.xMax, MapData.Instance.visibleRect.zMin, MapData.Instance.visibleRect.zMax));
        Assert.Equal(10, MapData.Instance.terrainList.Count);
        Plant("AddBlockTool", 4, 4);
        Play.Do("key Escape", "wait 0.5");
        Assert.True(CommonUtility.RemoteFileExist("spmap/ShipBattle/old.bytes"));
        Assert.True(Listed("old"));

        Play.Do("click " + Actions + "addButton", "set /UIRoot/NamePanel/textBox Text old", "click /UIRoot/NamePanel/okButton");
        Assert.Equal(Translator.Instance.Translate("nameconflict"), PopPanel.instance.label.Text);
        Assert.False(Play.Visible("/UIRoot/MapSettingPanel"));

        MapData.Instance.Clear();
        Play.Do("click " + List + "scrollPanel/old");
        Assert.Equal(1, Cell(0, 0, 4, 4).height);
        Play.Do("click " + Actions + "delButton");
        Assert.False(CommonUtility.RemoteFileExist("spmap/ShipBattle/old.bytes"));
        Assert.False(Listed("old"));
    }

    // an enemy ship as the ship editor saves it: its chunk with the core in the middle
    static void EnemyShip(string file)
    {
        var cd = new ChunkData();
        cd.Set(8, 8, new ChunkData.Data(1, 1, 0));
        CommonUtility.RemoteFileWrite(file, CommonUtility.Compress(BE.New("ship", cd.bytes).A("distance", 0.5f).SaveBytes()));
    }

    [Fact]
    public void TerrainDevicesBirthsAndLevelSettingsAreSavedToTheMapFileAndReadBackOnTheNextOpen()
    {
        Play.Start("mapper");
        EnemyShip("enemy/boat.bytes");
        OpenEditor("shipBattleButton");
        NewMap("isle");
        Assert.False(Play.Visible("/UIRoot/BaseDesign/weightPanel"));
        // a dragged row of blocks (the grid rises to the pressed height), one raised by the tool box, one removed
        Play.Do("click " + Parts + "AddBlockTool", At(0, 3), "press 0", At(1, 3, 0.5f), At(2, 3, 0.5f), "unpress 0", "press 1", "unpress 1");
        Play.Do(At(4, 4, 0), "press 0", "unpress 0", "click /UIRoot/ToolBox/upButton");
        Plant("RemoveBlockTool", 2, 3, 0);
        Plant("Cannon", 8, 8);
        Plant("PlayerBirthBlue", -10, 3);
        Plant("EnemyBirthRed", 10, 3);
        Play.Do(At(10, 3, 0), "press 0", "unpress 0", "click " + Npc + "shipNamePanel",
            "click " + List + "scrollPanel/boat", "dblclick " + List + "scrollPanel/boat");
        Assert.Equal("boat", ((dfLabel)Play.Control(Npc + "shipNameLabel")).Text);
        Play.Do("set " + Npc + "numTextBox Text 5000", "set " + Npc + "maxTextBox Text 0", "set " + Npc + "waveTextBox Text 21",
            "set " + Npc + "waveTextBox Text x", "set " + Npc + "aiDropdown SelectedIndex 1",
            "click /UIRoot/TerrainEdit/levelEditButton", "set /UIRoot/TerrainEdit/LevelEdit/scrollPanel/AttrEdit(Clone)/box Text 5", "wait 5.5");
        Assert.True(CommonUtility.RemoteFileExist("spmap/ShipBattle/isle.bytes")); // the auto saver's
        Play.Do("key Escape");
        Assert.False(Play.Visible("/UIRoot/TerrainEdit/LevelEdit"));
        Play.Do("click " + Actions + "addButton");
        NewMap("fort"); // the next map doesn't show the last one's level panel
        Assert.False(Play.Visible("/UIRoot/TerrainEdit/LevelEdit"));

        GameLoop.Reset();
        GameLoop.Start(typeof(OpenningUI).Assembly);
        Play.Do("key Space", "wait 1");
        OpenEditor("shipBattleButton");
        Play.Do("click " + List + "scrollPanel/isle");
        Assert.Equal((1, 1, 0, 2), (Cell(0, 0, 0, 3).height, Cell(0, 0, 1, 3).height, Cell(0, 0, 2, 3).height, Cell(0, 0, 4, 4).height));
        Assert.Equal((2, 18, 21), (Cell(0, 0, 8, 8).device, Cell(-1, 0, 6, 3).device, Cell(0, 0, 10, 3).device));
        Assert.Single(LevelData.Instance.teamPlayerList[0]);
        var npc = Assert.Single(LevelData.Instance.teamNPCList[1]);
        Assert.Equal(("enemy/boat.bytes", 999, 1, 20, EnemyBirth.AIType.Collide), (npc.filename, npc.total, npc.maxNum, npc.wave, npc.aiType));
        Assert.Equal(CommonUtility.UnCompress(CommonUtility.ReadCloudFile("enemy/boat.bytes")), npc.data);
        Assert.Equal(5, MapData.Instance.heightLimit);
        Play.Do("dblclick " + List + "scrollPanel/isle");
        Assert.True(Play.Visible(Parts + "Cannon"));
        Assert.False(Play.Visible("/UIRoot/MapSettingPanel"));
    }

    [Fact]
    public void PublishSendsTheMapToTheWorkshopWithItsTagsWhereItsModesListFindsIt()
    {
        Play.Start("mapper");
        OpenEditor("shipBattleButton");
        NewMap("arena");
        Play.Do("key Escape", "click " + List + "scrollPanel/arena", "click " + Actions + "publishButton",
            "set /UIRoot/Workshop/panel/descTextBox Text mine", "click /UIRoot/Workshop/panel/publishButton", "wait 0.5");
        Assert.False(Play.Visible("/UIRoot/Workshop"));
        Play.Do("key Escape", "key Escape", "click /UIRoot/MainMenu/singleButton", "click /UIRoot/SPMenu/shipBattleButton", "wait 0.5");
        Assert.True(Listed("arena"));
        Play.Do("key Escape", "key Escape", "click /UIRoot/MainMenu/singleButton", "click /UIRoot/SPMenu/towerDefenceButton", "wait 0.5");
        Assert.False(Listed("arena"));
    }

    // src/Assets/Resources/tutorial.bytes was made in this designer (a 3x2 ship-battle map); the tutorial opens on it
    [Fact]
    public void TheTutorialOpensOnItsLevelWithThePlayersBirthAndTheRedEnemyBirthHidden()
    {
        Play.Start("mapper");
        Play.Do("click /UIRoot/MainMenu/tutorialButton");
        Assert.Equal(6, MapData.Instance.terrainList.Count);
        var player = Assert.Single(LevelData.Instance.teamPlayerList[0]);
        var enemy = LevelData.Instance.teamNPCList[1][0];
        Assert.Equal((16f, 0f, -8f, 0f), (player.trans.position.x, player.trans.position.z, enemy.trans.position.x, enemy.trans.position.z));
        Assert.False(player.gameObject.activeSelf || enemy.gameObject.activeSelf);
        Assert.Null(enemy.data); // saved without an enemy ship: the tutorial sends its own
    }
}
