/*
 * Asset pairing an identifier taken from its asset name with a sprite.
 */
using UnityEngine;

public class CollectObjInfo 
    : ScriptableObject
{
    public string Id => name;
    public Sprite mSprite;
}
