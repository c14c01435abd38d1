/*
 * Plays a video clip through a RenderTexture shown on a RawImage under the main canvas, and locks
 * the video's time to the song's audio time. Init sets the base references and then prepares the
 * player. Once preparation completes, the image is shown, a frame near the start is held and
 * playback begins when the audio time reaches 0. After that, LateUpdate seeks every frame so the
 * video cannot drift from the audio.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoPlayerEventBehaviour : CustomEventBehaviour
{
	[SerializeField]
	private RawImage image;

	[SerializeField]
	private VideoPlayer videoPlayer;

	[SerializeField]
	[Space]
	private VideoClip clip;

	private RenderTexture renderTexture;

	public override void Init(TimeManager _timeManager, AudioPeer _audioPeer, DiscController _leftDisc, DiscController _rightDisc, Canvas _mainCanvas)
	{
		base.Init(_timeManager, _audioPeer, _leftDisc, _rightDisc, _mainCanvas);
		transform.SetParent(mainCanvas.transform, false);
		Prepare();
	}

	private void Prepare()
	{
		// The texture is sized to the screen once, with a 24-bit depth buffer, and is not resized
		// later.
		renderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
		image.texture = renderTexture;
		
		videoPlayer.targetTexture = renderTexture;

		videoPlayer.clip = clip;
		videoPlayer.Prepare();

		// Hidden until preparation completes, so no blank texture is drawn.
		image.enabled = false;

		videoPlayer.prepareCompleted += source =>
		{
			image.enabled = true;

			videoPlayer.Play();
			// Play, seek to 0.01 and Pause leave a frame near the start on the texture before the
			// song begins.
			videoPlayer.time = 0.01;
			videoPlayer.Pause();
		
			WaitUtils.WaitUntil(() => timeManager.GetCurrentAudioTime() >= 0, () =>
			{
				videoPlayer.Play();
			});
		};
	}

	private void OnDestroy()
	{
		// The RenderTexture is created in code, so it is destroyed here along with the component.
		Destroy(renderTexture);
	}

	private void LateUpdate()
	{
		double timeNeeded = timeManager.GetCurrentAudioTime();

		if (videoPlayer.isPrepared && timeNeeded >= 0)
		{
			// The seek is clamped to the clip; with audio at 130 s and a 120 s clip, the time
			// stays at 120.
			videoPlayer.time = Clamp(timeNeeded, 0, clip.length);
		}
	}

	private static T Clamp<T>(T val, T min, T max) where T : IComparable<T> 
	{ 
		// Expects min <= max; otherwise min wins whenever val is below it.
		if (val.CompareTo(min) < 0) 
			return min; 
		else if(val.CompareTo(max) > 0) 
			return max; 
		else 
			return val; 
	}
}
