/*
 * Hides the left disc far away and centers the right disc until a set song time, while the camera
 * copies the right disc's rotator each late frame. Once the audio time passes cutsceneTime, both
 * discs go back to their saved positions, the spawned canvas group is made visible and a coroutine
 * reveals three texts and a disc one after another. SpawnPrefabs must run before Start, because
 * Start writes to the spawned group. Start must run before EventUpdate, because EventUpdate
 * restores the positions that Start saves. After stopRotatingTime the camera eases back to
 * identity rotation instead of following the rotator.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityTemplateProjects;
using Utils;
using Random = UnityEngine.Random;

[CreateAssetMenu(fileName = "CustomEvent", menuName = "ScriptableObjects/CustomEvents/TrailerEvent")]
public class TrailerEvent : CustomSongEvent
{
	[SerializeField] [Header("Prefabs")] private CanvasGroup cutsceneGroupPrefab;

	/// <summary>
	/// Delay before each later reveal; WaitForSecondsRealtime counts unscaled time, so
	/// Time.timeScale does not stretch it.
	/// </summary>
	[SerializeField] private float timeBetweenTexts = 1f;
	[SerializeField] private float rhythmTextSpacing = 20;
	[SerializeField] private float rhythmTextTimeToSpace = 1f;
	[SerializeField] private LeanTweenType spacingEase;

	/// <summary>
	/// Song audio time in seconds after which the cutscene fires; the check is strictly
	/// greater-than.
	/// </summary>
	[SerializeField] [Space] private float cutsceneTime = 26.57f;
	[SerializeField] private float stopRotatingTime = 22;
	/// <summary>
	/// Slerp factor per second, multiplied by deltaTime; with 3 and a deltaTime of 0.016, each
	/// frame covers about 4.8% of the remaining angle.
	/// </summary>
	[SerializeField] private float stopRotatingSpeed = 3;
	
	private CanvasGroup cutsceneGroup;
	/// <summary>
	/// Makes the cutscene fire once per Start; EventUpdate does nothing more after it is set.
	/// </summary>
	private bool hasPlayedCutscene;
	private Vector3 rightDiscStartPos;
	private Vector3 leftDiscStartPos;
	
	private TextMeshProUGUI text1;
	private TextMeshProUGUI text2;
	private TextMeshProUGUI text3;
	private Shapes.Disc disc;

	private Camera mainCam;
	private Transform rightDiscRotator;

	public override void Init(TimeManager _timeManager, AudioPeer _audioPeer, DiscController _leftDisc, DiscController _rightDisc, Canvas _mainCanvas)
	{
		ExtensionMethods.TrailerFlag = true;
		base.Init(_timeManager, _audioPeer, _leftDisc, _rightDisc, _mainCanvas);
	}

	public override void SpawnPrefabs(CustomEventHandler eventHandler)
	{
		cutsceneGroup = Instantiate(cutsceneGroupPrefab, Vector3.zero, Quaternion.identity, eventHandler.transform);

		// Children are looked up by exact name, so renaming them in the prefab makes Find return
		// null and GetComponent throw.
		text1 = cutsceneGroup.transform.Find("1").GetComponent<TextMeshProUGUI>();
		text2 = cutsceneGroup.transform.Find("2").GetComponent<TextMeshProUGUI>();
		text3 = cutsceneGroup.transform.Find("3").GetComponent<TextMeshProUGUI>();
		disc = cutsceneGroup.transform.Find("Disc").GetComponent<Shapes.Disc>();

		// The camera later copies this rotator, so the right disc must have a CursorRotator
		// somewhere below it.
		rightDiscRotator = rightDisc.GetComponentInChildren<CursorRotator>().transform;
		mainCam = Camera.main;

		text1.gameObject.SetActive(false);
		text2.gameObject.SetActive(false);
		text3.gameObject.SetActive(false);
		disc.gameObject.SetActive(false);
		
		cutsceneGroup.GetComponent<Canvas>().worldCamera = Camera.main;
	}
	
	public override void Start()
	{
		cutsceneGroup.alpha = 0;
		hasPlayedCutscene = false;

		rightDiscStartPos = rightDisc.transform.position;
		leftDiscStartPos = leftDisc.transform.position;
		
		// Original positions are saved first so EventUpdate can put the discs back; the left disc
		// is parked at (100, 100, 100).
		rightDisc.transform.position = Vector3.zero;
		leftDisc.transform.position = Vector3.one * 100;
	}

	public override void EventUpdate(float deltaTime)
	{
		if (hasPlayedCutscene) return;
		if (timeManager.GetCurrentAudioTime() > cutsceneTime)
		{
			hasPlayedCutscene = true;

			rightDisc.transform.position = rightDiscStartPos;
			leftDisc.transform.position = leftDiscStartPos;

			cutsceneGroup.alpha = 1;
			
			// Cutscene is an iterator, so calling it alone runs none of its body; Run is what
			// drives the steps.
			Cutscene().Run();
		}
	}
	
	public override void EventLateUpdate(float deltaTime)
	{
		// This check does not look at hasPlayedCutscene, so the camera logic runs for the whole
		// song.
		if (timeManager.GetCurrentAudioTime() > stopRotatingTime)
		{
			mainCam.transform.rotation = 
				Quaternion.Slerp(mainCam.transform.rotation, Quaternion.identity, stopRotatingSpeed * deltaTime);
		}
		else
		{
			// Before stopRotatingTime the camera copies the rotator's rotation exactly each frame,
			// with no smoothing.
			mainCam.transform.rotation = rightDiscRotator.rotation;
		}
	}

	private IEnumerator Cutscene()
	{
		text1.gameObject.SetActive(true);
		disc.gameObject.SetActive(true);

		yield return new WaitForSecondsRealtime(timeBetweenTexts);

		text2.gameObject.SetActive(true);
		// The spacing is captured once so the lerp runs from the original value; with a start of
		// 0, a target of 20 and val 0.5, the spacing is 10.
		float startSpacing = text2.characterSpacing;
		// The value tweens from 0 to 1 over rhythmTextTimeToSpace seconds with the chosen ease,
		// and each update writes the lerped spacing to text2.
		LeanTween.value(text1.gameObject, val => text2.characterSpacing = Mathf.Lerp(startSpacing, rhythmTextSpacing, val), 0, 1,
			rhythmTextTimeToSpace).setEase(spacingEase);

		yield return new WaitForSecondsRealtime(timeBetweenTexts);
		
		text3.gameObject.SetActive(true);
	}
}
