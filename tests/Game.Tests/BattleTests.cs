using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests
{
    // A chunk's blocks: cells (x, z, device), each a column of the height
    static byte[] Chunk(byte height, int[] cells)
    {
        var cd = new ChunkData();
        for (int i = 0; i < cells.Length; i += 3)
            cd.Set(cells[i], cells[i + 1], new ChunkData.Data(height, (byte)cells[i + 2], 0));
        return cd.bytes;
    }

    // Saves a ship as the ship editor saves it.
    static void SaveShip(string file, float distance, params int[] cells)
    {
        CommonUtility.RemoteFileWrite(file, CommonUtility.Compress(BE.New("ship", Chunk(1, cells)).A("distance", distance).SaveBytes()));
    }

    // Publishes a cloud file to the workshop as the editors' publish button does.
    static void Publish(string file, params string[] tags)
    {
        Workshop.Instance.onPublished = delegate { };
        Workshop.Instance.Publish(file, tags);
        Play.Do("wait 0.1", "click /UIRoot/Workshop/panel/publishButton", "wait 0.1");
    }

    // A one-chunk map made with the map's own code, saved on its save path and published with the mode's tags.
    // Every red enemy birth sends one `enemy` ship, a wave each from wave 1 on.
    static void PublishMap(string name, string mode, string enemy, byte height, params int[] cells)
    {
        MapData.Instance.SetRange(1, 1, new List<byte[]> { Chunk(height, cells) });
        int wave = 1;
        foreach (var b in MapData.Instance.GetAllDevices().OfType<EnemyBirth>())
        {
            b.filename = enemy;
            b.wave = wave++;
        }
        string file = "map/" + name + ".bytes";
        MapData.Instance.onSave = (be, force) =>
        {
            LevelData.Instance.SaveInformation(be);
            CommonUtility.RemoteFileWrite(file, CommonUtility.Compress(be.SaveBytes()));
        };
        MapData.Instance.saveTask.ForceSave();
        MapData.Instance.Clear();
        Publish(file, "SPMap", mode);
    }

    // The player picks a part on the designer's panel and plants it on the ship's cells (x, z), pointing at each.
    static void Plant(Ship ship, string part, params int[] cells)
    {
        Play.Do("click /UIRoot/BaseDesign/devicePanel/designerUI/panel/" + part);
        for (int i = 0; i < cells.Length; i += 2)
        {
            Play.Do(Play.At(ship.trans.TransformPoint(new Vector3(cells[i], -0.5f, cells[i + 1]))), "press 0", "unpress 0");
        }
        Play.Do("click /UIRoot/BaseDesign/backButton");
    }

    const int Core = 1, Minigun = 3, PlayerBlue = 18, PlayerRed = 19, EnemyRed = 21;

    static string Label(string path) => ((dfLabel)Play.Control(path)).Text;

    // Lets game time pass until the condition holds (or the time is up); true if it held.
    static bool RunUntil(System.Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += 0.25f) GameLoop.RunFor(0.25f);
        return done();
    }

    [Fact]
    public void ShipBattleWavesRetryAndWin()
    {
        Play.Start();
        SaveShip("enemy/gun.bytes", 0.2f, 8, 8, Core, 8, 9, Minigun);
        PublishMap("Battle", "ShipBattle", "enemy/gun.bytes", 1, 8, 2, PlayerBlue, 8, 13, EnemyRed, 9, 13, EnemyRed);
        Play.Do("click /UIRoot/MainMenu/singleButton");
        Assert.False(Play.Visible("/UIRoot/SPMenu/multiplayerButton"));
        Play.Do("click /UIRoot/SPMenu/shipBattleButton", "click /UIRoot/ItemListPanel(Clone)/scrollPanel/Battle",
            "click /UIRoot/PlayModeSelector/fightButton", "wait 0.5");
        const string label = "/UIRoot/ShipBattlePlayMode/label", weight = "/UIRoot/BaseDesign/weightPanel/weightLabel";
        var me = BattleManager.Instance.controlShip;
        Assert.Equal(new Vector3(8, 4, 2), me.position);
        Assert.Equal("Get ready for wave 1", Label(label));
        Plant(me, "Minigun", 0, 1, 1, 0, -1, 0);
        Assert.Equal("240/600", Label(weight));

        Play.Do("click /UIRoot/ShipBattlePlayMode/fightButton", "mouse 640 400", "press 0");
        Assert.Equal("Wave 1   Enemies left: 1", Label(label));
        Assert.True(RunUntil(() => Label(label) == "Get ready for wave 2", 30));
        Assert.Equal(me, BattleManager.Instance.controlShip);
        Assert.EndsWith("/720", Label(weight));

        // Escape in a fight gives up the ship: the wave is tried again
        Play.Do("unpress 0", "click /UIRoot/ShipBattlePlayMode/fightButton", "key Escape");
        Assert.True(me.boolDead);
        Assert.True(RunUntil(() => Label(label) == "Get ready for wave 2" && BattleManager.Instance.controlShip != me, 5));
        me = BattleManager.Instance.controlShip;
        Assert.Single(me.GetDeviceList());
        Plant(me, "Minigun", 0, 1, 1, 0, -1, 0);
        Play.Do("click /UIRoot/ShipBattlePlayMode/fightButton", "mouse 640 400", "press 0");
        Assert.Equal("Wave 2   Enemies left: 1", Label(label));
        Assert.True(RunUntil(() => !Play.Visible("/UIRoot/ShipBattlePlayMode"), 30));
        Assert.Empty(BattleManager.Instance.ships);
        Assert.True(Play.Visible("/UIRoot/SPMenu/shipBattleButton")); // won: back to the modes
    }

    [Fact]
    public void TowerDefenceWavesEscapeAndLosingTheCore()
    {
        Play.Start();
        SaveShip("enemy/gun.bytes", 0.2f, 8, 8, Core, 8, 9, Minigun);
        PublishMap("Guarded", "TowerDefence", "enemy/gun.bytes", 4, 8, 4, Core, 7, 6, Minigun, 9, 6, Minigun, 8, 7, Minigun, 8, 14, EnemyRed, 9, 14, EnemyRed);
        PublishMap("Bare", "TowerDefence", "enemy/gun.bytes", 4, 8, 4, Core, 8, 10, EnemyRed);
        Play.Do("click /UIRoot/MainMenu/singleButton", "click /UIRoot/SPMenu/towerDefenceButton",
            "dblclick /UIRoot/ItemListPanel(Clone)/scrollPanel/Guarded", "wait 0.1");
        Assert.True(Play.Visible("/UIRoot/TowerDefencePlayMode"));
        Assert.EndsWith("/5000", Label("/UIRoot/BaseDesign/weightPanel/weightLabel"));
        var ships = BattleManager.Instance.ships;
        var first = ships.Single();
        Assert.Equal(Vehicle.Team.Red, first.team);
        // the map's guns aim by themselves: the first wave falls, the second comes and falls
        Assert.True(RunUntil(() => ships.Any(s => s != first && !s.boolDead), 20));
        Assert.True(RunUntil(() => ships.Count == 0, 20));

        Play.Do("key Escape");
        Assert.Equal("Quit to the main menu?", Label("/UIRoot/PopPanel/label"));
        Play.Do("click /UIRoot/PopPanel/okButton", "wait 0.5");
        Assert.False(Play.Visible("/UIRoot/TowerDefencePlayMode"));
        Assert.False(Play.Visible("/UIRoot/BaseDesign"));

        // on the bare map the enemy shoots the core: the game is lost
        Play.Do("click /UIRoot/SPMenu/towerDefenceButton", "dblclick /UIRoot/ItemListPanel(Clone)/scrollPanel/Bare", "wait 0.1");
        var core = MapData.Instance.GetAllDevices().OfType<CoreDevice>().Single();
        Assert.True(RunUntil(() => !Play.Visible("/UIRoot/TowerDefencePlayMode"), 30));
        Assert.False(core);
        Assert.Empty(ships);
        Assert.True(Play.Visible("/UIRoot/SPMenu/towerDefenceButton")); // lost: back to the modes
    }

    [Fact]
    public void AutoFight()
    {
        Play.Start();
        SaveShip("enemy/gun.bytes", 0.2f, 8, 8, Core, 8, 9, Minigun);
        SaveShip("cargo/mine.bytes", 0.2f, 8, 8, Core, 8, 9, Minigun, 7, 8, Minigun, 9, 8, Minigun);
        Publish("enemy/gun.bytes", "ship");
        PublishMap("Duel", "AutoFight", null, 1, 8, 2, PlayerBlue, 8, 13, PlayerRed);
        Play.Do("click /UIRoot/MainMenu/singleButton", "click /UIRoot/SPMenu/autoFightButton",
            "dblclick /UIRoot/ItemListPanel(Clone)/scrollPanel/Duel", "wait 0.1", "click /UIRoot/ItemListPanel(Clone)/scrollPanel/gun");
        var shown = Object.FindObjectsOfType<Ship>().Single();
        Assert.Equal(2, shown.GetDeviceList().Count);
        Play.Do("dblclick /UIRoot/ItemListPanel(Clone)/scrollPanel/gun", "click /UIRoot/ItemListPanel(Clone)/scrollPanel/mine",
            "click /UIRoot/ShipEditor/fightButton");
        const string label = "/UIRoot/AutoPlayMode/label";
        Assert.Equal("1 vs 1", Label(label));
        var ships = BattleManager.Instance.ships;
        Assert.Equal(new[] { 4, 2 }, ships.Select(s => s.GetDeviceList().Count));
        Assert.True(ships.All(s => s.GetComponent<EnemyAI>()));
        Assert.True(RunUntil(() => Label(label) == "Your ships won!", 30));
        Assert.False(ships[0].boolDead);
        Assert.True(RunUntil(() => Play.Visible("/UIRoot/SPMenu/autoFightButton"), 5)); // won: back to the modes

        // in the next fight Escape asks, and OK clears the fight
        Play.Do("click /UIRoot/SPMenu/autoFightButton", "dblclick /UIRoot/ItemListPanel(Clone)/scrollPanel/Duel", "wait 0.1",
            "dblclick /UIRoot/ItemListPanel(Clone)/scrollPanel/gun", "click /UIRoot/ItemListPanel(Clone)/scrollPanel/mine", "click /UIRoot/ShipEditor/fightButton", "key Escape");
        Assert.Equal("Quit to the main menu?", Label("/UIRoot/PopPanel/label"));
        Play.Do("click /UIRoot/PopPanel/okButton");
        Assert.Empty(ships);
        Assert.True(Play.Visible("/UIRoot/SPMenu/autoFightButton"));
    }

    [Fact]
    public void BattleRules()
    {
        Play.Start();
        SaveShip("enemy/all.bytes", 0.1f, 8, 8, Core, 8, 9, 16, 7, 8, 15, 9, 8, 13, 8, 7, 5, 7, 7, 14, 9, 7, 11, 7, 9, 12);
        PublishMap("Rules", "ShipBattle", "enemy/all.bytes", 1, 8, 2, PlayerBlue, 8, 9, EnemyRed);
        Play.Do("click /UIRoot/MainMenu/singleButton", "click /UIRoot/SPMenu/shipBattleButton",
            "dblclick /UIRoot/ItemListPanel(Clone)/scrollPanel/Rules", "wait 0.5");
        var me = BattleManager.Instance.controlShip;
        // planted outward from the core; a part cut off from the core drops
        Plant(me, "LandMineGun", 0, 1);
        Plant(me, "Mortar", -1, 1);
        Plant(me, "Torpedo", -2, 1);
        Plant(me, "Cannon", -3, 1);
        Plant(me, "MagnetGun", 1, 1);
        Plant(me, "BoomerangGun", 2, 1);
        Plant(me, "RobotDevice", 3, 1);
        Plant(me, "Minigun", 0, 4);
        Assert.Equal(8, me.GetDeviceList().Count);

        // each weapon shoots its own bullet while the mouse is held; the enemy's anti-air turret aims by itself
        Play.Do("click /UIRoot/ShipBattlePlayMode/fightButton", "mouse 640 400", "press 0", "wait 2.5");
        var kinds = Object.FindObjectsOfType<Bullet>().Select(b => b.GetType().Name).Distinct().OrderBy(n => n);
        Assert.Equal(new[] { "BoomerangBullet", "CannonBullet", "DisturbBullet", "ExplodeBullet", "FlyBullet", "FollowBullet", "LandMineBullet", "MagnetBullet" }, kinds);
        var boomerang = Object.FindObjectOfType<BoomerangBullet>(); // damped by its own setting on the way back
        Assert.True(RunUntil(() => boomerang.rigidbody.drag == boomerang.dampingBack, 5));
        var enemy = BattleManager.Instance.ships.Single(s => s.team == Vehicle.Team.Red);
        Assert.True(RunUntil(() => enemy.GetDeviceList().Any(d => d.body.Health < d.body.maxHealth), 5));

        // W drives the ship the way the camera looks
        float z = me.position.z;
        Play.Do("hold W", "wait 0.5", "release W");
        Assert.True(me.position.z > z && me.rigid.velocity.z > 0);

        // a filled super skill fires on its key: those devices go super for a while
        Play.Do("key 1");
        Assert.Contains(me.GetDeviceList(), d => d.superTimer > Time.time);

        // the AI turns the short way to a heading across north
        enemy.position = me.position - new Vector3(0, 0, 10);
        enemy.rotationY = 359.5f;
        enemy.rigid.angularVelocity = Vector3.zero;
        Play.Do("wait 0.5");
        Assert.InRange(Mathf.DeltaAngle(0, enemy.trans.rotation.eulerAngles.y), -10, 10);
    }
}
