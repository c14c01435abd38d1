/*
 * Plays one-shot clips from a pool of AudioSources parented under a container that persists across
 * scene loads. Each play takes a free source, growing the pool when none is free. The source goes
 * to the given mixer group, or else to the SFX group of the MasterMixer resource. It returns to
 * the free queue after the clip's length adjusted for pitch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public static class AudioManager
{
	private static readonly string MixerString = "MasterMixer";

	private static readonly string MixerGroupString = "SFX";

	private static GameObject audioSourceContainer;

	private static AudioMixerGroup defaultGroup;

	private static Queue<AudioSource> freeAudioSources = new Queue<AudioSource>();

	private static List<AudioSource> playingAudioSources = new List<AudioSource>();

	private static GameObject AudioSourceContainer
	{
		get
		{
			// First access creates the container, keeps it across loads and pre-fills five
			// sources. CreateNewSource reads this property as well, but the field is already set
			// by then, so the call does not recurse.
			if (audioSourceContainer != null)
			{
				return audioSourceContainer;
			}
			audioSourceContainer = new GameObject("AudioManager");
			Object.DontDestroyOnLoad(audioSourceContainer);
			for (int i = 0; i < 5; i++)
			{
				CreateNewSource();
			}
			return audioSourceContainer;
		}
	}

	private static AudioMixerGroup DefaultSfxGroup
	{
		get
		{
			if (defaultGroup != null)
			{
				return defaultGroup;
			}
			// The group is cached after the first successful lookup. If the mixer resource is not
			// found, the result stays null and the lookup is retried on the next access.
			AudioMixer audioMixer = Resources.Load(MixerString) as AudioMixer;
			if (audioMixer != null)
			{
				defaultGroup = audioMixer.FindMatchingGroups(MixerGroupString)[0];
			}
			return defaultGroup;
		}
	}

	private static void CreateNewSource()
	{
		GameObject sourceObject = new GameObject("AudioManagerSource");
		AudioSource source = sourceObject.AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.loop = false;
		source.outputAudioMixerGroup = DefaultSfxGroup;
		sourceObject.transform.SetParent(AudioSourceContainer.transform);
		freeAudioSources.Enqueue(source);
	}

	public static void Play(AudioClip clip)
	{
		TryPlayClip(clip);
	}

	public static void Play(AudioClip clip, float volume)
	{
		TryPlayClip(clip, volume);
	}

	public static void Play(AudioClip clip, float volume, float pitch)
	{
		TryPlayClip(clip, volume, pitch);
	}

	public static void Play(AudioClip clip, float volume, float pitch, AudioMixerGroup audioMixerGroup)
	{
		TryPlayClip(clip, volume, pitch, audioMixerGroup);
	}

	private static void TryPlayClip(AudioClip clip, float volume = 0.7f, float pitch = 1f, AudioMixerGroup audioMixerGroup = null)
	{
		if (freeAudioSources.Count == 0)
		{
			CreateNewSource();
		}
		AudioSource src = freeAudioSources.Dequeue();
		src.clip = clip;
		src.volume = volume;
		src.pitch = pitch;
		if (audioMixerGroup == null)
		{
			audioMixerGroup = DefaultSfxGroup;
		}
		src.outputAudioMixerGroup = audioMixerGroup;
		src.Play();
		playingAudioSources.Add(src);
		// The release time is the clip length divided by pitch: a 2 s clip at pitch 0.5 returns
		// its source after 4 s. The wait follows the time scale.
		WaitUtils.Wait(clip.length / pitch, scaled: true, delegate
		{
			playingAudioSources.Remove(src);
			freeAudioSources.Enqueue(src);
		});
	}
}
