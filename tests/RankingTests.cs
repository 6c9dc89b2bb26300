/*
 * Drives the ranking board and rank entry against the BackEnd service through the lobby's buttons.
 * Other players are set up directly through BackendLogin, BackendGameData and BackendRank. Each
 * account gets a fresh id from NewId, because signing up with a used id is refused.
 */
using System;
using System.IO;
using BackEnd;
using TMPro;
using UnityEngine;
using Xunit;

public class RankingTests : GameTest
{
    /// <summary>
    /// 'p' followed by the first 8 hex digits of a new GUID.
    /// </summary>
    static string NewId() => "p" + Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>
    /// Text of the i-th row of a board list such as nickNames or scores.
    /// </summary>
    static string Row(string list, int i) => Screen.Find($"{list}[{i}]").GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void BoardLogsInAsGuestAndShowsTheBestPlayers()
    {
        // The lower score goes in first, so the order on the board must come from the scores
        // rather than from insertion.
        foreach (var (nickname, score) in new[] { ("둘째", 800), ("첫째", 900) })
        {
            BackendLogin.Instance.CustomSignUp(NewId(), "pw");
            BackendLogin.Instance.UpdateNickname(nickname);
            BackendGameData.Instance.GameDataInsert();
            BackendRank.Instance.RankInsert(score);
        }
        Backend.BMember.Logout();
        Boot();

        // With no one logged in, opening the board logs in as a guest. Rows run from high to low,
        // unused rows up to the tenth read empty with 0, and the current score shows the starting
        // trust of 50.
        string board = Do("click rankingButton");
        Assert.False(string.IsNullOrEmpty(Backend.UserInDate));
        Assert.Contains("nickNames[0]: \"첫째\"\nscores[0]: \"900\"\nnickNames[1]: \"둘째\"\nscores[1]: \"800\"", board);
        Assert.Equal(("", "0"), (Row("nickNames", 9), Row("scores", 9)));
        Assert.Contains("currentScore: \"50\"", board);
    }

    [Fact]
    public void RankEntrySignsUpSetsTheNicknameAndEntersTheSavedTrust()
    {
        Boot();
        Assert.Contains("GO_logIn shown", Do("click rankInsertButton"));
        string signedUp = Do($"type TMP_idInputField {NewId()}", "type TMP_pwInputField pw", "click signUpButton");
        Assert.Contains("GO_logIn hidden", signedUp);
        Assert.Contains("GO_nickNameRankInsert shown", signedUp);

        // An empty nickname is refused without any screen change.
        Assert.Equal("", Do("type TMP_nickNameInputField", "click insertButton"));
        string entered = Do("type TMP_nickNameInputField 신입", "click insertButton");
        Assert.Contains("GO_nickNameRankInsert hidden", entered);
        Assert.Contains("\"신입\"", entered);
        Assert.Equal("신입", Backend.UserNickName);
        // The inserted score is the trust, 50 here because Boot cleared the save.
        Assert.Equal(50, BackendGameData.Instance.userData.trust);
    }

    [Fact]
    public void RankEntryRefusesATakenIdAndAWrongIdOrPassword()
    {
        string id = NewId();
        BackendLogin.Instance.CustomSignUp(id, "pw");
        BackendLogin.Instance.UpdateNickname("기존");
        Boot();
        // The password differs from the account's, so both sign-up and login fail below.
        Do("click rankInsertButton", $"type TMP_idInputField {id}", "type TMP_pwInputField other");

        Assert.Contains("TMP_warningText: \"이미 사용 중인 아이디입니다.\"", Do("click signUpButton"));
        Assert.Contains("TMP_warningText: \"아이디 또는 비밀번호가 일치하지 않습니다.\"", Do("click loginButton"));
        // Reopening the entry hides the old warning, and an unknown id then brings back the same
        // mismatch message.
        Assert.Contains("GO_warningText hidden", Do("click rankInsertButton"));
        Assert.Contains("GO_warningText shown", Do($"type TMP_idInputField {NewId()}", "click loginButton"));
        Assert.Equal("아이디 또는 비밀번호가 일치하지 않습니다.", Screen.Find("TMP_warningText").GetComponent<TextMeshProUGUI>().text);

        string loggedIn = Do($"type TMP_idInputField {id}", "type TMP_pwInputField pw", "click loginButton");
        Assert.Contains("GO_nickNameRankInsert shown", loggedIn);
        // Logging in to an account that has a nickname fills the nickname field with it.
        Assert.Contains("TMP_nickNameInputField: [기존]", loggedIn);
    }

    [Fact]
    public void BackendStartsWithTheLobbyAndTheSendQueueFollowsTheApplication()
    {
        // Console output is captured during Boot and restored in finally, even if Boot throws.
        var log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try { Boot(); }
        finally { Console.SetOut(console); }
        Assert.Contains("초기화 성공", log.ToString());
        Assert.True(SendQueue.IsInitialize);

        // The send queue pauses and resumes with the application and stops on quit.
        Host.ApplicationPause(true);
        Assert.True(SendQueue.IsPaused);
        Host.ApplicationPause(false);
        Assert.False(SendQueue.IsPaused);
        Host.Quit();
        Assert.False(SendQueue.IsInitialize);
    }
}
