/*
 * Swaps the DiscController's hit sound for the loaded skin's audio clip.
 */
using UnityEngine;

public class PlayerHitsoundSkin : PlayerSkin
{
    protected override void ApplySkin(Object skin)
    {
        AudioClip skinClip = skin as AudioClip;
        GetComponent<DiscController>().hitSoundClip = skinClip;
    }
}
