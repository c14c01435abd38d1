/*
 * Drives a full-screen material from the music. Start installs it as the Blit override material.
 * Each frame while the song plays, the shader's _Strength eases toward a value mapped from one
 * audio band, or toward 0 outside the configured time windows.
 */
using System;
using System.Linq;
using UnityEngine;

public class AnaglyphToBeat : CustomEventBehaviour
{
	[Serializable]
	public class EnabledTime
	{
		public float startTime;

		public float endTime;

		public EnabledTime(float startTime, float endTime)
		{
			this.startTime = startTime;
			this.endTime = endTime;
		}

		/// <summary>
		/// Editor helpers: this one sets the window start, and EndCurrent sets the end, to the
		/// song editor's current timeline time when a SongEditor exists.
		/// </summary>
		public void StartCurrent()
		{
			SongEditor songEditor = UnityEngine.Object.FindObjectOfType<SongEditor>();
			if (songEditor != null)
			{
				startTime = songEditor.TimelineTime;
			}
		}

		public void EndCurrent()
		{
			SongEditor songEditor = UnityEngine.Object.FindObjectOfType<SongEditor>();
			if (songEditor != null)
			{
				endTime = songEditor.TimelineTime;
			}
		}
	}

	private static readonly int Strength = Shader.PropertyToID("_Strength");

	[SerializeField]
	private int band;

	public Vector2 strengthMinMax;

	[SerializeField]
	private float lerpSpeed = 10f;

	public Material mat;

	[Space]
	public EnabledTime[] enabledTimes;

	private float currentStrength;

	public void Start()
	{
		Blit.disableBlit = false;
		Blit.overrideBlitMaterial = mat;
		mat.SetFloat(Strength, 0f);
	}

	private void Update()
	{
		double currentAudioTime = timeManager.GetCurrentAudioTime();
		// Skips the update before the audio has started, or while the music is in its first 0.1 s,
		// leaving the strength unchanged.
		if (currentAudioTime < 0.0 || !timeManager.HasStarted || !(audioPeer.MusicSource.time >= 0.1f))
		{
			return;
		}
		float targetStrength = (IsEnabled(currentAudioTime) ? GetStrength() : 0f);
		// Frame-rate scaled easing: at lerpSpeed 10 and 60 fps, each frame closes about 17% of the
		// remaining gap.
		currentStrength = Mathf.Lerp(currentStrength, targetStrength, lerpSpeed * Time.deltaTime);
		mat.SetFloat(Strength, currentStrength);
	}

	private void OnDestroy()
	{
		mat.SetFloat(Strength, 0f);
	}

	private bool IsEnabled(double time)
	{
		// Reads enabledTimes[0], so at least one window is needed. A time before the first start
		// returns early; otherwise any window with start ≤ time < end enables the effect.
		if (enabledTimes[0].startTime > time)
		{
			return false;
		}
		return enabledTimes.Any((EnabledTime enabledTime) => time >= enabledTime.startTime && time < enabledTime.endTime);
	}

	private float GetStrength()
	{
		// Maps the band level between the min and max strength, and Mathf.Lerp clamps that level
		// to the range 0 to 1.
		return Mathf.Lerp(strengthMinMax.x, strengthMinMax.y, audioPeer.AudioBand(band));
	}
}
