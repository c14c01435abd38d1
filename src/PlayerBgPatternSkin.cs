/*
 * Shows a loaded texture as the background pattern by wrapping the whole texture in a
 * center-pivoted sprite on this object's SpriteRenderer.
 */
using UnityEngine;

public class PlayerBgPatternSkin : PlayerSkin
{
    protected override void ApplySkin(Object skin)
    {
        Texture2D textureLoaded = (Texture2D)skin;
        Sprite newSprite = Sprite.Create(textureLoaded, new Rect(0.0f, 0.0f, textureLoaded.width, textureLoaded.height), new Vector2(0.5f, 0.5f));
        GetComponent<SpriteRenderer>().sprite = newSprite;
    }
}
