/*
 * Defines an ordered delivery task: items are handed over one entry at a time, with currentIndex
 * marking the next entry, and finishing faster earns a higher score.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// ★주문형★
/// 유저가 여러 장소를 돌면서 아이템들을 모아서 NPC에게 제출하는 구조
/// </summary>
[System.Serializable]
public class GiveItemEntry
{
    public Item item;
    public int amount;
}

[System.Serializable]
public class GiveTask
{
    public string taskId;
    public string npcId;
    public Place place;
    public string message;
    public List<GiveItemEntry> itemsToGive;
    public int currentIndex;
    public int timeLimitMinutes;
    public int elapsedMinutes;
    public bool isFailed;

    public bool IsAllGiven => currentIndex >= itemsToGive.Count;
    public GiveItemEntry CurrentEntry => IsAllGiven ? null : itemsToGive[currentIndex];

        public int CalculateScore(int maxScore = 100)
    {
        if (isFailed) return 0;
        // Score falls linearly with elapsed time and is clamped: limit 60, elapsed 15 gives 75;
        // elapsed past the limit gives 0.
        float ratio = Mathf.Clamp01(1f - elapsedMinutes / (float)timeLimitMinutes);
        return Mathf.RoundToInt(maxScore * ratio);
    }
}
