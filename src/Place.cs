/*
 * Serializable place record: an ID, a display name and a sprite.
 */
using UnityEngine;
using System;

[System.Serializable]
public class Place
{
    public string placeId;
    public string placeName;
    public Sprite placeSprite;
}
