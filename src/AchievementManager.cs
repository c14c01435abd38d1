/*
 * Runs achievement checks for the current scene. On Awake it loads each achievement's saved state,
 * checks it against Steam, and registers the custom-event achievements bound to this scene index;
 * in scene 2 it also hooks the map end and fail events and runs the map-start checks at once. Each
 * hook walks all achievements, skips achieved ones and ones the tutorial rule blocks, forwards the
 * event to those implementing the matching interface, saves, then tries completing. Completion
 * raises OnAchievementComplete and shows a popup, staggered when several complete together.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityTemplateProjects;

public class AchievementManager : MonoBehaviour
{
	public Achievement[] allAchievements;

	[SerializeField]
	private Song tutorial;

	[SerializeField]
	private float achievementAppearDelay = 1.75f;

	[Space]
	[SerializeField]
	private AutoTween alphaFadeoutTween;

	[SerializeField]
	private CanvasGroup achievementPanel;

	[SerializeField]
	private TextMeshProUGUI achievementText;

	[SerializeField]
	private Image achievementIcon;

	[SerializeField]
	private ParticleSystem achievementParticles;

	[SerializeField]
	private AudioSfx achievementPopupSfx;

	private int currentScene;

	private ScoreManager scoreManager;

	/// <summary>
	/// Number of delayed popups queued in this scene, used to stagger them; it is reset only in
	/// Awake.
	/// </summary>
	private int currentAchievementIndex;

	private List<CustomEventAchievement> registeredCustomEventAchievements = new List<CustomEventAchievement>();

	public int AchievementCount => allAchievements.Length;

	public event Action<Achievement> OnAchievementComplete;

	/// <summary>
	/// True only when canBeAchievedInTutorial equals whether currentSong is the tutorial, so
	/// flagged achievements count only in the tutorial and all others only outside it. Example:
	/// flag false on the tutorial song makes both clauses true, so the method returns false.
	/// </summary>
	private bool CanBeAchieved(Achievement achievement, Song currentSong)
	{
		if ((!achievement.canBeAchievedInTutorial || !(currentSong == tutorial)) && (achievement.canBeAchievedInTutorial || !(currentSong != tutorial)))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Both the local flag and Steam must agree. SteamAchieved reports true when Steam is
	/// unavailable, so offline the local flag alone decides.
	/// </summary>
	private bool Achieved(Achievement achievement)
	{
		if (!achievement.achieved)
		{
			return false;
		}
		if (!SteamAchievementsManager.SteamAchieved(achievement))
		{
			return false;
		}
		return true;
	}

	private void Awake()
	{
		currentAchievementIndex = 0;
		achievementPanel.gameObject.SetActive(false);
		currentScene = SceneManager.GetActiveScene().buildIndex;
		// When achievements are disabled in scene 2 or 4, nothing is loaded or hooked. OnDestroy
		// repeats this same test to skip its unhooking.
		if ((currentScene == 2 && GameModifiers.Auto) || (currentScene == 4 && GameModifiers.Auto))
		{
			return;
		}
		if (currentScene == 2)
		{
			scoreManager = UnityEngine.Object.FindObjectOfType<ScoreManager>();
			// scoreManager is assigned before this early return for custom songs, so OnDestroy can
			// still unhook from it.
			if (scoreManager.CurrentSong is CustomSong)
			{
				return;
			}
		}
		foreach (Achievement achievement in allAchievements)
		{
			achievement.LoadProgress();
			SteamAchievementsManager.ValidateSteamAchievement(achievement);
			// Only unfinished custom-event achievements for this scene get the back-reference and
			// their events. They are remembered so that OnDestroy unregisters exactly these.
			if (!Achieved(achievement) && achievement is CustomEventAchievement customEventAchievement && customEventAchievement.sceneIndex == currentScene)
			{
				customEventAchievement.achievementManager = this;
				customEventAchievement.RegisterEvents();
				registeredCustomEventAchievements.Add(customEventAchievement);
			}
		}
		if (currentScene == 2)
		{
			scoreManager.OnSubmitScore += MapEndAchievements;
			UnityTemplateProjects.HealthManager.OnLose += FailAchievements;
			// Map-start checks run directly from Awake, while the end and fail checks wait for
			// their events.
			MapStartAchievements();
		}
	}

	private void OnDestroy()
	{
		if ((currentScene == 2 && GameModifiers.Auto) || (currentScene == 4 && GameModifiers.Auto))
		{
			return;
		}
		foreach (CustomEventAchievement registeredCustomEventAchievement in registeredCustomEventAchievements)
		{
			registeredCustomEventAchievement.UnRegisterEvents();
		}
		if (currentScene == 2)
		{
			scoreManager.OnSubmitScore -= MapEndAchievements;
			UnityTemplateProjects.HealthManager.OnLose -= FailAchievements;
		}
	}

	private void MapEndAchievements(Song song, float accPercent, float comboPercent, float scorePercent)
	{
		foreach (Achievement achievement in allAchievements)
		{
			if (!Achieved(achievement) && CanBeAchieved(achievement, song))
			{
				if (achievement is IMapEndAchievement mapEndAchievement)
				{
					mapEndAchievement.OnMapFinished(song, accPercent, comboPercent, scorePercent);
					achievement.SaveProgress();
				}
				// Runs for every eligible achievement, not only map-end ones, so any achievement
				// whose condition already holds also completes here with a delayed popup.
				TryCompleting(achievement, useDelay: true);
			}
		}
	}

	private void FailAchievements()
	{
		// The completion percentage at the moment of failure is read from the first
		// PauseAndRestart found.
		double percentage = UnityEngine.Object.FindObjectOfType<PauseAndRestart>().Percentage;
		foreach (Achievement achievement in allAchievements)
		{
			if (!Achieved(achievement) && CanBeAchieved(achievement, scoreManager.CurrentSong))
			{
				if (achievement is IFailAchievement failAchievement)
				{
					failAchievement.OnMapFail(scoreManager.CurrentSong, (float)percentage);
					achievement.SaveProgress();
				}
				TryCompleting(achievement, useDelay: true);
			}
		}
	}

	private void MapStartAchievements()
	{
		foreach (Achievement achievement in allAchievements)
		{
			if (!Achieved(achievement) && CanBeAchieved(achievement, scoreManager.CurrentSong))
			{
				if (achievement is IMapStartAchievement mapStartAchievement)
				{
					mapStartAchievement.OnMapStart(scoreManager.CurrentSong);
					achievement.SaveProgress();
				}
				// Completions at map start show their popup immediately and do not advance the
				// stagger index.
				TryCompleting(achievement);
			}
		}
	}

	public void TryCompleting(Achievement achievement, bool useDelay = false)
	{
		if (achievement.CompletionCondition())
		{
			CompleteAchievement(achievement, useDelay);
		}
	}

	private void CompleteAchievement(Achievement achievement, bool useDelay = false)
	{
		this.OnAchievementComplete?.Invoke(achievement);
		// Delayed popups are staggered by the fade time. With a 1.75 s delay and a 0.5 s fade, the
		// popup at index 2 appears after 1.75 + 2 × 0.5 = 2.75 s. The wait follows the time scale,
		// but the fade tween ignores it.
		WaitUtils.Wait(useDelay ? (achievementAppearDelay + currentAchievementIndex * alphaFadeoutTween.time) : 0f, scaled: true, delegate
		{
			achievementPanel.gameObject.SetActive(true);
			achievementText.text = achievement.displayName;
			achievementIcon.overrideSprite = achievement.achievedIcon;
			achievementPanel.alpha = 1f;
			alphaFadeoutTween.Play(achievementPanel.LeanAlpha(0f, alphaFadeoutTween.time)).setIgnoreTimeScale(useTimeScale: true);
			achievementParticles.transform.position = achievementPanel.transform.position.OverlayCanvasPosToWorldPos(Camera.main).WithZ(0f);
			achievementParticles.Play();
			achievementPopupSfx.Play();
		});
		// Only delayed completions advance the index, so immediate ones never push later popups
		// back.
		if (useDelay)
		{
			currentAchievementIndex++;
		}
	}
}
