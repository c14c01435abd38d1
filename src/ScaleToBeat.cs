/*
 * Eases the object's local scale each frame toward a size picked from one audio band's level,
 * between scaleMinMax.x and scaleMinMax.y. The size is either a multiple of the starting scale or
 * a value turned into a vector by ToVector3.
 */
using UnityEngine;

public class ScaleToBeat : MonoBehaviour
{
    public TimeManager timeManager;
    public AudioPeer audioPeer;
    [SerializeField]
    private float lerpSpeed = 10;
    [SerializeField]
    private int band;
    public Vector2 scaleMinMax;
    [SerializeField]
    private bool multiplicative;
    private Vector3 startScale;
    private bool usingTimeManager;

    void Awake()
    {
        startScale = transform.localScale;
        usingTimeManager = timeManager != null;
    }

    void Update()
    {
        if (usingTimeManager)
        {
            // With a time manager, scaling waits until it has started and its audio time is no
            // longer negative.
            if (timeManager.GetCurrentAudioTime() < 0 || !timeManager.HasStarted)
            {
                return;
            }
        }

        if (audioPeer.MusicSource.time < .1f)
        {
            return;
        }

        // For example, scaleMinMax (1, 1.5) at band level 0.5 gives 1.25. Each frame, the scale
        // moves lerpSpeed × deltaTime of the remaining gap toward that size.
        var newSize = multiplicative ? startScale * GetScale() : GetScale().ToVector3();
        transform.localScale = Vector3.Lerp(transform.localScale, newSize, lerpSpeed * Time.deltaTime);
    }

    float GetScale()
    {
        return Mathf.Lerp(scaleMinMax.x, scaleMinMax.y, audioPeer.AudioBand(band));
    }
}
