/*
 * Plays the intro video while loading scene 1 in the background, holding back its activation.
 * After the video ends, a returning player goes straight into the loaded scene. A first-time
 * player picks a nickname, or takes the Steam persona name when Steam is running, and then sees
 * the EULA panel. Accepting the EULA records the intro as passed, then fades in the transition
 * overlay and releases the scene.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using System.Collections;
using System;
using UnityEngine.SceneManagement;
using Steamworks;

public class Intro : MonoBehaviour
{
	[SerializeField]
	private VideoPlayer vid;
    [SerializeField]
    private Button nicknameButton;
	[SerializeField, Space]
	private GameObject namePanel;
    [SerializeField]
	private GameObject eulaPanel;
	[SerializeField]
	private GameObject iosAdsPanel;

	[SerializeField, Space]
	private CanvasGroup transition;
	[SerializeField]
	private AutoTween transitionTween;

	private const string prefsString = "introPassed";
	private AsyncOperation loadSceneOp;
	private string nickname;

	private bool IsUsingSteam => SteamManager.Initialized;

	// Internal Methods

	private void Start()
	{
		namePanel.SetActive(false);
        eulaPanel.SetActive(false);
		iosAdsPanel.SetActive(false);

		loadSceneOp = SceneManager.LoadSceneAsync(1);
        // The scene loads during the intro but is not shown until LoadScene's fade completes and
        // sets this flag.
        loadSceneOp.allowSceneActivation = false;

		// Only the key's presence is checked, so any stored value counts as having passed the
		// intro.
		if(PlayerPrefs.HasKey(prefsString))
		{
			StartCoroutine(WaitForVideo(() => 
			{
				if(IsUsingSteam) FetchSteamName();
				LoadScene();
			}));
		}
		else
		{
			StartCoroutine(WaitForVideo(() => 
			{
				if(IsUsingSteam) SteamNicknameInit();
				else
				{
					vid.gameObject.SetActive(false);
					namePanel.SetActive(true);
				}
			}));
		}
	}

	private void FetchSteamName()
	{
		// The persona name is lowercased before being stored.
		PlayerPreferences.Nickname = SteamFriends.GetPersonaName().ToLowerInvariant();
	}
	
	private void SteamNicknameInit()
	{
		FetchSteamName();
		vid.gameObject.SetActive(false);
		eulaPanel.SetActive(true);
	}

	private IEnumerator WaitForVideo(Action callback)
	{
		// The frame check keeps the loop waiting until playback has actually started, since
		// isPlaying may still be false before the first frame.
		while(vid.frame <= 0 || vid.isPlaying)
			yield return null;

		callback?.Invoke();
	}

    public void UpdateNickname(string input)
    {
        // At least two characters are required; for example, "a" keeps the button disabled and
        // "ab" enables it.
        nicknameButton.interactable = input.Length >= 2;
        nickname = input;
    }

	public void AcceptNickname()
	{
		PlayerPreferences.Nickname = nickname;
		
		namePanel.SetActive(false);
        eulaPanel.SetActive(true);
	}
	
	public void TrackingContinue(bool trackingEnabled)
	{}

	public void AcceptEula()
	{
		PlayerPrefs.SetInt(prefsString, 1);
		// Scene activation is released only after a 0.25-second wait and the full transition
		// tween.
		WaitUtils.Wait(0.25f, false, LoadScene);
	}
	private void LoadScene()
	{
		transitionTween
			.Play(transition.LeanAlpha(1f, transitionTween.time))
			.setOnComplete(() => loadSceneOp.allowSceneActivation = true);
	}
}
