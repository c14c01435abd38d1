using UnityEngine;

/// <summary>
/// The full-screen pass settings that custom events switch on; the renderer reads them.
/// </summary>
public static class Blit
{
    public static bool disableBlit = true;
    public static Material overrideBlitMaterial;
}
