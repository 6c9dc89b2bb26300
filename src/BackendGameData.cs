/*
 * Builds a row from the trust value that SaveManager saved and inserts it into the USER_DATA
 * table. It keeps the returned row inDate for posting rank scores. If the insert fails, the inDate
 * keeps its old value, which is empty until a first success.
 */
using UnityEngine;
using BackEnd;

/// <summary>
/// 뒤끝 게임 정보 테이블에 플레이어의 UserData를 한 줄로 넣는다
/// </summary>
public class BackendGameData
{
    public const string TableName = "USER_DATA";

    private static BackendGameData _instance;

    public static BackendGameData Instance => _instance ??= new BackendGameData();

    public UserData userData;

    // 랭킹 점수가 붙는 게임 정보의 inDate
    public string GameDataRowInDate { get; private set; } = string.Empty;

    public void GameDataInsert()
    {
        // userData is replaced on every call, even when the insert that follows fails.
        userData = new UserData { trust = SaveManager.GetSavedTrust() };

        Param param = new Param();
        param.Add("trust", userData.trust);

        var bro = Backend.GameData.Insert(TableName, param);
        if (bro.IsSuccess())
        {
            GameDataRowInDate = bro.GetInDate();
            Debug.Log("게임 정보 삽입 성공 : " + bro);
        }
        else
        {
            Debug.LogError("게임 정보 삽입 실패 : " + bro);
        }
    }
}
