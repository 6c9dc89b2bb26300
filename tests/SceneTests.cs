/*
 * Checks the lobby and scene flow: new game, continue from a save, the warning panels for new
 * game, quit and return, and the settings panel. Boot(keepSave: true) leaves PlayerPrefs in place,
 * which is how a save or the volumes carry into the next start.
 */
using UnityEngine;
using Xunit;

public class SceneTests : GameTest
{
    [Fact]
    public void NewGameBootsTheStartingNpcsFirstDay()
    {
        // A new game starts with NPC_A0001, trust 50 and a fixed starting layout of four stacks.
        Boot();
        string screen = Do("click startButton");

        Assert.Contains("== GameScene ==", screen);
        Assert.Contains("NPCTalkText: \"안녕하세요, 오늘부터 창고 정리를 부탁해요.\"", screen);
        Assert.Contains("TMP_currentTrustText: \"50\"", screen);
        Assert.Contains("TMP_trustTierText: \"수습\"", screen);
        Assert.Equal("NPC_A0001", GameManager.Instance.currentNpc.npcId);
        Assert.Equal("I_0001:10 I_0002:5 I_0003:21 I_0003:99", SlotContents());
    }

    [Fact]
    public void ContinueLoadsTheSaveAndOpensTheNpcChoiceFirst()
    {
        // Continue opens the NPC choice with keepNpcButton before any day is played, and restores
        // trust, day and layout as saved at the end of day one.
        PlayFirstDay();
        (int trust, int day, string layout) = (GameManager.Instance.trust, GameManager.Instance.currentDay, SlotContents());
        Boot(keepSave: true);

        string screen = Do("click startButton");
        Assert.Contains("keepNpcButton: button", screen);
        Assert.Equal((trust, day, layout), (GameManager.Instance.trust, GameManager.Instance.currentDay, SlotContents()));
        Assert.Contains($"TMP_currentTrustText: \"{trust}\"", screen);

        Assert.Contains("NPCTalkText: \"좋은 아침이에요!\"", Do("click keepNpcButton"));
    }

    [Fact]
    public void NewGameAsksBeforeDeletingASave()
    {
        // Only with a save does New Game ask first. No keeps the save, while Yes deletes it and
        // starts fresh at trust 50.
        PlayFirstDay();
        Boot(keepSave: true);

        Assert.Contains("GO_newGameWarningPanel shown", Do("click newGameButton"));
        Assert.Contains("GO_newGameWarningPanel hidden", Do("click GO_newGameWarningPanel/warningNoButton"));
        Assert.True(SaveManager.HasSave());

        string screen = Do("click newGameButton", "click GO_newGameWarningPanel/warningYesButton");
        Assert.Contains("NPCTalkText: \"안녕하세요, 오늘부터 창고 정리를 부탁해요.\"", screen);
        Assert.False(SaveManager.HasSave());
        Assert.Equal(50, GameManager.Instance.trust);
    }

    [Fact]
    public void NewGameWithoutASaveStartsAtOnce()
    {
        Boot();
        Assert.Contains("== GameScene ==", Do("click newGameButton"));
    }

    [Fact]
    public void SettingsSaveTheVolumesForTheNextStart()
    {
        Boot();
        Assert.Contains("GO_settingsPanel shown", Do("click settingsButton"));
        // The volumes apply as soon as the sliders move and are kept for the next start, where the
        // sliders show them to two decimals.
        Do("slide bgmSlider 0.2", "slide sfxSlider 0.7");
        Assert.Contains("GO_settingsPanel hidden", Do("click closeSettingsButton"));
        Assert.Equal((0.2f, 0.7f), (AudioManager.Instance.GetBGMVolume(), AudioManager.Instance.GetSFXVolume()));

        Boot(keepSave: true);
        string screen = Do("click settingsButton");
        Assert.Contains("bgmSlider: 0.20", screen);
        Assert.Contains("sfxSlider: 0.70", screen);
    }

    [Fact]
    public void QuitAsksThenEndsTheRun()
    {
        Boot();
        // No leaves the run going, while Yes ends it with '(quit)' as the last output.
        Assert.Contains("GO_quitWarningPanel shown", Do("click quitButton"));
        Assert.Contains("GO_quitWarningPanel hidden", Do("click GO_quitWarningPanel/warningNoButton"));
        Assert.False(Host.HasQuit);

        Assert.EndsWith("(quit)\n", Do("click quitButton", "click GO_quitWarningPanel/warningYesButton"));
        Assert.True(Host.HasQuit);
    }

    [Fact]
    public void ReturnToLobbyAsksThenGoesBack()
    {
        Boot();
        Do("click startButton", "key escape");
        // Return is reached from the pause panel. Yes goes back to the lobby without starting the
        // default music again and leaves GameManager.Instance null, and Start then opens the game
        // scene anew.
        Assert.Contains("GO_returnWarningPanel shown", Do("click returnButton"));
        Assert.Contains("GO_returnWarningPanel hidden", Do("click warningNoButton"));

        string lobby = Do("click returnButton", "click warningYesButton");
        Assert.Contains("== Lobby ==", lobby);
        Assert.DoesNotContain("♪ defaultBGM", lobby);
        Assert.Null(GameManager.Instance);
        Assert.Contains("== GameScene ==", Do("click startButton"));
    }
}
