/*
 * Grows an object from startScale to its authored scale over a span of song time.
 */
using UnityEngine;

public class ApproachCircle : MonoBehaviour
{
    [SerializeField] Vector3 startScale = Vector3.zero;
    private Vector3 endScale;

    float startTime;
    float endTime;

    TimeManager timeManager;

    private void Awake()
    {
        endScale = transform.localScale;
    }

    /// <summary>
    /// Must run before the first Update, which reads timeManager; the scale captured in Awake
    /// becomes the end scale.
    /// </summary>
    public void Scale(TimeManager songTime, float scaleTime)
    {
        timeManager = songTime;
        var currentTime = (float)timeManager.GetCurrentAudioTime();
        startTime = currentTime;
        endTime = currentTime + scaleTime;
        transform.localScale = startScale;
    }

    private void Update()
    {
        var currentTime = (float)timeManager.GetCurrentAudioTime();
        // InverseLerp clamps to 0–1, so the scale holds at the end value afterward; with scaleTime
        // 0.5 started at song time 10 it is halfway at 10.25.
        var t = Mathf.InverseLerp(startTime, endTime, currentTime);
        transform.localScale = Vector3.Lerp(startScale, endScale, t);
    }
}
