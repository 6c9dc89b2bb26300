/// <summary>
/// Pairs an item with a count of that item.
/// </summary>
[System.Serializable]
public class ItemInEntrance
{
    public Item item;
    public int num;

    public ItemInEntrance(Item item, int num)
    {
        this.item = item;
        this.num = num;
    }
}
