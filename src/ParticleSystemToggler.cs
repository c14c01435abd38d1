/*
 * Shows or hides its own object according to the particle preference chosen by particleType,
 * re-reading it on the shared particle event.
 */
using UnityEngine;

public class ParticleSystemToggler : MonoBehaviour
{
    [SerializeField] ParticleType particleType = ParticleType.Ambient;

    void Start()
    {
        Toggle();
    }

    void Awake()
    {
        // Subscribed from Awake to OnDestroy because Toggle can deactivate this object and must
        // still be able to reactivate it.
        PlayerPreferences.OnParticlesChanged += Toggle;
    }

    void OnDestroy()
    {
        PlayerPreferences.OnParticlesChanged -= Toggle;
    }

    void Toggle()
    {
        gameObject.SetActive(IsOn());
    }

    bool IsOn()
    {
        // All three particle settings share one event with no value, so each instance looks up
        // only its own flag. An unlisted type counts as off.
        return particleType switch
        {
            ParticleType.Note => PlayerPreferences.NoteParticles,
            ParticleType.Song => PlayerPreferences.SongParticles,
            ParticleType.Ambient => PlayerPreferences.AmbientParticles,
            _ => false,
        };
    }

    enum ParticleType
    {
        Note,
        Song,
        Ambient
    }
}
