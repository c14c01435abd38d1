/*
 * Loads the custom song queued in the static customMapToLoad. Start hides the cursor and starts a
 * coroutine that builds the song's assets. On success the song goes to the TimeManager, which is
 * activated while this loader deactivates, and the queue is cleared. On failure the error object
 * is shown, the message is logged and scene 1 is loaded via WaitUtils.Wait(5, ...). NewMap
 * configures a fresh Song with default bpm, offset, difficulty settings and empty note and event
 * arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class EditorMapLoader : MonoBehaviour
{
    [SerializeField]
    private CustomCursor cursor;

    [SerializeField]
    private TimeManager timeManager;

    [Space]
    [SerializeField]
    private GameObject errorGameobject;

    public static CustomSong customMapToLoad;

    public void Start()
    {
        cursor.Disable();

        try
        {
            if (customMapToLoad != null)
            {
                StartCoroutine(CreateCustomMapCoroutine());
            }
        }
        catch (Exception e)
        {
            errorGameobject.SetActive(true);
            WaitUtils.Wait(5, false, () => { Singleton<TransitionManager>.instance.LoadScene(1); });
            Debug.LogError(e.Message);
            // Rethrows after showing the error, so the exception still propagates.
            throw;
        }
        
    }

    private IEnumerator CreateCustomMapCoroutine()
    {
        // Steps the nested asset loading by hand, so an exception at any step reaches the catch below.
        var steps = new Stack<IEnumerator>();
        steps.Push(customMapToLoad.CreateAssets());
        while (steps.Count > 0)
        {
            object step;
            try
            {
                // Each pass advances the top enumerator; a finished one is popped so its parent
                // resumes on the next pass.
                if (!steps.Peek().MoveNext())
                {
                    steps.Pop();
                    continue;
                }
                step = steps.Peek().Current;
            }
            catch (Exception e)
            {
                errorGameobject.SetActive(true);
                WaitUtils.Wait(5, false, () => { Singleton<TransitionManager>.instance.LoadScene(1); });
                Debug.LogError(e.Message);
                yield break;
            }

            // A yielded enumerator is run inline by pushing it; any other value, such as a wait
            // instruction, is yielded to Unity.
            if (step is IEnumerator nested)
                steps.Push(nested);
            else
                yield return step;
        }

        LoadMap(customMapToLoad);
        // Cleared only after a successful load.
        customMapToLoad = null;
    }

    public void LoadMap()
    {
    }

    public void NewMap()
    {
        Song song = ScriptableObject.CreateInstance<Song>();
        song.bpm = 128;
        song.firstBeatOffsetInMs = -35;

        song.difficultySettings = new DifficultySettings
        {
            noteAppearTime = 0.75f,
            rotationSpeed = 65
        };

        song.leftDiscNotes = Array.Empty<Note>();
        song.rightDiscNotes = Array.Empty<Note>();

        song.songEvents = Array.Empty<SongEvent>();
    }

    private void LoadMap(Song song)
    {
        timeManager.song = song;
        timeManager.gameObject.SetActive(true);            
        this.gameObject.SetActive(false);
    }
}
