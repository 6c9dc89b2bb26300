/*
 * Tracks a timed task where each required item has its own submitted count, so items can arrive in
 * any order and in parts; the task is complete once every requirement is met.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ★주문형★
/// 유저가 여러 장소를 돌면서 아이템들을 모아서 NPC에게 제출하는 구조
/// </summary>
[System.Serializable]
public class TodoTask
{
    public string taskId;
    public string npcId;
    public Place place;
    public string message;
    public Dictionary<Item, ItemRequirement> requiredItems;
    public int timeLimitMinutes;
    public int elapsedMinutes;
    public bool isFailed;

    /// <summary>
    /// Never negative: once elapsed time passes the limit it reads 0.
    /// </summary>
    public int RemainingMinutes => Mathf.Max(0, timeLimitMinutes - elapsedMinutes);

    public bool IsAllComplete()
    {
        foreach (var requirement in requiredItems.Values)
        {
            if (!requirement.IsComplete)
                return false;
        }

        return true;
    }

    public void SubmitItem(Item item, int amount)
    {
        // Items absent from requiredItems are ignored, and Submit caps the count at the required
        // amount.
        if (requiredItems.TryGetValue(item, out var requirement))
        {
            requirement.Submit(amount);
        }
    }

    public int CalculateScore(int maxScore = 100)
    {
        if (isFailed) return 0;
        float ratio = Mathf.Clamp01(1f - elapsedMinutes / (float)timeLimitMinutes);
        return Mathf.RoundToInt(maxScore * ratio);
    }
}
