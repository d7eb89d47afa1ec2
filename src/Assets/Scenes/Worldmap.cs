using System;
using System.Linq;
using UnityEngine;
using static UIBuilder;

// The worldmap scene, as the editor held it. Everything is made under inactive objects and given its inspector
// values first, then woken root by root (Awake runs on activation): managers, network, map, camera and light before
// /UIRoot, whose screens read them in Awake. Start runs in the order components were added: managers first, then the
// screens, TalkPanel before IslandWorldPanel which hooks into it. Prefabs live under the inactive /Prefabs.
public static class Worldmap
{
	public static void Build()
	{
		var prefabs = Go("Prefabs", null, false).transform;

		var gm = Go("GM", null, false);
		gm.AddComponent<Translator>();
		gm.AddComponent<GM>();
		gm.AddComponent<AutoSaver>();
		gm.AddComponent<SyncManager>();
		gm.AddComponent<TouchManager>();
		gm.AddComponent<ActionModeManager>();
		gm.AddComponent<BattleManager>();
		gm.AddComponent<PartsManager>().partsPrefabs = new Device[0];
		var battlePrefab = gm.AddComponent<BattlePrefab>();
		gm.AddComponent<CommonPrefab>();
		var mapParams = gm.AddComponent<MapParams>();
		gm.AddComponent<SPhyxManager>();
		var raycast = gm.AddComponent<RaycastManager>();
		gm.AddComponent<AudioManager>().buttonClick = AudioClip.Create("buttonClick", 4410, 1, 44100, false, false);
		gm.AddComponent<HomeData>();
		var levelData = gm.AddComponent<LevelData>();
		gm.AddComponent<Account>();
		gm.AddComponent<IslandPlayerManager>();
		gm.AddComponent<P2P>();
		gm.AddComponent<PvPGame>();

		var net = Go("Net", null, false);
		var n = net.AddComponent<Net>();
		n.ip = "127.0.0.1";
		int port;
		n.port = int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out port) ? port : 7427;
		net.AddComponent<NetMsgHandler>();
		net.AddComponent<PlayerMsgHandler>();
		net.AddComponent<IslandMsgHandler>();
		net.AddComponent<PvPClient>();

		var map = Go("MapData", null, false);
		map.AddComponent<MapData>();
		var mapAnchor = Go("MapAnchor", null, false);
		mapAnchor.AddComponent<MapAnchor>().camPos = CamPos(mapAnchor);
		var islandAnchor = Go("IslandAnchor", null, false);
		islandAnchor.AddComponent<IslandAnchor>().camPos = CamPos(islandAnchor);

		var camera = Go("Main Camera", null, false);
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 20, -20);
		var cam = camera.AddComponent<Camera>();
		camera.AddComponent<ShipCamera>().cam = cam;
		camera.AddComponent<FastBloom>();
		camera.AddComponent<ColorCorrectionCurves>();
		camera.AddComponent<AudioListener>();
		raycast.rayCastCamera = cam;

		var light = Go("Directional light", null, false);
		light.transform.rotation = Quaternion.Euler(50, -30, 0);
		light.AddComponent<Light>().shadows = LightShadows.Hard;

		var uiRoot = Go("UIRoot", null, false);
		uiRoot.AddComponent<dfGUIManager>();
		uiRoot.AddComponent<dfInputManager>();
		var ui = uiRoot.transform;
		Control<dfPanel>(ui, "PVP");
		Panel<GameUI>(ui);
		Hide(Panel<TalkPanel>(ui).box);
		Panel<NamePanel>(ui);
		Panel<TextPanel>(ui);
		Panel<PopPanel, dfScrollPanel>(ui);

		// the home screen; the screens no script opens get their button where their code returns to
		var home = Panel<HomeMenu>(ui);
		home.userNameButton.Click += delegate { LoginWindow.Instance.Open(); };
		Button(home.transform, "shopButton", () => ShopPanel.Instance.Open());
		Button(home.transform, "achievementButton", () => AchievementPanel.Instance.Open());
		var main = Panel<MainMenu>(ui);
		Control<dfButton>(main.transform, "voteButton").gameObject.AddComponent<VoteForUs>();
		foreach (var b in home.GetComponentsInChildren<dfButton>(true).Concat(main.GetComponentsInChildren<dfButton>(true)))
			b.gameObject.AddComponent<AnimButton>();
		Panel<SettingPanel>(ui).volumeSlider.MaxValue = 1;
		var avatar = Panel<AvatarPanel>(ui);
		avatar.palette.Texture = Palette();
		avatar.palette.Size = new Vector2(256, 32);
		avatar.bigSprite.Size = new Vector2(256, 256);
		avatar.bigSprite.RelativePosition = new Vector3(0, 40);
		Panel<LoginWindow>(ui);
		Panel<RegisterPanel>(ui);
		Panel<ShopPanel>(ui).storeItemPrefab = Panel<StoreItem>(prefabs);
		Panel<AchievementPanel>(ui);

		// the island world
		var world = Panel<IslandWorldPanel>(ui, null, "islandsTrans");
		world.islandsTrans = Go("Islands").transform;
		world.initDistance = 30; // neighbours in view together (the camera stands 30..50 off its anchor), as the army drag needs
		world.batteryLabel.transform.parent = Control<dfPanel>(world.transform, "battery").transform;
		world.batteryLabel.transform.parent.GetComponent<dfControl>().Tooltip = "@batterytip"; // Translator words the @keys
		world.surrenderButton.Tooltip = "@surrendertip";
		foreach (var b in new[] { world.surrenderButton, world.talkButton, world.editButton })
			b.transform.parent = world.focusIcon.transform; // they belong to the focused island, as focusIcon does
		Hide(world.newMailIcon, world.focusIcon, world.surrenderButton, world.talkButton, world.editButton);
		Panel<IslandUI>(ui).islandPlayerItemPrefab = Item<dfPanel, dfLabel>(prefabs, "IslandPlayerItem", "name", "avatar");
		Panel<ArmyUI>(ui);
		Panel<MailPanel>(ui).mailButtonPrefab = Item<dfSlicedSprite, dfLabel>(prefabs, "MailButton", "title", "text", "avatar").gameObject;
		var leader = Item<dfPanel, dfLabel>(prefabs, "LeaderInfor", "index", "name", "num", "avatar").gameObject;
		Panel<LeaderBoard>(ui).leaderInforPrefab = leader;
		var kingdom = Panel<KingdomPanel>(ui);
		kingdom.leaderInforPrefab = leader;
		kingdom.betrayButton.Tooltip = "@betraytip";

		// PvP
		var servers = Panel<ServerListPanel>(ui);
		servers.serverInforPrefab = Item<dfButton, dfLabel>(prefabs, "ServerInfor", "name", "players").transform;
		Hide(servers.waitIcon);
		var mapSelect = Panel<MapSelectPanel>(ui);
		mapSelect.playerNumList = new[] { 1, 2, 3, 4 };
		mapSelect.betList = new[] { 0, 100, 200, 500 };
		var team = Panel<TeamPanel>(ui);
		team.playerInforPrefab = new[] { PlayerInfor(prefabs, "BluePlayerInfor"), PlayerInfor(prefabs, "RedPlayerInfor") };

		// menus of modes, the designers and the editors
		Panel<SPMenu>(ui);
		Go("MapModeSelector", ui).AddComponent<MapModeSelector>();
		Hide(Panel<PlayModeSelector>(ui).fightButton);
		var design = Panel<BaseDesign>(ui);
		Control<dfSprite>(design.backButton.transform, "Device");
		design.designerUI.transform.parent = design.devicePanel.transform;
		design.designerUI.partsButtonPrefab = Panel<PartsButton, dfButton>(prefabs);
		design.weightLabel.transform.parent = design.weightPanel.transform;
		var toolBox = Panel<ToolBoxUI>(ui, "ToolBox");
		toolBox.rotSlider.MaxValue = 3;
		var terrainEdit = Panel<TerrainEdit>(ui);
		Button(terrainEdit.transform, "levelEditButton", () => LevelEdit.Instance.Open());
		var attr = Item<dfPanel, dfRichTextLabel>(prefabs, "AttrEdit", "Label");
		Control<dfTextbox>(attr.transform, "box");
		Panel<LevelEdit>(terrainEdit.transform).attrEditPrefab = attr; // part of the terrain editor: it closes with it
		Panel<MapSettingPanel>(ui);
		Panel<MapEditor>(ui, null, "actionPanel");
		var shipEditor = Panel<ShipEditor>(ui, null, "actionPanel");
		shipEditor.gridObj = Go("ShipGrid", null, false);
		shipEditor.tags = new[] { "ship" }; // the tag the auto fight's enemy list asks the workshop for
		shipEditor.distanceSlider.MaxValue = 1; // the AI keeps 40..50 × bestDistance (0.5 by default)
		var workshop = Panel<Workshop>(ui);
		workshop.changenoteTextBox.transform.parent = Control<dfPanel>(workshop.panel.transform, "changenote").transform;
		foreach (var c in new dfControl[] { workshop.descTextBox, workshop.panelLabel, workshop.publishButton })
			c.transform.parent = workshop.panel.transform;
		Hide(workshop.waitIcon);

		// play modes: which teams' player and NPC births (blue, red, monster) their maps hold
		Mode<ShipBattlePlayMode>(ui, PlayMode.Mode.ShipBattle, "100", "010");
		Mode<TowerDefencePlayMode>(ui, PlayMode.Mode.TowerDefence, "000", "010");
		Mode<AutoPlayMode>(ui, PlayMode.Mode.AutoFight, "110", "000");
		Mode<IslandPlayMode>(ui, PlayMode.Mode.IslandLoot, "000", "000");
		Mode<MultiPlayMode>(ui, PlayMode.Mode.ShipBattle, "110", "000");
		var tutorial = Mode<TutorialPlayMode>(ui, PlayMode.Mode.ShipBattle, "100", "010");
		foreach (var c in tutorial.GetComponentsInChildren<dfControl>(true))
			if (c.name.StartsWith("guid_") || c.name == "picPanel" || c.name.EndsWith("Button")) Hide(c);
		tutorial.retryButton.Click += delegate { tutorial.OnEscape(); }; // bound in the scene: in a fight, Escape's retry

		// screens that only other code's calls bring up
		Panel<ScorePanel>(ui);
		Panel<NewDevicePopup>(ui);
		Panel<RichTextTooltip>(ui).uiCamera = cam;
		// as saved in the scene: every screen starts hidden until its code opens it
		Hide(uiRoot.GetComponentsInChildren<Panel>(true));
		Hide(toolBox);
		Panel<ResourcePanel>(home.transform); // the bank, part of the home menu: shown with it

		// the UI prefabs the scripts instantiate
		battlePrefab.itemListPanelPrefab = Panel<ItemListPanel>(prefabs).gameObject;
		var itemName = Item<dfButton, dfSprite>(prefabs, "ItemName", "state");
		foreach (var list in new[] { prefabs, ui }.SelectMany(r => r.GetComponentsInChildren<ItemListPanel>(true)))
		{
			list.itemNamePrefab = itemName;
			Hide(list.focusIcon);
		}
		battlePrefab.fileActionPanelPrefab = Panel<FileActionPanel>(prefabs).gameObject;
		battlePrefab.remoteFileViewPrefab = Go("RemoteFileView", prefabs).AddComponent<RemoteFileView>();
		var skillUI = Panel<SkillUI>(prefabs);
		skillUI.buttonPrefab = SkillButton(prefabs);
		battlePrefab.skillUIPrefab = skillUI.gameObject;
		var name = Item<dfPanel, dfRichTextLabel>(prefabs, "PlayerName", "label", "avatar");
		name.gameObject.AddComponent<Follow3DUI>();
		battlePrefab.playerNamePrefab = name.gameObject;
		var enemyAvatar = Control<dfTextureSprite>(prefabs, "EnemyAvatar");
		enemyAvatar.gameObject.AddComponent<Follow3DUI>();
		battlePrefab.enemyAvatarPrefab = enemyAvatar.gameObject;
		var npc = Panel<NPCInforUI>(prefabs, "NPCInfor", "itemListPanel");
		foreach (var ai in Enum.GetNames(typeof(EnemyBirth.AIType))) npc.aiDropdown.AddItem(ai);
		levelData.NPCInforPanelPrefab = npc.gameObject;

		GamePrefabs.Build(prefabs);
		GamePrefabs.Wire(gm, map, uiRoot);

		foreach (var root in new[] { gm, net, map, mapAnchor, islandAnchor, camera, light, uiRoot })
			root.SetActive(true);
	}

	static Transform CamPos(GameObject anchor)
	{
		var t = Go("camPos", anchor.transform).transform;
		t.localPosition = new Vector3(0, 14, -14);
		return t;
	}

	static T Mode<T>(Transform ui, PlayMode.Mode mode, string playerBirths, string npcBirths) where T : PlayMode
	{
		var m = Panel<T>(ui);
		m.mode = mode;
		m.boolPlayerBirth = Array.ConvertAll(playerBirths.ToCharArray(), c => c == '1');
		m.boolNPCBirth = Array.ConvertAll(npcBirths.ToCharArray(), c => c == '1');
		return m;
	}

	static Transform PlayerInfor(Transform prefabs, string name)
	{
		return Item<dfPanel, dfRichTextLabel>(prefabs, name, "avatar", "name", "kill", "die").transform;
	}

	// the button's own control is its ui; casting a super blinks it
	static SkillButton SkillButton(Transform prefabs)
	{
		var b = Panel<SkillButton, dfButton>(prefabs, null, "ui");
		b.ui = b.GetComponent<dfControl>();
		b.ui.Size = new Vector2(64, 64);
		b.tween = b.gameObject.AddComponent<dfTweenColor32>();
		b.tween.Target = new dfComponentMemberInfo { Component = b.ui, MemberName = "Color" };
		b.tween.StartValue = Color.white;
		b.tween.EndValue = Color.yellow;
		b.tween.LoopType = dfTweenLoopType.PingPong;
		b.tween.Length = 0.3f;
		return b;
	}

	// the avatar painter's colours
	static Texture2D Palette()
	{
		var colors = new[] { Color.black, Color.white, Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta };
		var tex = new Texture2D(colors.Length, 1);
		for (int i = 0; i < colors.Length; i++) tex.SetPixel(i, 0, colors[i]);
		tex.Apply();
		return tex;
	}
}
