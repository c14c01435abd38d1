/*
 * Pairs a particle prefab with a duration in seconds, and spawns a copy at the prefab's position
 * when particle effects are turned on in player preferences.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public struct TimedParticles
{
    public float duration;
    public ParticleSystem particles;

    public ParticleSystem SpawnParticles()
    {
        if (!PlayerPreferences.SongParticles)
            return null;

        ParticleSystem system = GameObject.Instantiate(particles, particles.transform.position, Quaternion.identity);
            
        ParticleSystem.MainModule main = system.main;
        main.duration = duration;

        // The first child's particle system also gets the duration, so the prefab needs at least
        // one child that has one.
        ParticleSystem.MainModule mainChild = system.transform.GetChild(0).GetComponent<ParticleSystem>().main;
        mainChild.duration = duration;

        system.Play();
            
        // The copy is destroyed one second after its duration ends.
        UnityEngine.Object.Destroy(system.gameObject, duration + 1);

        return system;
    }
}
