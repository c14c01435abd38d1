/*
 * Switches the editor between modes, each owning an array of GameObjects. ChangeMode hides all
 * four arrays, activates the selected one, tweens the indicator to that mode's button x position
 * and raises OnEditorModeChanged. The public ChangeTo methods are single-mode entry points.
 * WorkshopUpload has no array or case, so selecting it hides every group and leaves the indicator
 * where it is, while still raising the event.
 */
using System;
using Sirenix.Utilities;
using UnityEngine;

public class SongEditorModeManager : MonoBehaviour
{
    [SerializeField] private GameObject[] mainObjects, timingObjects, setupObjects, customEventsObjects;

    [SerializeField] private Transform mainButton, timingButton, setupButton, customEventsButton, indicator;

    public event Action<EditorMode> OnEditorModeChanged;
    
    [SerializeField] private AutoTween indicatorMoveTween;
    public EditorMode currentEditorMode;

    public enum EditorMode
    {
        Main,
        Timing,
        Setup,
        WorkshopUpload,
        CustomEvents
    }

    private void Start()
    {
        // Forced because Main is the enum's default value, so an unforced call would return early
        // and nothing would be shown.
        ChangeMode(EditorMode.Main, true);
    }

    public void ChangeToMain()
    {
        ChangeMode(EditorMode.Main);
    }

    public void ChangeToTiming()
    {
        ChangeMode(EditorMode.Timing);
    }

    public void ChangeToSetup()
    {
        ChangeMode(EditorMode.Setup);
    }
    public void ChangeToWorkshopUpload()
    {
        ChangeMode(EditorMode.WorkshopUpload);
    }
    
    public void ChangeToCustomEvents()
    {
        ChangeMode(EditorMode.CustomEvents);
    }

    private void ChangeMode(EditorMode mode, bool force = false)
    {
        // Reselecting the current mode does nothing and raises no event.
        if (mode == currentEditorMode && !force) return;


        currentEditorMode = mode;

        mainObjects.ForEach(go => go.SetActive(false));
        timingObjects.ForEach(go => go.SetActive(false));
        setupObjects.ForEach(go => go.SetActive(false));
        customEventsObjects.ForEach(go => go.SetActive(false));

        // Modes without a case keep the indicator's current x.
        float newPos = indicator.transform.position.x;

        switch (currentEditorMode)
        {
            case EditorMode.Main:
                mainObjects.ForEach(go => go.SetActive(true));
                newPos = mainButton.transform.position.x;
                break;
            case EditorMode.Timing:
                timingObjects.ForEach(go => go.SetActive(true));
                newPos = timingButton.transform.position.x;
                break;
            case EditorMode.Setup:
                setupObjects.ForEach(go => go.SetActive(true));
                newPos = setupButton.transform.position.x;
                break;
            case EditorMode.CustomEvents:
                customEventsObjects.ForEach(go => go.SetActive(true));
                newPos = customEventsButton.transform.position.x;
                break;
        }


        indicatorMoveTween.Play(indicator.LeanMoveX(newPos, indicatorMoveTween.time));

        OnEditorModeChanged?.Invoke(currentEditorMode);
    }
}
