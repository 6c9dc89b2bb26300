/*
 * Item asset holding an ID, display name, description and sprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Item", menuName = "Scriptable Objects/Item")]
public class Item : ScriptableObject
{
    public string ID;
    public string itemName;
    public string description;
    public Sprite sprite;
}
