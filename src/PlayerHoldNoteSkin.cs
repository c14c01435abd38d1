using Shapes;
using UnityEngine;

public class PlayerHoldNoteSkin : PlayerSkin
{
    // Enum to specify which hold note part this represents
    private enum HoldNotePart
    {
        Start,
        Body,
        End
    }

    // Inspector field to specify what hold note part this represents
    [SerializeField] private HoldNotePart holdNotePart;

    protected override void ApplySkin(Object skin)
    {
        // Spawn the preview object
        HoldNoteSkinBundle noteSkin = (skin as GameObject).GetComponent<HoldNoteSkinBundle>();

        GameObject holdNotePreview;
        switch (holdNotePart)
        {
            case HoldNotePart.Start:
                holdNotePreview = noteSkin.holdStartPrefab;
                break;
            case HoldNotePart.Body:
                holdNotePreview = noteSkin.holdBodyPrefab;
                break;
            case HoldNotePart.End:
                holdNotePreview = noteSkin.holdEndPrefab;
                break;
            default:
                holdNotePreview = null;
                break;
        }

        GameObject previewObject = Instantiate(holdNotePreview, transform.position, transform.rotation);

        // Handle being in an Editor's Preview Box
        if (previewObject.TryGetComponent(out ScaleToBeat result))
        {
            result.audioPeer = audioPeer;
            result.timeManager = timeManager;
        }

        PostProcessSpawnedSkin(previewObject); // Set up the bundle and cutoffs
    }

    protected override void PostProcessSpawnedSkin(GameObject spawnedSkin)
    {
        spawnedSkin.transform.SetParent(transform); // Parent the skin to the slot for future caching
        spawnedSkin.transform.localScale = Vector3.one; // Fix an Editor issue in which the skin's size is different from the HNP

        // Set the body of the note
        if (spawnedSkin.TryGetComponent(out HoldBody newHoldBody))
        {
            HoldBody currentHoldBody = GetComponent<HoldBody>();

            currentHoldBody.DisableAllRenderers();
            newHoldBody.Init(currentHoldBody);
        }
        else
        {
            GetComponent<ShapeRenderer>().enabled = false;
        }

        // Set the cutoff
        HiddenNoteBehaviour hiddenNote = GetComponentInParent<HiddenNoteBehaviour>();

        if (hiddenNote != null)
        {
            hiddenNote.InitShapes();
        }
    }
}
