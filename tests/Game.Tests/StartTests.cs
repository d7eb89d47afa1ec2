using Xunit;

public class StartTests
{
    [Fact]
    public void AKeyOnTheOpeningBringsUpTheMainMenuWithTheSteamNameInItsLanguage()
    {
        Play.Fresh("alice");
        UnityEngine.GameLoop.Start(typeof(OpenningUI).Assembly);
        UnityEngine.GameLoop.Step();
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<OpenningUI>());
        Assert.False(Play.Visible("/UIRoot/MainMenu"));

        Play.Do("key Space", "wait 1");
        Assert.Equal("worldmap", UnityEngine.Application.loadedLevelName);
        foreach (var button in new[] { "tutorialButton", "worldMapButton", "singleButton", "mapEditorButton", "enemyButton", "multiButton", "settingButton" })
            Assert.True(Play.Visible("/UIRoot/MainMenu/" + button), button);
        Assert.Equal("alice", ((dfLabel)Play.Control("/UIRoot/HomeMenu/nickNameLabel")).Text);
        Assert.Equal("Select Map", Translator.Instance.Translate("selectmap"));
        Assert.StartsWith("forget translate:", Translator.Instance.Translate("nosuchkey"));
    }
}
