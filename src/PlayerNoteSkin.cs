/*
 * Keeps the default note active, nests the skin inside it, hides the note's own shape, and
 * re-initialises hidden-note cutoff shapes when a HiddenNoteBehaviour parent exists.
 */
using UnityEngine;

public class PlayerNoteSkin : PlayerSkin
{
    private void Awake()
    {
        disableOnSwap = false;
    }

    protected override void PostProcessSpawnedSkin(GameObject spawnedSkin)
    {
        spawnedSkin.transform.SetParent(transform);
        spawnedSkin.transform.localScale = Vector3.one;

        GetComponent<Shapes.ShapeRenderer>().enabled = false;

        HiddenNoteBehaviour hiddenNote = GetComponentInParent<HiddenNoteBehaviour>();

        if (hiddenNote != null)
        {
            hiddenNote.InitShapes();
        }
    }
}
