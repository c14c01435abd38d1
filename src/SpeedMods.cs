/*
 * Applies the speed modifiers on Awake. Drowsy sets the music pitch and Time.timeScale to
 * DrowsySpeed. Rapid does the same with RapidSpeed, and also switches to the wet snapshot and sets
 * the mixer's Pitch to 0.8. OnDisable resets the mixer pitch and the time scale to 1.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SpeedMods : MonoBehaviour
{
    [SerializeField] 
    private AudioSource source;
    
    [SerializeField] 
    private AudioMixer musicMixer;
    [SerializeField] 
    private AudioMixerSnapshot normalSnapshot, wetSnapshot;
    private const string pitchStr = "Pitch";
    
    private void Awake()
    {
        // The normal snapshot is applied first, so a wet state from a previous run does not carry
        // over. Drowsy wins when both speed flags are set.
        normalSnapshot.TransitionTo(0f);
        if (GameModifiers.Drowsy)
        {
            source.pitch = GameModifiers.DrowsySpeed;
            Time.timeScale = GameModifiers.DrowsySpeed;
        }
        else if (GameModifiers.Rapid)
        {
            wetSnapshot.TransitionTo(0f);
            musicMixer.SetFloat(pitchStr, 0.8f);
            source.pitch = GameModifiers.RapidSpeed;
            Time.timeScale = GameModifiers.RapidSpeed;
        }
    }
    
    private void OnDisable()
    {
        musicMixer.SetFloat(pitchStr, 1f);
        Time.timeScale = 1f;
    }
}
