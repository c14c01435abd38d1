/*
 * Per-song difficulty values; only health drain has a default, 3 per second.
 */
using System;

[Serializable]
public class DifficultySettings
{
    public float noteAppearTime;
    public float rotationSpeed;
    public float healthDrainPerSecond = 3f;
}
