using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// ゲーム内に存在する全ての場所をまとめて管理するデータベース。
/// 使用方法は ItemDatabase と同様。
/// 
/// ・allPlaces に登録された Place を ID → Place の辞書にまとめ、
///   GetPlaceById() で高速に参照できるようにする。
/// </summary>
public class PlaceDatabase : Singleton<PlaceDatabase>
{
    // 登録されている全場所
    public List<Place> allPlaces;

    // ID → Place の高速アクセス用辞書
    private Dictionary<string, Place> _lookup;

    /// <summary>
    /// allPlaces をもとに辞書を生成する。
    /// Start() などで1回呼び出して使用する。
    /// </summary>
    public void Init()
    {
        // Throws on a duplicate or null placeId, so every place needs its own ID.
        _lookup = allPlaces.ToDictionary(p => p.placeId, p => p);
    }

    /// <summary>
    /// ID で Place を検索する。
    /// 存在しない場合は null を返す。
    /// </summary>
    public Place GetPlaceById(string id)
    {
        // Throws before Init, while _lookup is null, and on a null id.
        return _lookup.TryGetValue(id, out var place) ? place : null;
    }
}
