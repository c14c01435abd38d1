/*
 * Instantiates the assigned CustomEventBehaviour prefab at spawn time and passes it the event's
 * shared scene references through Init.
 */
using UnityEngine;

/// <summary>
/// Spawns a behaviour. In itself, this event doesn't do anything.
/// </summary>
[CreateAssetMenu(fileName = "BehaviourSpawnerEvent", menuName = "ScriptableObjects/CustomEvents/BehaviourSpawnerEvent")]
public class BehaviourSpawnerEvent : CustomSongEvent
{
    [SerializeField]
    private CustomEventBehaviour behaviour;

    public override void Start()
    {

    }

    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {
        var behaviour = Instantiate(this.behaviour);
        behaviour.Init(timeManager, audioPeer, leftDisc, rightDisc, mainCanvas);
    }

    public override void EventUpdate(float deltaTime)
    {

    }
}
