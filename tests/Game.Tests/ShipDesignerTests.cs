using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The ship designer (issue 7): enemy ships from the main menu, player ships as the army panel opens them.
public class ShipDesignerTests
{
    const string Parts = "/UIRoot/BaseDesign/devicePanel/designerUI/panel/", Files = "/UIRoot/ShipEditor/FileActionPanel(Clone)/",
        List = "/UIRoot/ItemListPanel(Clone)/scrollPanel/", Tool = "/UIRoot/ToolBox/";

    static Ship ship => ShipEditor.Instance.focusShip;

    // the host's mouse command for a point of the ship's grid: y -0.5 an empty cell, -0.3 the front of a one-high block
    static string At(double x, double z, double y = -0.3) => Play.At(ship.trans.TransformPoint(new Vector3((float)x, (float)y, (float)z)));

    static ChunkData.Data Cell(int x, int z) => ship.chunk.GetData(x + 8, z + 8);

    static string Text(string path) => ((dfLabel)Play.Control(path)).Text;

    // as ArmyUI's add button opens the player's ships
    static void OpenPlayerShips(string name)
    {
        Play.Start();
        var se = ShipEditor.Instance;
        MainMenu.Instance.Close();
        se.boolEnemy = false;
        se.onDBClick = delegate { };
        se.fightButton.IsVisible = false;
        se.shipPosition = new Vector3(0, BattlePrefab.Instance.defaultShipHeight, 0);
        se.Open();
        Play.Do("submit /UIRoot/NamePanel/textBox " + name, "wait 0.5");
    }

    static Ship Load(ChunkData data)
    {
        var s = UnityEngine.Object.Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
        s.LoadData(data.bytes);
        GameLoop.Step();
        return s;
    }

    [Fact]
    public void EnemyShipsAreListedAddedCheckedShownAndDeletedInTheEnemyFolder()
    {
        Play.Start();
        Play.Do("click /UIRoot/MainMenu/enemyButton", "wait 0.5");
        Assert.True(Play.Visible("/UIRoot/NamePanel")); // an empty list asks for a first ship at once
        Play.Do("submit /UIRoot/NamePanel/textBox scout", "wait 0.5");
        Assert.True(BaseDesign.Instance.IsOpen);
        Assert.False(Play.Visible("/UIRoot/BaseDesign/weightPanel")); // no weight limit
        Assert.Single(ship.chunk.cubeList);
        Assert.Equal(1, Cell(0, 0).device);

        Play.Do("click " + Parts + "Cannon", At(0, 1, -0.5), "press 0", "unpress 0", "key Escape", "wait 0.5");
        Assert.True(Play.Visible(List + "scout"));
        Assert.True(CommonUtility.RemoteFileExist("enemy/scout.bytes"));
        Assert.False(Play.Visible(Files + "publishButton"));

        Play.Do("click " + Files + "addButton", "submit /UIRoot/NamePanel/textBox scout", "wait 0.5");
        Assert.True(Play.Visible("/UIRoot/PopPanel"));
        Assert.Equal(Translator.Instance.Translate("nameconflict"), Text("/UIRoot/PopPanel/label"));
        Play.Do("click /UIRoot/PopPanel/okButton", "click " + Files + "addButton", "submit /UIRoot/NamePanel/textBox spare", "key Escape", "wait 0.5");
        Assert.Equal(new[] { "enemy/scout.bytes", "enemy/spare.bytes" }, CommonUtility.RemoteFileList("enemy").OrderBy(s => s));

        Play.Do("dblclick " + List + "scout", "wait 0.1"); // a double click opens the ship in the designer
        Assert.True(BaseDesign.Instance.IsOpen);
        Assert.Equal(2, Cell(0, 1).device);
        Play.Do("key Escape", "click " + List + "scout", "click " + Files + "delButton", "wait 0.1");
        Assert.False(CommonUtility.RemoteFileExist("enemy/scout.bytes"));
        Assert.False(Play.Visible(List + "scout"));
        Assert.True(Play.Visible(List + "spare"));

        // the last ship looked at is left alone by a design outside the ship editor (the tutorial's)
        var spare = CommonUtility.ReadCloudFile("enemy/spare.bytes");
        Play.Do("click " + List + "spare", "key Escape", "click /UIRoot/MainMenu/tutorialButton", "wait 0.5", "click " + Parts + "Cannon");
        Play.Do(Play.At(TutorialPlayMode.Instance.mainShip.trans.TransformPoint(new Vector3(0, -0.5f, 1))), "press 0", "unpress 0", "wait 6");
        Assert.Equal(2, TutorialPlayMode.Instance.mainShip.chunk.GetData(8, 9).device);
        Assert.Equal(spare, CommonUtility.ReadCloudFile("enemy/spare.bytes"));
    }

    [Fact]
    public void PlayerShipIsEditedWithTheMouseAndSavedCompressedAndReadBack()
    {
        OpenPlayerShips("cargo1");
        Assert.Equal("60/1800", Text("/UIRoot/BaseDesign/weightPanel/weightLabel"));
        Func<int> hull = () => ship.chunk.hull.renderTeams.Sum(r => r.filter.mesh.vertices.Length);
        // blocks: press on a cell, drag over two more (the grid is raised to the block layer while held)
        Play.Do("click " + Parts + "AddBlockTool", At(0, -1, -0.5), "press 0", At(1, -1, 0.5), At(1, 0, 0.5), "unpress 0", "press 1", "unpress 1");
        Assert.Equal("90/1800", Text("/UIRoot/BaseDesign/weightPanel/weightLabel"));
        int before = hull(); // the hull mesh is rebuilt on each change: a raised block adds faces
        // a part clicked then placed; a part dragged from its button onto a block
        Play.Do("click " + Parts + "Cannon", At(1, 0), "press 0", "unpress 0", "press 1", "unpress 1");
        Play.Do("down " + Parts + "Minigun", At(0, -1), "unpress 0");
        Assert.Equal(2, Cell(1, 0).device);
        Assert.Equal(3, Cell(0, -1).device);
        // the tool box: rotate the cannon, delete the minigun, raise a block twice and lower it once
        Play.Do(At(1, 0), "press 0", "unpress 0", "set " + Tool + "rotSlider Value 1");
        Play.Do(At(0, -1), "press 0", "unpress 0", "click " + Tool + "xButton", "press 1", "unpress 1");
        Play.Do(At(1, -1), "press 0", "unpress 0", "click " + Tool + "upButton", "click " + Tool + "upButton", "click " + Tool + "downButton");
        Assert.Equal(2, Cell(1, -1).height);
        Assert.True(hull() > before);
        Assert.Equal(1, Cell(1, 0).rotation);
        Assert.Equal(Device.none, Cell(0, -1).device);
        // a block next to the core and one beyond it: removing the first cuts the second off
        Play.Do("click " + Parts + "AddBlockTool", At(-1, 0, -0.5), "press 0", At(-2, 0, 0.5), "unpress 0", "press 1", "unpress 1");
        Assert.Equal(1, Cell(-2, 0).height);
        Play.Do("click " + Parts + "RemoveBlockTool", At(-1, 0), "press 0", "unpress 0", "press 1", "unpress 1");
        Assert.Equal(0, Cell(-1, 0).height);
        Assert.Equal(0, Cell(-2, 0).height);
        Play.Do("set /UIRoot/ShipEditor/distanceSlider Value 0.8", "key Escape", "wait 0.5");

        var be = new BE(CommonUtility.UnCompress(CommonUtility.ReadCloudFile("cargo/cargo1.bytes")));
        byte[] bytes;
        be.Read(out bytes);
        var saved = Load(new ChunkData { bytes = bytes });
        Assert.Equal(new[] { 1, 1, 2, 1 }, new int[] { saved.chunk.GetData(8, 8).device, saved.chunk.GetData(8, 7).height, saved.chunk.GetData(9, 7).height, saved.chunk.GetData(9, 8).rotation });
        Play.Do("click " + List + "cargo1", "wait 0.1");
        Assert.Equal(2, Cell(1, -1).height);
        Assert.Equal(2, Cell(1, 0).device);
        Assert.Equal(0.8f, ship.bestDistance, 3);
    }

    [Fact]
    public void PublishSharesTheShipWithTheShipTagThenUpdatesTheSameItem()
    {
        OpenPlayerShips("cargo2");
        Play.Do("key Escape", "wait 0.5", "click " + List + "cargo2", "click " + Files + "publishButton", "wait 0.5");
        Assert.Equal(Translator.Instance.Translate("publishnewfile"), Text("/UIRoot/Workshop/panel/panelLabel"));
        Play.Do("set /UIRoot/Workshop/panel/descTextBox Text fast", "click /UIRoot/Workshop/panel/publishButton", "wait 0.5");
        Assert.False(Play.Visible("/UIRoot/Workshop"));
        var item = Directory.GetFiles(Path.Combine(Play.Dir, "steam", "workshop"), "item.json", SearchOption.AllDirectories).Single();
        Assert.Contains("\"ship\"", File.ReadAllText(item));
        Assert.Contains("fast", File.ReadAllText(item));

        Play.Do("click " + Files + "publishButton", "wait 0.5");
        Assert.Equal(Translator.Instance.Translate("updatefile"), Text("/UIRoot/Workshop/panel/panelLabel"));
        Assert.Equal("fast", ((dfTextbox)Play.Control("/UIRoot/Workshop/panel/descTextBox")).Text);
        Play.Do("set /UIRoot/Workshop/panel/changenote/changenoteTextBox Text v2", "click /UIRoot/Workshop/panel/publishButton", "wait 0.5");
        Assert.Single(Directory.GetFiles(Path.Combine(Play.Dir, "steam", "workshop"), "item.json", SearchOption.AllDirectories));
        Assert.Contains("v2", File.ReadAllText(item));
    }

    [Fact]
    public void WeightLimitRefusesEditsPastIt()
    {
        OpenPlayerShips("heavy");
        for (int i = 0; i < 256 && !Play.Visible("/UIRoot/PopPanel"); i++)
            if (i != 8 * 16 + 8) BaseDesign.Instance.EditDataAt(ship, i % 16, i / 16, new ChunkData.Data(1, 2, 0));
        Assert.Equal(Translator.Instance.Translate("outOfWeight"), Text("/UIRoot/PopPanel/label"));
        int w = BaseDesign.Instance.GetWeight();
        Assert.InRange(w, 1800 - 59, 1800);
        Assert.Equal(w + "/1800", Text("/UIRoot/BaseDesign/weightPanel/weightLabel"));
    }

    // issue 4's rules on real ships: like devices in a square combine, other shapes don't; cubes cut off from the core go
    [Fact]
    public void SquaresOfLikeDevicesCombineAndCubesCutOffFromTheCoreAreRemoved()
    {
        Play.Start();
        var d = new ChunkData();
        d.Set(8, 8, new ChunkData.Data(1, 1, 0));
        foreach (var (x, z) in new[] { (9, 8), (10, 8), (9, 9), (10, 9) }) d.Set(x, z, new ChunkData.Data(1, 2, 0)); // 2×2 cannons
        foreach (var (x, z) in new[] { (5, 8), (6, 8), (5, 9) }) d.Set(x, z, new ChunkData.Data(1, 3, 0)); // an L of miniguns
        foreach (var (x, z) in new[] { (7, 6), (8, 6) }) d.Set(x, z, new ChunkData.Data(1, 4, 0)); // a 1×2 of torpedoes
        d.Set(7, 7, new ChunkData.Data(1, 255, 0)); // joins the torpedoes and the miniguns to the core (diagonals count)
        d.Set(7, 9, new ChunkData.Data(1, 255, 0));
        d.Set(13, 13, new ChunkData.Data(2, 255, 0)); // an island
        d.Set(14, 14, new ChunkData.Data(1, 3, 0));
        var s = Load(d);
        StyleManager.Validate(s.GetDeviceList());
        var combined = s.GetDeviceList().Where(x => x.combineInfor != null).ToList();
        Assert.Equal(4, combined.Count);
        Assert.All(combined, x => Assert.Equal(2, x.typeIndex));
        Assert.Equal(3, combined.Count(x => !x.gameObject.activeSelf));
        Assert.Equal(2f, combined.Single(x => x.gameObject.activeSelf).trans.localScale.x);

        s.Validate();
        GameLoop.Step();
        Assert.Null(s.chunk.GetAtIndex(13, 13));
        Assert.Null(s.chunk.GetAtIndex(14, 14));
        Assert.NotNull(s.chunk.GetAtIndex(8, 6));
        Assert.Equal(12, s.chunk.cubeList.Count);

        // the enemy ships the game loads from its resources, made with this designer
        foreach (var n in new[] { "default", "repair", "minigun", "shield", "torpedo", "boss" })
        {
            var e = UnityEngine.Object.Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
            e.LoadData(new BE(CommonUtility.UnCompress(((TextAsset)Resources.Load("enemy/" + n)).bytes)));
            GameLoop.Step();
            Assert.True(e.core && e.GetDeviceList().Count >= 3, n);
        }
    }
}
