using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// ゲーム内に存在する全てのNPCをまとめて管理するクラス。
/// マスターデータとして機能し、IDによる高速アクセスを提供する。
/// 
/// ・allNPCs に全NPCをインスペクター上で登録
/// ・Init() で Dictionary を構築し、以降はID検索が GetNpcById() で可能
/// </summary>
public class NPCDatabase : Singleton<NPCDatabase>
{
    /// <summary>
    /// 登録されている全NPC一覧
    /// </summary>
    public List<NPC> allNPCs;

    /// <summary>
    /// NPC ID → NPC の高速アクセス用テーブル
    /// </summary>
    private Dictionary<string, NPC> _lookup;

    /// <summary>
    /// allNPCs をもとに辞書を構築する。
    /// 一般的には Start() などの初期化タイミングで一度だけ呼び出す。
    /// </summary>
    public void Init()
    {
        // ToDictionary throws if two NPCs share an npcId or one is null, so IDs must be unique and
        // set.
        _lookup = allNPCs.ToDictionary(n => n.npcId, n => n);
    }

    /// <summary>
    /// NPC ID で検索して対応する NPC を返す。
    /// 見つからない場合は null を返す。
    /// </summary>
    public NPC GetNpcById(string id)
    {
        // Throws if called before Init, while _lookup is null; a null id also throws instead of
        // returning null.
        return _lookup.TryGetValue(id, out var npc) ? npc : null;
    }
}
