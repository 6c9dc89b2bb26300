/*
 * Defines an NPC data asset, made from the asset menu, holding an id, a name, a portrait, the
 * trust it requires and its starting items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "NPC", menuName = "Scriptable Objects/NPC")]
public class NPC : ScriptableObject
{
    public string npcId;
    public string npcName;
    public Sprite portrait;
    
    public int requiredTrust = 0;

    public List<StartingItemEntry> startingItems;
}
