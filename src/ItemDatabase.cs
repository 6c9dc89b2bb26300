using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// ゲーム内に存在する全てのアイテムをまとめて管理し、ID検索を高速化するためのクラス。
/// マスターデータとして機能する。
/// 
/// ・allItems に全アイテムをインスペクター上で登録
/// ・Init() で Dictionary を構築し、以降は ID で高速アクセス可能
/// ・GetItemById() を通じて Item のインスタンスは「共有」されるので、
///   インベントリやスロットで参照されても Item の複製は行われない
/// </summary>
public class ItemDatabase : Singleton<ItemDatabase>
{
    // 登録されている全アイテム一覧
    public List<Item> allItems;

    // ID → Item の高速アクセス用テーブル
    private Dictionary<string, Item> _lookup;

    /// <summary>
    /// allItems をもとに辞書を構築する。
    /// Start() などの初期化タイミングで 1 回呼ぶ。
    /// </summary>
    public void Init()
    {
        // ToDictionary throws if two items share an ID or an ID is null, so IDs must be unique and
        // set.
        _lookup = allItems.ToDictionary(i => i.ID, i => i);
    }

    /// <summary>
    /// IDで検索してItemを返す。
    /// デフォルトではインスタンスの参照を返す。
    /// 見つからない場合は null を返す。
    /// </summary>
    public Item GetItemById(string id)
    {
        // Throws if called before Init, while _lookup is null; a null id also throws instead of
        // returning null.
        return _lookup.TryGetValue(id, out var item) ? item : null;
    }
}
