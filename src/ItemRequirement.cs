using UnityEngine;

/// <summary>
/// NPC가 단일 아이템을 받으려면 총 몇 개 필요하고 지금 몇 개 받았나
/// </summary>
[System.Serializable]
public class ItemRequirement
{
    public int requiredAmount;
    public int submittedAmount;
    public bool IsComplete => submittedAmount >= requiredAmount;

    public ItemRequirement(int requiredAmount, int submittedAmount = 0)
    {
        this.requiredAmount = requiredAmount;
        this.submittedAmount = submittedAmount;
    }

    public void Submit(int amount)
    {
        // Surplus is dropped. With 3 required and 2 submitted, Submit(5) leaves 3.
        submittedAmount = Mathf.Min(submittedAmount + amount, requiredAmount);
    }
}
