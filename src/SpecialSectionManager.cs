/*
 * Adds extra effects during the song's special sections. Sections are queued by start time, and
 * Update handles only the front one: it starts the section at its start time and ends and dequeues
 * it at its end time. While a section runs, the playfield scale pulses with an audio band.
 * Starting raises the vignette maximum and both score text sizes and fades post processing in.
 * Ending restores the values saved in Start, tweens the playfield back and fades post processing
 * out. Click bursts from both spawners get extra particles only during a section.
 */
using System.Collections.Generic;
using System.Linq;
using Lean.Pool;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityTemplateProjects;

public class SpecialSectionManager : MonoBehaviour
{
    [SerializeField] private TimeManager timeManager;
    [SerializeField] private AudioPeer audioPeer;
    [SerializeField] private NoteSpawner leftSpawner;
    [SerializeField] private NoteSpawner rightSpawner;

    [Space]
    [SerializeField] private Transform player;
    [FormerlySerializedAs("maxSize")] public float         maxSizeMultiplier = 1.1f;
    [SerializeField]                 private float sizeLerpSpeed    = 10;
    [SerializeField]                 private int   bandToListen;
    
    [Space]
    [SerializeField] private ScaleToBeat vignette;
    [SerializeField] private float       vignetteMax       = 1.1f;

    [Space]
    [SerializeField] private float scoreTextScaleSize = 2.5f;

    [Space]
    [SerializeField] private ParticleSystem clickParticles;

    [SerializeField] private ParticleSystem ambientParticles;

    [SerializeField] private Volume postProcessing;
    [SerializeField] private float postProcessingTweenTime = 0.5f;
    
    private Song song => timeManager.song;

    private Queue<SpecialSection> sections;
    private bool startedSection;
    private float vignetteStart;
    private float scoreTextScaleStart;
    private NoteClicker leftClicker, rightClicker;
    
    private int postProcessTweenId;
    private int playerTweenId;
    
    private void Start()
    {
        sections = song.specialSections.OrderBy(section => section.startTime).ToQueue();

        startedSection = false;

        leftSpawner.OnClickParticlesSpawn += ClickParticles;
        rightSpawner.OnClickParticlesSpawn += ClickParticles;

        leftClicker = leftSpawner.GetComponent<NoteClicker>();
        rightClicker = rightSpawner.GetComponent<NoteClicker>();
        
        // Saved before any section runs, so EndSection can restore them.
        vignetteStart = vignette.scaleMinMax.y;
        scoreTextScaleStart = leftClicker.statusTextStartScale;
    }

    private void Update()
    {
        if (sections.Count <= 0) return;

        float currentTime = (float) timeManager.GetCurrentAudioTime();
        var currentSection = sections.Peek();
        if (!startedSection && currentTime >= currentSection.startTimeInSec)
        {
            StartSection();
        }


        // Both checks can pass in the same frame, so a section shorter than one frame still starts
        // and ends.
        if (startedSection && currentTime >= currentSection.endTimeInSec)
        {
            EndSection();
            sections.Dequeue();
        }
        
        if (startedSection && PlayerPreferences.SpecialSectionEffects)
        {
            ScaleOrtographicSizeToBeat();
        }
    }

    private void StartSection()
    {
        startedSection = true;
        
        ambientParticles.Play();

        // With effects off only the ambient particles run; EndSection later writes back the saved
        // values, which leaves them unchanged.
        if (!PlayerPreferences.SpecialSectionEffects)
        {
            return;
        }
        
        vignette.scaleMinMax.y = vignetteMax;

        leftClicker.statusTextStartScale = scoreTextScaleSize;
        rightClicker.statusTextStartScale = scoreTextScaleSize;
        
        postProcessing.gameObject.SetActive(true);
        // Cancelling first keeps a fade-out from the last section from completing later and
        // deactivating the volume again.
        LeanTween.cancel(postProcessTweenId);
        postProcessTweenId = postProcessing.LeanWeight(0, 1, postProcessingTweenTime).uniqueId;
    }

    private void EndSection()
    {
        startedSection = false;
        
        LeanTween.cancel(playerTweenId);
        // Any earlier scale tween is cancelled first, so only one tween scales the player back to
        // the base size over 0.5 s.
        playerTweenId = player.LeanScale(PlayfieldScaler.currentScale.ToVector3(), 0.5f).uniqueId;
        
        ambientParticles.Stop();

        vignette.scaleMinMax.y = vignetteStart;
        leftClicker.statusTextStartScale = scoreTextScaleStart;
        rightClicker.statusTextStartScale = scoreTextScaleStart;
        
        LeanTween.cancel(postProcessTweenId);
        postProcessTweenId = postProcessing.LeanWeight(1, 0, postProcessingTweenTime).setOnComplete(() =>
        {
            postProcessing.gameObject.SetActive(false);
        }).uniqueId;
    }

    private void ScaleOrtographicSizeToBeat()
    {
        if (timeManager.GetCurrentAudioTime() < 0 || !timeManager.HasStarted)
        {
            return;
        }

        // Mathf.Lerp clamps the band level to 0..1. With a base of 1, a multiplier of 1.1 and a
        // level of 0.5, the target is 1.05.
        Vector3 newScale = Mathf
                          .Lerp(PlayfieldScaler.currentScale, PlayfieldScaler.currentScale * maxSizeMultiplier,
                                audioPeer.AudioBand(bandToListen))
                          .ToVector3();
        // Moves toward the target by a share of sizeLerpSpeed times the frame time, which smooths
        // sudden jumps in the band.
        player.transform.localScale =
            Vector3.Lerp(player.transform.localScale, newScale, Time.deltaTime * sizeLerpSpeed);
    }

    private void ClickParticles(Transform parent)
    {
        if (!startedSection) return;
        // Unparented so the burst survives the note being despawned; it returns to the pool after
        // 3 seconds.
        var particles = LeanPool.Spawn(this.clickParticles, parent.position, parent.rotation, parent);
        particles.transform.SetParent(null);
        LeanPool.Despawn(particles.gameObject, 3);
    }
}
