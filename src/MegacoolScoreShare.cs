/*
 * Shares a screenshot of the result screen with a score message through Megacool. Start keeps
 * endingScore in step with ScoreManager.ScoreUpdate and shows the share button only for scores
 * above 1. ShareScore hides the configured objects and requests the screenshot, then a coroutine
 * turns those objects back on a few frames later.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;
using UnityTemplateProjects;

public class MegacoolScoreShare : MonoBehaviour
{
    [SerializeField] private ScoreManager scoreManager;
    [SerializeField] private TimeManager timeManager;
    [SerializeField] private GameObject[] disableForScreenshotsGameobjects;
    [SerializeField] private GameObject shareButton;
    private float endingScore;

    private void Start()
    {
        Megacool.Instance.Start();
        
        scoreManager.ScoreUpdate += (int score) =>
        {
            endingScore = score;
            shareButton.SetActive(score > 1);
        };
    }

    public void ShareScore()
    {
        disableForScreenshotsGameobjects.ForEach((go) => 
        {
            go.SetActive(false);
            // Turning scaleOnEnable off stops the ScaleTween from animating when
            // TurnGameobjectsBackOn re-enables the object.
            if (go.TryGetComponent(out ScaleTween tween))
            {
                tween.scaleOnEnable = false;
            }
        });

        Megacool.Instance.GifColorTable = Megacool.GifColorTableType.GifColorTableAnalyzeFirst;
        // The #0 000 000 format groups digits with spaces: 1234567 becomes "1 234 567" and 500
        // becomes "0 000 500".
        Megacool.Instance.ShareScreenshot(new MegacoolRecordingConfig(), new MegacoolShareConfig()
        {
            Message = $"Can you beat my score of {endingScore:#0 000 000} on {timeManager.song.Artist} - {timeManager.song.DisplayName} in Twin Edge?",
            Strategy = MegacoolSharingStrategy.LINK,
            ModalTitle = "Share score"
        });

        StartCoroutine(TurnGameobjectsBackOn());
    }

    private IEnumerator TurnGameobjectsBackOn() 
    {
        // The wait is five times the last frame's duration, in real time, so Time.timeScale does
        // not stretch it.
        yield return new WaitForSecondsRealtime(Time.deltaTime * 5);

        disableForScreenshotsGameobjects.ForEach((go) => 
        {
            go.SetActive(true);
            if (go.TryGetComponent(out ScaleTween tween))
            {
                // The scale is applied by hand while scaleOnEnable is off, and the flag is then
                // restored for later enables.
                tween.Scale(0, false);
                tween.scaleOnEnable = true;
            }
        });
    }
}
