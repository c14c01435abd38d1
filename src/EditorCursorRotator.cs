/*
 * Spins this object about its forward axis by song position times the negated rotation speed,
 * showing the position two seconds ahead.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorCursorRotator : MonoBehaviour
{
    [SerializeField]
    private Slider songSlider;
    
    [SerializeField]
    private TimeManager timeManager;

    private float rotationsPerSecond;

    void Start()
    {
        rotationsPerSecond = -timeManager.song.difficultySettings.rotationSpeed;
    }

    void Update()
    {
        // Treats the slider value as a fraction of the clip: 0.5 of a 120 s clip gives 60 s.
        float songPosInSeconds = songSlider.value * timeManager.song.clip.length;

        // Offset the view a little
        songPosInSeconds += 2;
        transform.localRotation = Quaternion.AngleAxis(rotationsPerSecond * songPosInSeconds, Vector3.forward);
    }
}
