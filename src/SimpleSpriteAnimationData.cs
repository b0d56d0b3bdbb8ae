/*
 * Serializable description of one named sprite animation, with its frames, playback speed and a
 * separate set of idle frames.
 */
using UnityEngine;

[System.Serializable]
public struct SimpleSpriteAnimationData
{
    public string Name;
    public Sprite[] Sprites;
    public float Speed;
    public Sprite[] IdleSprites;
}
