/*
 * Shows a star background during authored sections. Start queues the sections by startTime and
 * clears the activated flag. SpawnPrefabs instantiates the background at alpha 0 and finds the
 * Image on the ScoreManager's first child. EventUpdate is a two-state machine on the front
 * section: reaching startTime fades the stars in and the panel out, and reaching endTime reverses
 * both and moves on to the next section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityTemplateProjects;
using Utils;

[CreateAssetMenu(fileName = "StarsBackgroundEvent", menuName = "ScriptableObjects/CustomEvents/StarsBackgroundEvent")]
public class StarsBackgroundEvent : CustomSongEvent
{
    [Serializable]
    private class Section
    {
        public float startTime;
        public float endTime;
        public float startFadeTime = 5f;
        public float endFadeTime = 5f;

        public void StartCurrent()
        {
            var editor = FindObjectOfType<SongEditor>();
            if(editor == null)
                return;
            
            startTime = editor.TimelineTime;
        }
        
        public void EndCurrent()
        {
            var editor = FindObjectOfType<SongEditor>();
            if(editor == null)
                return;
            
            endTime = editor.TimelineTime;
        }
    }
    
    [SerializeField] private Section[] sections;
    [SerializeField] private GameObject starBackgroundPrefab;
    [SerializeField] private LeanTweenType tweenType;

    private Queue<Section> sectionQueue;

    private SpriteRenderer rend;
    private Image bottomRightPanel;

    /// <summary>
    /// Not serialized, so the in-play state never persists in the asset.
    /// </summary>
    [System.NonSerialized]
    private bool activated = false;
    
    public override void Start()
    {
        sectionQueue = sections.OrderBy(section => section.startTime).ToQueue();
        activated = false;
    }

    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {
        rend = Instantiate(starBackgroundPrefab, Vector3.zero, Quaternion.identity).GetComponent<SpriteRenderer>();
        rend.color = rend.color.WithAlpha(0);
        
        bottomRightPanel = FindObjectOfType<ScoreManager>().transform.GetChild(0).GetComponent<Image>();
    }

    public override void EventUpdate(float deltaTime)
    {
        if (sectionQueue.Count <= 0 || !PlayerPreferences.SpecialSectionEffects)
            return;

        var time = (float)timeManager.GetCurrentAudioTime();
        var currentSection = sectionQueue.Peek();
        
        // Only one branch runs per update, so if a frame is already past both bounds, the fade in
        // happens first and the fade out on the next update.
        if (!activated && time >= currentSection.startTime)
        {
            //activate bg
            FadeIn(currentSection.startFadeTime);
            
            activated = true;
        }
        else if (activated && time >= currentSection.endTime)
        {
            FadeOut(currentSection.endFadeTime);
            
            activated = false;
            sectionQueue.Dequeue();
        }
    }
    
    private void FadeIn(float duration)
    {
        // Each alpha is set to its start value before tweening so the fade always runs its full
        // range. Example: startFadeTime 5 takes the stars from 0 to 1 and the panel from 1 to 0
        // over 5 seconds.
        rend.color = rend.color.WithAlpha(0);
        rend.LeanColor(rend.color.WithAlpha(1), duration).setEase(tweenType);
        bottomRightPanel.color = bottomRightPanel.color.WithAlpha(1);
        bottomRightPanel.LeanColor(bottomRightPanel.color.WithAlpha(0), duration).setEase(tweenType);
    }

    private void FadeOut(float duration)
    {
        // Mirror of FadeIn, using endFadeTime.
        rend.color = rend.color.WithAlpha(1);
        rend.LeanColor(rend.color.WithAlpha(0), duration).setEase(tweenType);
        bottomRightPanel.color = bottomRightPanel.color.WithAlpha(0);
        bottomRightPanel.LeanColor(bottomRightPanel.color.WithAlpha(1), duration).setEase(tweenType);
    }
}
