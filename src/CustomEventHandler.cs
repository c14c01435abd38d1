/*
 * Drives the song's custom events through the MonoBehaviour lifecycle. Awake gives each event its
 * references and spawns its prefabs, then resets the shared Blit settings. Start calls each
 * event's Start, and Update and LateUpdate forward the frame's delta time. Execution order −98
 * runs these callbacks ahead of scripts with higher order values.
 */
using UnityEngine;

[DefaultExecutionOrder(-98)]
public class CustomEventHandler : MonoBehaviour
{
    [SerializeField] private TimeManager timeManager;
    [SerializeField] private AudioPeer audioPeer;
    [SerializeField] private DiscController leftDisc;
    [SerializeField] private DiscController rightDisc;
    [SerializeField] private Canvas mainCanvas;

    private CustomSongEvent[] events;

    private void Awake()
    {
        events = timeManager.song.customEvents;
        if (events == null)
        {
            // Disabling here means Update and LateUpdate, which loop without a null check, never
            // run on a null array.
            enabled = false;
            return;
        }

        foreach (CustomSongEvent customSongEvent in events)
        {
            customSongEvent.Init(timeManager, audioPeer, leftDisc, rightDisc, mainCanvas);
            customSongEvent.SpawnPrefabs(this);
        }


        // Reset those two so different custom events can use them in a way without confliciting with each other
        Blit.disableBlit = true;
        Blit.overrideBlitMaterial = null;
    }

    private void Start()
    {
        if (events == null)
        {
            return;
        }
        
        foreach (CustomSongEvent customSongEvent in events)
        {
            customSongEvent.Start();
        }
    }
    
    private void Update()
    {
        foreach (CustomSongEvent customSongEvent in events)
        {
            customSongEvent.EventUpdate(Time.deltaTime);
        }
    }

    private void LateUpdate()
    {
        foreach (CustomSongEvent customSongEvent in events)
        {
            customSongEvent.EventLateUpdate(Time.deltaTime);
        }
    }
}
