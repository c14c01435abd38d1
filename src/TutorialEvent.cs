/*
 * Runs a tutorial opening in which the right disc is centered, the left disc is parked far away,
 * the combo display is shifted sideways, the mobile tutorial's first part is shown and the touch
 * divider is set to 0. When the audio time passes cutsceneTime, everything is restored once, the
 * cutscene group flashes in and fades out, the divider becomes 0.5 and the mobile tutorial's
 * second part starts. SpawnPrefabs must run before Start, because Start calls into the spawned
 * mobile tutorial. SpawnPrefabs also labels each disc with the display string of its input's first
 * binding.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityTemplateProjects;

[CreateAssetMenu(fileName = "CustomEvent", menuName = "ScriptableObjects/CustomEvents/TutorialEvent")]
public class TutorialEvent : CustomSongEvent
{
	[Header("Prefabs")]
	[SerializeField] private CanvasGroup cutsceneGroupPrefab;
	
	/// <summary>
	/// Offset of each key label from its disc's position; the default places it 3 units below.
	/// </summary>
	[SerializeField] private Vector2 textOffset = new Vector2(0, -3);
	[SerializeField] private TextMeshPro buttonText;
	[SerializeField] private MobileTutorial mobileTutorial;

	[SerializeField] [Space] private InputActionReference leftInput;
	[SerializeField] private InputActionReference rightInput;

	[SerializeField] [Space] private float cutsceneTime = 26.57f;
	[SerializeField] private float fadeOutTime;
	[SerializeField] private LeanTweenType fadeOutType;

	private CanvasGroup cutsceneGroup;
	private RectTransform combo;
	private bool hasPlayedCutscene;
	private Vector3 rightDiscStartPos;
	private Vector3 leftDiscStartPos;
	private Vector2 comboStartPos;
	private MobileTutorial spawnedMobileTutorial;
	private TouchInput mobileInput;

	public override void Init(TimeManager _timeManager, AudioPeer _audioPeer, DiscController _leftDisc, DiscController _rightDisc, Canvas _mainCanvas)
	{
		ExtensionMethods.TutorialFlag = true;
		base.Init(_timeManager, _audioPeer, _leftDisc, _rightDisc, _mainCanvas);
	}

	public override void SpawnPrefabs(CustomEventHandler eventHandler)
	{
		cutsceneGroup = Instantiate(cutsceneGroupPrefab, Vector3.zero, Quaternion.identity, eventHandler.transform);

		// The label is parented to the disc so it follows it. Only binding 0 is shown, and
		// indexing throws if the action has no bindings.
		Instantiate(buttonText, leftDisc.transform.position + (Vector3)textOffset, Quaternion.identity, leftDisc.transform).text =
			leftInput.action.bindings[0].ToDisplayString();
		Instantiate(buttonText, rightDisc.transform.position + (Vector3)textOffset, Quaternion.identity, rightDisc.transform).text =
			rightInput.action.bindings[0].ToDisplayString();


		spawnedMobileTutorial = Instantiate(mobileTutorial);
		// Hands the base class's clickers and time manager to the spawned tutorial.
		spawnedMobileTutorial.leftClicker = leftClicker;
		spawnedMobileTutorial.rightClicker = rightClicker;
		spawnedMobileTutorial.timeManager = timeManager;
		spawnedMobileTutorial.GetComponentInChildren<Canvas>().worldCamera = Camera.main;
	}

	public override void Start()
	{
		// The rect that is moved is the parent of the combo text, not the text itself.
		combo = mainCanvas.GetComponent<ScoreManager>().comboText.transform.parent.GetComponent<RectTransform>();
		mobileInput = rightClicker.GetComponentInParent<TouchInput>();

		hasPlayedCutscene = false;

		rightDiscStartPos = rightDisc.transform.position;
		leftDiscStartPos = leftDisc.transform.position;
		comboStartPos = combo.anchoredPosition;
		
		rightDisc.transform.position = Vector3.zero;
		leftDisc.transform.position = Vector3.one * 100;
		// Only x changes, to 350; y is kept, and the original position is saved above for the
		// restore.
		combo.anchoredPosition = new Vector2(350, combo.anchoredPosition.y);

		spawnedMobileTutorial.FirstPart();
		// The divider is set to 0 during the first part and to 0.5 when EventUpdate ends that
		// part.
		mobileInput.screenDivider = 0;
	}

	public override void EventUpdate(float deltaTime)
	{
		if (hasPlayedCutscene) return;
		if (timeManager.GetCurrentAudioTime() > cutsceneTime)
		{
			hasPlayedCutscene = true;

			rightDisc.transform.position = rightDiscStartPos;
			leftDisc.transform.position = leftDiscStartPos;
			combo.anchoredPosition = comboStartPos;

			cutsceneGroup.alpha = 1;
			// Alpha jumps to 1 and then tweens to 0 over fadeOutTime, so the group appears fully
			// and fades out.
			cutsceneGroup.LeanAlpha(0, fadeOutTime).setEase(fadeOutType);

			mobileInput.screenDivider = 0.5f;
			spawnedMobileTutorial.SecondPart();
		}
	}
}
