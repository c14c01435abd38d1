/*
 * Writes a particle system as its object name followed by Particles, and reads such a name back by
 * looking it up in ParticlesLoader. For example, an object named Stars is written as
 * StarsParticles, which is one of the loader's addresses.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class SongParticlesJsonConverter : JsonConverter<ParticleSystem>
{
    public override void WriteJson(JsonWriter writer, ParticleSystem particleSystem, JsonSerializer serializer)
    {
        string identifier = particleSystem.name + "Particles";
        
        writer.WriteValue(identifier);
    }

    public override ParticleSystem ReadJson(JsonReader reader, Type objectType, ParticleSystem existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        string str = (string)reader.Value;
        // A blank value reads as no particle system; any other name depends on the loader having
        // finished that load.
        if (string.IsNullOrWhiteSpace(str))
            return null;

        return ParticlesLoader.GetParticles(str);
    }

    public override bool CanRead { get { return true; } }
    public override bool CanWrite { get { return true; } }
}
