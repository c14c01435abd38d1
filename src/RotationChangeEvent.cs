/*
 * Registers a custom song event whose Start, SpawnPrefabs and EventUpdate hooks are all empty, so
 * it changes nothing when played.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RotationChangeEvent",
    menuName = "ScriptableObjects/CustomEvents/RotationChangeEvent")]
public class RotationChangeEvent : CustomSongEvent
{
    public override void Start()
    {
        
    }

    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {
        
    }

    public override void EventUpdate(float deltaTime)
    {
        
    }
}
