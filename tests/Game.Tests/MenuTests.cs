using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Steamworks;
using UnityEngine;
using Xunit;

public class MenuTests
{
    // the server stand-in in-process, on a free port the next scene gives Net
    static void Serve()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        string port = ((IPEndPoint)l.LocalEndpoint).Port.ToString();
        l.Stop();
        var main = System.Reflection.Assembly.Load("GameServer").EntryPoint;
        new Thread(() => main.Invoke(null, new object[] { new[] { port } })) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port);
    }

    static void Until(Func<bool> done)
    {
        for (var end = DateTime.UtcNow.AddSeconds(5); !done(); Thread.Sleep(5))
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Play.Do("wait 0.05");
        }
    }

    // the next start of the same player, with the same folders
    static void Restart()
    {
        GameLoop.Reset();
        SteamAPI.Shutdown();
        SteamAPI.Init();
        GameLoop.Start(typeof(OpenningUI).Assembly);
        Play.Do("key Space", "wait 1");
    }

    [Fact]
    public void SteamLanguageWordsTheAtTooltipsAndTheTranslations()
    {
        Environment.SetEnvironmentVariable("STEAM_STANDIN_LANGUAGE", "schinese");
        try { Play.Start("li"); }
        finally { Environment.SetEnvironmentVariable("STEAM_STANDIN_LANGUAGE", null); }
        Assert.Equal(Translator.Lang.cn, Translator.Instance.language);
        Assert.Equal("li", ((dfLabel)Play.Control("/UIRoot/HomeMenu/nickNameLabel")).Text);
        Assert.Equal("向这个岛屿的王国投降 -5[sprite UI_main_oil]", Play.Control("/UIRoot/IslandWorldPanel/focusIcon/surrenderButton").Tooltip);
        Assert.Equal("石油 +10/Day", Play.Control("/UIRoot/IslandWorldPanel/battery").Tooltip);
        Assert.Equal("背叛你的王国 -10[sprite UI_main_oil]", Play.Control("/UIRoot/KingdomPanel/betrayButton").Tooltip);
        Assert.Equal("选择地图", Translator.Instance.Translate("selectmap"));
        Assert.Equal("forget translate:nosuchkey", Translator.Instance.Translate("nosuchkey"));
    }

    [Fact]
    public void MenuButtonsGrowUnderTheMouseAndClickWhenPressed()
    {
        Play.Start();
        var button = Play.Control("/UIRoot/MainMenu/settingButton");
        Play.Do("enter /UIRoot/MainMenu/settingButton");
        Assert.Equal(new Vector2(100, 30) * 1.02f, button.Size);
        Play.Do("leave /UIRoot/MainMenu/settingButton");
        Assert.Equal(new Vector2(100, 30), button.Size);
        Assert.Contains("[audio] would play buttonClick", Play.Logged("down /UIRoot/HomeMenu/headButton"));
    }

    [Fact]
    public void VoteButtonOpensTheOfficialGroupInTheSteamOverlay()
    {
        Play.Start();
        Assert.Contains("[Steam overlay] would open OfficialGameGroup", Play.Logged("click /UIRoot/MainMenu/voteButton"));
    }

    [Fact]
    public void EscapeClosesThePainterThenTheScreenInFocusThenTheMainMenuAsksAndCancelStays()
    {
        Play.Start();
        Play.Do("click /UIRoot/HomeMenu/headButton", "key Escape");
        Assert.False(Play.Visible("/UIRoot/AvatarPanel") || Play.Visible("/UIRoot/PopPanel"));
        Play.Do("click /UIRoot/MainMenu/multiButton", "key Escape");
        Assert.False(Play.Visible("/UIRoot/ServerListPanel") || Play.Visible("/UIRoot/PopPanel"));
        Play.Do("key Escape");
        Assert.Equal(Translator.Instance.Translate("wantquitgame"), ((dfLabel)Play.Control("/UIRoot/PopPanel/label")).Text);
        Play.Do("click /UIRoot/PopPanel/cancelButton");
        Assert.True(Play.Visible("/UIRoot/MainMenu") && !Play.Visible("/UIRoot/PopPanel") && !GameLoop.quitRequested);
    }

    [Fact]
    public void SettingsAreSavedOnCloseAndReadBackAtTheNextStart()
    {
        Play.Start();
        Play.Do("click /UIRoot/MainMenu/settingButton");
        Assert.Equal(-1, ((dfDropdown)Play.Control("/UIRoot/SettingPanel/resolutionDropdown")).SelectedIndex); // nothing saved yet
        Play.Do("set /UIRoot/SettingPanel/resolutionDropdown SelectedIndex 1",
            "set /UIRoot/SettingPanel/fullscreenCheckbox IsChecked true",
            "set /UIRoot/SettingPanel/bloomCheckbox IsChecked false",
            "set /UIRoot/SettingPanel/shadowCheckbox IsChecked false",
            "set /UIRoot/SettingPanel/volumeSlider Value 0.25");
        Assert.False(Camera.main.GetComponent<FastBloom>().enabled);
        Assert.Equal(LightShadows.None, GameObject.Find("/Directional light").light.shadows);
        Play.Do("click /UIRoot/SettingPanel", "wait 0.5");
        Assert.False(Play.Visible("/UIRoot/SettingPanel"));
        Assert.True(Play.Visible("/UIRoot/MainMenu"));
        Assert.True(File.Exists(Path.Combine(Play.Dir, "steam", "users", SteamUser.GetSteamID().GetAccountID().m_AccountID.ToString(), "remote", "setting.bytes")));

        Screen.fullScreen = false;
        AudioListener.volume = 1;
        Restart();
        Assert.True(Screen.fullScreen);
        Assert.Equal(0.25f, AudioListener.volume);
        Assert.Equal(Screen.resolutions[1].width, Screen.currentResolution.width);
        Assert.False(Camera.main.GetComponent<FastBloom>().enabled);
        Assert.True(Camera.main.GetComponent<ColorCorrectionCurves>().enabled);
        Assert.Equal(LightShadows.None, GameObject.Find("/Directional light").light.shadows);
        Play.Do("click /UIRoot/MainMenu/settingButton");
        Assert.Equal(1, ((dfDropdown)Play.Control("/UIRoot/SettingPanel/resolutionDropdown")).SelectedIndex);
        Assert.False(((dfCheckbox)Play.Control("/UIRoot/SettingPanel/bloomCheckbox")).IsChecked);
        Screen.fullScreen = false;
    }

    [Fact]
    public void AvatarPaintedWithThePaletteIsSavedAndSentAndResetTakesSteamsBack()
    {
        Serve();
        Play.Start();
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            Play.Do("click /UIRoot/HomeMenu/headButton", "key Escape"); // nothing painted: nothing sent
            Play.Do("click /UIRoot/HomeMenu/headButton",
                "down /UIRoot/AvatarPanel/palette", "up /UIRoot/AvatarPanel/palette", // the middle of the palette: blue
                "down /UIRoot/AvatarPanel/bigSprite", "wait 0.1", "up /UIRoot/AvatarPanel/bigSprite", "wait 6", "key Escape"); // past a timed save
            string file = Path.Combine(Play.Dir, "data", "Avatar.png");
            var saved = new Texture2D(2, 2);
            saved.LoadImage(File.ReadAllBytes(file));
            Assert.Equal(Color.blue, saved.GetPixel(16, 16));
            Assert.Equal(new Color(200 / 255f, 200 / 255f, 200 / 255f), saved.GetPixel(0, 0));
            Until(() => log.ToString().Contains("Server Say:avatar saved (" + new FileInfo(file).Length + " bytes)"));
            Assert.Equal(2, log.ToString().Split("<- editAvatar").Length);
        }
        finally { Console.SetOut(console); }

        Play.Do("click /UIRoot/HomeMenu/headButton", "click /UIRoot/AvatarPanel/resetButton");
        Assert.Equal(AvatarPanel.Instance.tex.GetPixel(0, 0), AvatarPanel.Instance.tex.GetPixel(16, 16));
        Assert.Equal(AvatarPanel.Instance.tex.EncodeToPNG(), AvatarPanel.Instance.GetFileBytes());
    }

    [Fact]
    public void WithNoSteamNameNamePanelAsksForOneAndSendsIt()
    {
        Serve();
        Play.Start(" ");
        Assert.True(Play.Visible("/UIRoot/NamePanel"));
        Play.Do("submit /UIRoot/NamePanel/textBox bob");
        Assert.False(Play.Visible("/UIRoot/NamePanel"));
        Assert.Equal("bob", ((dfLabel)Play.Control("/UIRoot/HomeMenu/nickNameLabel")).Text);
        Until(() => IslandPlayerManager.Instance.Get(Account.Instance.playerID)?.nickname == "bob");
        Restart(); // the account keeps no name: the next start asks again
        Assert.True(Play.Visible("/UIRoot/NamePanel"));
        Play.Do("submit /UIRoot/NamePanel/textBox dave");
        Assert.Equal("dave", ((dfLabel)Play.Control("/UIRoot/HomeMenu/nickNameLabel")).Text);

        Play.Start("carol"); // a Steam name: no question
        Assert.False(Play.Visible("/UIRoot/NamePanel"));
    }

    [Fact]
    public void TextPanelMirrorsTheTextBoxInItsLabel()
    {
        Play.Start();
        string entered = null;
        TextPanel.Instance.Show().onEnter = s => entered = s;
        Play.Do("set /UIRoot/TextPanel/textBox Text hello");
        Assert.Equal("hello", ((dfLabel)Play.Control("/UIRoot/TextPanel/label")).Text);
        Play.Do("click /UIRoot/TextPanel/label"); // focuses the box, which empties it
        Assert.Equal("", ((dfLabel)Play.Control("/UIRoot/TextPanel/label")).Text);
        Play.Do("submit /UIRoot/TextPanel/textBox hi");
        Assert.Equal("hi", entered);
        Assert.False(Play.Visible("/UIRoot/TextPanel"));
        Assert.False(NamePanel.Instance is TextPanel);
    }
}
