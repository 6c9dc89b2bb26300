using System.Collections.Generic;
using UnityEngine;
using BackEnd;

/// <summary>
/// 뒤끝 랭킹: 신뢰도 점수 등록과 상위 랭킹 조회
/// </summary>
public class BackendRank
{
    // 뒤끝 콘솔에서 만든 신뢰도 랭킹의 UUID
    private const string RankUuid = "trust-rank";
    // 랭킹보드 줄 수
    private const int RankCount = 10;

    private static BackendRank _instance;

    public static BackendRank Instance => _instance ??= new BackendRank();

    public void RankInsert(int score)
    {
        Param param = new Param();
        param.Add("trust", score);

        var bro = Backend.URank.User.UpdateUserScore(RankUuid, BackendGameData.TableName, BackendGameData.Instance.GameDataRowInDate, param);
        if (bro.IsSuccess())
            Debug.Log("랭킹 등록 성공 : " + bro);
        else
            Debug.LogError("랭킹 등록 실패 : " + bro);
    }

    /// <summary>
    /// 닉네임 → 점수, 높은 순
    /// </summary>
    public Dictionary<string, string> RankGet()
    {
        var ranks = new Dictionary<string, string>();

        var bro = Backend.URank.User.GetRankList(RankUuid, RankCount);
        if (!bro.IsSuccess())
        {
            Debug.LogError("랭킹 조회 실패 : " + bro);
            return ranks;
        }

        foreach (var row in bro.FlattenRows())
            ranks[row["nickname"].ToString()] = row["score"].ToString();
        return ranks;
    }
}
