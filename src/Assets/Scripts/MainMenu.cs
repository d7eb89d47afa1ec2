/*
 * Root menu: each button opens its target screen and, except for settings, closes this menu. Start
 * calls Open, so the menu appears at launch, takes focusUI, refreshes HomeData and opens HomeMenu
 * alongside it.
 */
using UnityEngine;

public class MainMenu : TweenPanel, EscapeHandler {
    public static MainMenu Instance { get; private set; }

    public dfControl tutorialButton;
    public dfControl worldMapButton;
    public dfControl singleButton;
    public dfControl mapEditorButton;
    public dfControl enemyButton;
    public dfControl multiButton;
    public dfControl settingButton;
	public dfControl stuffIcon;

    protected override void Start()
    {
        base.Start();
        Instance = this;
        tutorialButton.Click += delegate { TutorialPlayMode.Instance.Open(null); Close(); };
        worldMapButton.Click += delegate { IslandWorldPanel.Instance.Open(); Close(); };
        mapEditorButton.Click += delegate { MapModeSelector.Instance.Show(); Close(); };
        // The ship editor is put into enemy mode and given its double-click handler before it
        // opens.
        enemyButton.Click += delegate { ShipEditor.Instance.boolEnemy = true; ShipEditor.Instance.onDBClick = ShipEditor.Instance.OnEdit; ShipEditor.Instance.Open(); Close(); };
        singleButton.Click += delegate { PlayModeSelector.Instance.Show(); Close(); };
        // Unlike the other buttons, this one closes the menu before opening the server list.
        multiButton.Click += delegate { Close(); ServerListPanel.Instance.Open(); };
        settingButton.Click += delegate { SettingPanel.Instance.Open(); };
        Open();
    }

    public override void Open()
    {
        base.Open();
        TouchManager.focusUI = this;
        HomeData.Instance.Refresh();
        Screen.lockCursor = false;
        HomeMenu.Instance.Open();
        stuffIcon.IsVisible = true;
    }

    public bool OnEscape()
    {
        // Escape asks for confirmation through PopPanel and quits only after OK.
        PopPanel.Show(Translator.Instance.Translate("wantquitgame"), () => { Application.Quit(); });
        return false;
    }

    public void OnEscapeTo()
    {
        Open();
    }

    public override void Close()
    {
        base.Close();
        // HomeMenu and the stuff icon are hidden together with the menu.
        HomeMenu.Instance.Close();
        stuffIcon.IsVisible = false;
    }
}
