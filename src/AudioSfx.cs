/*
 * Inspector-configured sound effect that plays its clip through AudioManager. Volume and pitch are
 * either fixed, or drawn from their range whenever the matching range flag is set.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioSfx
{
	[SerializeField]
	private AudioClip clip;

	[SerializeField]
	private float volume = 1f;

	[SerializeField]
	private Vector2 volumeRange = new Vector2(0.9f, 1.1f);

	[SerializeField]
	private float pitch = 1f;

	[SerializeField]
	private Vector2 pitchRange = new Vector2(0.9f, 1.1f);

	[SerializeField]
	private bool rangeVolume;

	[SerializeField]
	private bool rangePitch;

	public float Volume
	{
		get
		{
			if (!rangeVolume)
			{
				return volume;
			}
			// Each read builds a new Squirrel3 with argument 0 before drawing from volumeRange.
			return new Squirrel3(0).Range(volumeRange.x, volumeRange.y);
		}
	}

	public float Pitch
	{
		get
		{
			if (!rangePitch)
			{
				return pitch;
			}
			return new Squirrel3(0).Range(pitchRange.x, pitchRange.y);
		}
	}

	public void Play()
	{
		if (!(clip == null))
		{
			AudioManager.Play(clip, Volume, Pitch);
		}
	}
}
