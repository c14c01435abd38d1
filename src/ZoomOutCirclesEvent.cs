/*
 * During each time section, a parent inserted above the chosen disc, or above the left disc's root
 * for Both, scales to zoomScale. When the section ends it scales back to 1, and the background
 * pattern scale follows between 1 and bgScale. SpawnPrefabs builds that parent. Start queues the
 * sections by start time. EventUpdate handles only the front section: it zooms in at the start,
 * and at the end it dequeues the section and zooms out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[CreateAssetMenu(fileName = "ZoomOutCirclesEvent", menuName = "ScriptableObjects/CustomEvents/ZoomOutCirclesEvent")]
public class ZoomOutCirclesEvent : CustomSongEvent
{
	public enum Side { Left, Right, Both }
	public Side side;

	public float zoomScale = 0.8f;
	public float bgScale = 1.075f;
	public List<TimeSection> zoomSections;

	public AutoTween zoomOutTween;
	public AutoTween zoomBackTween;

	private Transform parent;
	private Transform patternTransform;

	private Queue<TimeSection> sectionQueue;
	private bool activated;

	public override void Start()
	{
		// Sections are ordered by startTime ascending, so the order in the list does not matter.
		sectionQueue = zoomSections.OrderBy(section => section.startTime).ToQueue();

		zoomOutTween.autoSetTime = false;
	}

	public override void SpawnPrefabs(CustomEventHandler eventHandler)
	{
		patternTransform = FindObjectOfType<PlayerBgPatternSkin>().transform;
		
		// For Both, the root of the left disc's hierarchy is scaled.
		Transform transformToAffect = side switch
		{
			Side.Left => leftDisc.transform,
			Side.Right => rightDisc.transform,
			Side.Both => leftDisc.transform.root,
			_ => throw new ArgumentOutOfRangeException()
		};
		
		parent = new GameObject($"{side}ScaleParent").transform;
		// For Both, the new parent sits at the scene root; otherwise it takes the target's place
		// under the target's old parent. The target then keeps its world position.
		parent.SetParent(side == Side.Both ? null : transformToAffect.parent);
		parent.localPosition = transformToAffect.localPosition;
		transformToAffect.SetParent(parent, true);
	}
	public override void EventUpdate(float deltaTime)
	{
		// When effects are off, the queue does not advance; turning them on later makes any
		// pending section whose start has passed fire at once.
		if (sectionQueue.Count <= 0 || !PlayerPreferences.SpecialSectionEffects) return;

		float time = (float)timeManager.GetCurrentAudioTime();
		TimeSection section = sectionQueue.Peek();

		// At most one branch runs per frame, so the end of a section is checked only on frames
		// after it was activated.
		if (!activated && time >= section.startTime)
		{
			// Set this event as activated so it doesn't repeatedly scale
			activated = true;
			ZoomIn(section);
		}
		else if (activated && time >= section.endTime)
		{
			activated = false;
			sectionQueue.Dequeue();
			ZoomOut();
		}
	}

	private void ZoomIn(TimeSection section)
	{
		// The duration is divided by the pitch; a 2 s section at pitch 1.25 gives a 1.6 s tween.
		// WithZ(1) keeps z unscaled.
		zoomOutTween.Play(parent.LeanScale(zoomScale.ToVector3().WithZ(1), section.duration * (1 / timeManager.SongPitch)))
			.setOnUpdate(UpdateBackground);
	}

	private void ZoomOut()
	{
		// The update value is inverted so the background moves back toward scale 1 as the zoom
		// returns.
		zoomBackTween.Play(parent.LeanScale(Vector3.one, zoomBackTween.time * (1 / timeManager.SongPitch)))
			.setOnUpdate(val => UpdateBackground(1 - val));
	}

	private void UpdateBackground(float t)
	{
		// Here t = 0 gives scale 1 and t = 1 gives bgScale; with 1.075, t = 0.5 gives 1.0375.
		patternTransform.localScale = Vector3.Lerp(Vector3.one, bgScale.ToVector3(), t);
	}
}
