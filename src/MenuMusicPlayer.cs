/*
 * Plays menu music on one AudioSource and changes tracks by fading the volume out, swapping the
 * clip and fading it back in. Volume fades are LeanTween tweens. Only the latest tween id is kept,
 * so each new fade cancels the one before it. A scene change started by TransitionManager triggers
 * a longer fade-out.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuMusicPlayer : MonoBehaviour
{
    [SerializeField] private AudioSource src;
    [SerializeField] private float fadeTime = 0.5f;
    [SerializeField] private float sceneChangeFadeTime = 1.5f;
    private Coroutine currentCoroutine;
    private int currentTweenId;
    /// <summary>
    /// Playback progress from 0 to 1, or 0 when no clip is set. MenuPlaylistPlayer uses it to
    /// detect the end of a track.
    /// </summary>
    public float NormalisedPlayTime => (src.clip == null) ? 0 : Mathf.Clamp01(src.time / src.clip.length);

    private void Awake()
    {
        TransitionManager.OnSceneChangeStarted += SceneChangeFadeout;
    }


    private void OnDestroy()
    {
        TransitionManager.OnSceneChangeStarted -= SceneChangeFadeout;
    }

    private void SceneChangeFadeout()
    {
        FadeOutVolume(sceneChangeFadeTime);
    }

    private void FadeOutVolume(float fadeTimeOverride = 0)
    {
        // An override of 0 means the default fadeTime is used.
        var time = fadeTimeOverride == 0 ? fadeTime : fadeTimeOverride;
        LeanTween.cancel(currentTweenId);
        currentTweenId = src.LeanVolume(0, time).uniqueId;
    }

    private void FadeInVolume(float fadeTimeOverride = 0)
    {
        var time = fadeTimeOverride == 0 ? fadeTime : fadeTimeOverride;
        LeanTween.cancel(currentTweenId);
        currentTweenId = src.LeanVolume(1, time).uniqueId;
    }


    public void CrossfadeClip(AudioClip clip, float previewTime = 0)
    {
        if (currentCoroutine != null)
            StopCoroutine(currentCoroutine);

        // If the same clip is requested at time 0, playback is not restarted. The volume is only
        // faded back up if it was lowered.
        if (previewTime == 0 && clip == src.clip)
        {
            if (src.volume < 1)
                FadeInVolume(0);

            return;
        }

        // Audio data loading starts before the fade-out so it can progress during the wait.
        clip.LoadAudioData();
        currentCoroutine = StartCoroutine(CrossfadeCoroutine(clip, previewTime));
    }


    /// <summary>
    /// Each half of the crossfade waits fadeTime. A new CrossfadeClip call stops this coroutine
    /// midway, and its FadeOutVolume cancels the running tween.
    /// </summary>
    private System.Collections.IEnumerator CrossfadeCoroutine(AudioClip clip, float previewTime)
    {
        FadeOutVolume(0);
        yield return new WaitForSeconds(fadeTime);
        src.Stop();
        src.clip = clip;
        src.time = previewTime;
        src.Play();
        FadeInVolume(0);
        yield return new WaitForSeconds(fadeTime);

        currentCoroutine = null;
    }


    /// <summary>
    /// This flag makes repeated Pause or Play calls do nothing.
    /// </summary>
    private bool paused = false;

    public void Pause()
    {
        if (paused) return;
        paused = true;
        src.Pause();
    }

    public void Play()
    {
        if (!paused) return;
        paused = false;
        src.UnPause();
    }
}
