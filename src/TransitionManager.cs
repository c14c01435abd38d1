using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Changes scenes: raises OnSceneChangeStarted, fades the transition canvas in, loads the scene
/// and fades it out again. A clip given with the play scene is the one the song then plays.
/// </summary>
public class TransitionManager : Singleton<TransitionManager>
{
    public static event Action OnSceneChangeStarted;

    [SerializeField] private CanvasGroup transitionGroup;
    [SerializeField] private float fadeTime = 0.3f;

    private bool loading;

    public void LoadScene(int buildIndex, AudioClip clip = null)
    {
        if (loading)
            return;

        if (clip != null && SongLoader.songToLoad != null)
            SongLoader.songToLoad.clip = clip;

        OnSceneChangeStarted?.Invoke();
        StartCoroutine(Load(buildIndex));
    }

    private IEnumerator Load(int buildIndex)
    {
        loading = true;
        if (transitionGroup != null)
        {
            transitionGroup.gameObject.SetActive(true);
            yield return Fade(0, 1);
        }

        SkinLoader.LoadSkins();
        yield return new WaitUntil(SkinLoader.IsDoneLoading);
        yield return SceneManager.LoadSceneAsync(buildIndex);
        loading = false;

        if (transitionGroup != null)
        {
            yield return Fade(1, 0);
            transitionGroup.gameObject.SetActive(false);
        }
    }

    private IEnumerator Fade(float from, float to)
    {
        for (float t = 0; t < fadeTime; t += Time.unscaledDeltaTime)
        {
            transitionGroup.alpha = Mathf.Lerp(from, to, t / fadeTime);
            yield return null;
        }
        transitionGroup.alpha = to;
    }
}
