/*
 * Thin wrappers over the backend's custom member calls, each logging the server's reply; sign-up
 * and login report only whether the call succeeded, and the nickname update reports nothing.
 */
using UnityEngine;
using BackEnd;

/// <summary>
/// 뒤끝 커스텀 회원가입, 로그인, 닉네임
/// </summary>
public class BackendLogin
{
    private static BackendLogin _instance;

    public static BackendLogin Instance => _instance ??= new BackendLogin();

    public bool CustomSignUp(string id, string pw)
    {
        var bro = Backend.BMember.CustomSignUp(id, pw);
        Debug.Log("회원가입 : " + bro);
        return bro.IsSuccess();
    }

    public bool CustomLogin(string id, string pw)
    {
        var bro = Backend.BMember.CustomLogin(id, pw);
        Debug.Log("로그인 : " + bro);
        return bro.IsSuccess();
    }

    public void UpdateNickname(string nickname)
    {
        var bro = Backend.BMember.UpdateNickname(nickname);
        Debug.Log("닉네임 변경 : " + bro);
    }
}
