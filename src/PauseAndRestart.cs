using UnityEngine;

/// <summary>
/// The play scene's pause and restart control; Percentage is the share of the map played, 0 to 100.
/// </summary>
public class PauseAndRestart : MonoBehaviour
{
    [SerializeField] private TimeManager timeManager;

    public double Percentage
    {
        get
        {
            float length = timeManager.song.Length();
            if (length <= 0)
                return 0;
            return Mathf.Clamp01((float)timeManager.GetCurrentAudioTime() / length) * 100.0;
        }
    }
}
