using System;
using System.Collections.Generic;
using UnityEngine;

// JsonUtility는 Dictionary를 직렬화할 수 없으므로
// 키-값 쌍을 각각 클래스로 감싸서 List로 저장한다.

[Serializable]
public class SlotSaveEntryList
{
    public string npcId;
    public List<SlotManager.SlotSaveEntry> slots;
}

[Serializable]
public class NpcDaysEntry
{
    public string npcId;
    public int days;
}

[Serializable]
public class AudioSettingsData
{
    /// <summary>
    /// FromJson only overwrites fields present in the JSON, so a missing volume falls back to 0.5.
    /// </summary>
    public float bgmVolume = 0.5f;
    public float sfxVolume = 0.5f;
}

//오목판과 무관하게 저장해야 하는 것들은 여기로
[Serializable]
public class SaveData
{
    public int currentDay;
    public int trust;
    public string currentNpcId;
    /// <summary>
    /// The lists are pre-created so Save can add entries without null checks.
    /// </summary>
    public List<NpcDaysEntry> daysWorkedWith = new List<NpcDaysEntry>();
    public List<SlotSaveEntryList> npcInventories = new List<SlotSaveEntryList>();
}

/// <summary>
/// 게임 데이터를 PlayerPrefs에 JSON으로 저장/불러오기.
/// </summary>
public static class SaveManager
{
    /// <summary>
    /// The audio settings use their own key, so DeleteSave on a new game keeps the player's
    /// volumes.
    /// </summary>
    private const string SaveKey = "GameSaveData";
    private const string AudioSettingsKey = "AudioSettingsData";

    /// <summary>
    /// PlayerPrefs에 저장된 데이터가 있는지 확인
    /// </summary>
    public static bool HasSave() => PlayerPrefs.HasKey(SaveKey);

    /// <summary>
    /// PlayerPrefs에 저장된 원본 SaveData를 반환. 저장된 데이터가 없으면 null.
    /// </summary>
    private static SaveData LoadRawData()
    {
        // Returns null when there is no save; GetSavedTrust relies on this to return its default.
        if (!HasSave()) return null;
        return JsonUtility.FromJson<SaveData>(PlayerPrefs.GetString(SaveKey));
    }

    /// <summary>
    /// 저장된 볼륨 설정을 기기별(PlayerPrefs)로 따로 저장
    /// </summary>
    public static void SaveAudioSettings()
    {
        AudioSettingsData data = new AudioSettingsData
        {
            bgmVolume = AudioManager.Instance.GetBGMVolume(),
            sfxVolume = AudioManager.Instance.GetSFXVolume()
        };
        PlayerPrefs.SetString(AudioSettingsKey, JsonUtility.ToJson(data));
        // Writes to disk immediately rather than waiting for a normal quit.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 저장된 볼륨 설정이 있으면 AudioManager에 적용.
    /// 월드 씬 AudioManager.Start보다 먼저 호출해야 현재 값이 덮이지 않음.
    /// </summary>
    public static void ApplyAudioSettingsIfSaved()
    {
        if (!PlayerPrefs.HasKey(AudioSettingsKey)) return;

        AudioSettingsData data = JsonUtility.FromJson<AudioSettingsData>(PlayerPrefs.GetString(AudioSettingsKey));
        AudioManager.Instance.SetBGMVolume(data.bgmVolume);
        AudioManager.Instance.SetSFXVolume(data.sfxVolume);
    }

    /// <summary>
    /// 현재 게임 상태를 PlayerPrefs에 저장
    /// </summary>
    public static void Save()
    {
        // The current NPC's live slots are snapshotted first. Otherwise its saved layout would be
        // whatever was stored at its last switch.
        NPC currentNpc = GameManager.Instance.currentNpc;

        //현재 NPC 인벤토리를 먼저 스냅샷
        if (currentNpc != null)
            SlotManager.Instance.SaveLayoutForNpc(currentNpc.npcId);

        // currentNpcId is null when there is no current NPC.
        SaveData data = new SaveData
        {
            currentDay = GameManager.Instance.currentDay,
            trust = GameManager.Instance.trust,
            currentNpcId = currentNpc?.npcId,
        };

        //Dictionary를 List로 변환해서 JSON 직렬화 대비
        foreach (var kvp in GameManager.Instance.GetAllDaysWorkedWith())
            data.daysWorkedWith.Add(new NpcDaysEntry { npcId = kvp.Key, days = kvp.Value });

        foreach (var kvp in SlotManager.Instance.GetAllSavedLayouts())
            data.npcInventories.Add(new SlotSaveEntryList { npcId = kvp.Key, slots = kvp.Value });

        string json = JsonUtility.ToJson(data);
        PlayerPrefs.SetString(SaveKey, json);
        PlayerPrefs.Save();

        Debug.Log("[SaveManager] 저장 완료");
    }

    /// <summary>
    /// PlayerPrefs에 저장된 게임 상태 불러오기
    /// </summary>
    public static bool TryLoad()
    {
        // With no save this returns false and leaves GameManager and SlotManager untouched.
        if (!PlayerPrefs.HasKey(SaveKey)) return false;

        string json = PlayerPrefs.GetString(SaveKey);
        SaveData data = JsonUtility.FromJson<SaveData>(json);

        //GameManager 복원
        GameManager.Instance.currentDay = data.currentDay;
        GameManager.Instance.SetTrustFromSave(data.trust);

        //Dictionary 복원
        //List를 Dictionary로 변환
        var daysDict = new Dictionary<string, int>();
        // If an npcId appears twice, the later entry wins.
        foreach (var entry in data.daysWorkedWith) daysDict[entry.npcId] = entry.days;
        GameManager.Instance.LoadDaysWorkedWith(daysDict);

        //List를 Dictionary로 변환
        var layoutsDict = new Dictionary<string, List<SlotManager.SlotSaveEntry>>();
        foreach (var entry in data.npcInventories) layoutsDict[entry.npcId] = entry.slots;
        // The whole layout table is replaced, so NPCs missing from the save lose any layout held
        // in memory.
        SlotManager.Instance.LoadAllSavedLayouts(layoutsDict);

        //NPC 포인터는 직렬화 불가 -> npcId로 NPCDatabase에서 복원
        NPC npc = NPCDatabase.Instance.GetNpcById(data.currentNpcId);
        // The current NPC's slots are filled only after the full table is loaded, because
        // LoadLayoutForNpc reads from that table.
        if (npc != null)
        {
            GameManager.Instance.currentNpc = npc;
            SlotManager.Instance.LoadLayoutForNpc(npc.npcId);
        }
        else
        {
            // When the id is missing or unknown, currentNpc keeps its previous value.
            Debug.LogWarning($"[SaveManager] 저장된 NPC '{data.currentNpcId}'를 찾을 수 없습니다. 기본 시작 NPC로 진행합니다.");
        }

        Debug.Log("[SaveManager] 불러오기 완료");
        return true;
    }
    /// <summary>
    ///  저장된 포인트만 반환
    /// </summary>
    public static int GetSavedTrust(int defaultValue = 50)
    {
        // Each call parses the whole save again.
        SaveData data = LoadRawData();
        return data == null ? defaultValue : data.trust;
    }

    /// <summary>
    /// 저장 데이터 삭제 (새 게임 시)
    /// </summary>
    public static void DeleteSave() => PlayerPrefs.DeleteKey(SaveKey);
}
