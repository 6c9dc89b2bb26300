using System;

/// <summary>
/// 初期所持アイテムとその個数
/// </summary>
[Serializable]
public class StartingItemEntry
{
    /// <summary>
    /// Serializable so Unity can edit and save these pairs in the inspector.
    /// </summary>
    public Item item;
    public int amount;
}
