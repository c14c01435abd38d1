/*
 * Drives the main menu as four screens that slide on and off by tweening their RectTransforms:
 * title, pack select and song select move horizontally, and the shop moves vertically. Awake picks
 * the starting screen from the static playedState, so returning from a custom map opens pack
 * select and returning from a normal map opens song select. Each transition method checks and sets
 * the moving flag and activates the incoming screen. The outgoing screen is deactivated in its
 * tween's completion callback, which also clears moving. Every change records currentScreen and
 * raises OnMenuScreenChanged.
 */
using System;
using UnityEngine;

public class MainMenu : MonoBehaviour
{
	[SerializeField]
	private RectTransform titleRectTransform;
	[SerializeField]
	private MenuPlaylistPlayer musicPlayer;
	[SerializeField]
	private ScaleTween[] buttons;
	[SerializeField]
	private LeanTweenType titleMoveType;
	[SerializeField]
	private float titleMovePos = -325;
	[SerializeField]
	private float titleMoveTime = 1f;

	[SerializeField, Space]
	private RectTransform packSelectionRectTransform;
	[SerializeField]
	private RectTransform songSelectionRectTransform;
	[SerializeField]
	private PackSelectionModeSwitcher packSelectionModeSwitcher;
	[SerializeField]
	private float screenMoveTime;
	[SerializeField]
	private LeanTweenType screenMoveType;

	[SerializeField, Space]
	private RectTransform shopRectTransform;

	[SerializeField, Space]
	private MainMenuBackgroundColorChanger backgroundColor;

	[SerializeField, Space]
	private CanvasGroup transition;
	[SerializeField]
	private AutoTween transitionTween;
	
	[SerializeField, Space]
	private SkinPurchasePopup popup;

	public event Action<MenuScreen> OnMenuScreenChanged;
	public event Action OnTitleButtonPressed;
	/// <summary>
	/// The first title click reveals the menu buttons; later clicks go to pack selection.
	/// HideButtons resets this on returning to the title.
	/// </summary>
	private bool revealedButtons = false;
	/// <summary>
	/// Blocks a new transition while one is tweening. Only the outgoing screen's completion
	/// callback clears it.
	/// </summary>
	private bool moving = false;
	private MenuScreen currentScreen;

	public enum MenuScreen
	{
		Title,
		PackSelect,
		SongSelect,
		Shop
	}
	
	public enum PlayState
	{
		Normal,
		PlayedMap,
		PlayedCustomMap,
		PlayedTutorial,
	}

	/// <summary>
	/// Being static, it survives scene loads and is read in Awake. PlayedTutorial falls through to
	/// the same branch as Normal.
	/// </summary>
	public static PlayState playedState = PlayState.Normal;
	private bool playedMap => playedState == PlayState.PlayedMap;
	private bool playedCustomMap => playedState == PlayState.PlayedCustomMap;
	
	/// <summary>
	/// Off-canvas parking distances: X for the horizontal screens, Y for the shop.
	/// </summary>
	[SerializeField]
	private float offscreenX = 1920, offscreenY = 1080;

	private void Awake()
	{
		Time.timeScale = 1f;
		// The overlay starts opaque and fades to clear, covering the initial screen placement done
		// below.
		transition.alpha = 1f;
		transitionTween.Play(transition.LeanAlpha(0f, transitionTween.time));
		
		musicPlayer.Init();

		// Each branch activates only the starting screen and snaps the others to their resting
		// off-screen spots, so later tweens slide them in from the expected side.
		if(playedCustomMap)
		{
			packSelectionModeSwitcher.currentMode = PackSelectionModeSwitcher.SelectionMode.CustomSongs;
			
			titleRectTransform.gameObject.SetActive(false);
			packSelectionRectTransform.gameObject.SetActive(true);
			songSelectionRectTransform.gameObject.SetActive(false);
			shopRectTransform.gameObject.SetActive(false);
			
			titleRectTransform.LeanSetLocalPosX(-offscreenX);
			packSelectionRectTransform.LeanSetLocalPosX(0);
			songSelectionRectTransform.LeanSetLocalPosX(offscreenX);
			shopRectTransform.LeanSetLocalPosY(offscreenY);
			currentScreen = MenuScreen.PackSelect;
		}
		else if(playedMap)
		{
			titleRectTransform.gameObject.SetActive(false);
			packSelectionRectTransform.gameObject.SetActive(false);
			songSelectionRectTransform.gameObject.SetActive(true);
			shopRectTransform.gameObject.SetActive(false);

			titleRectTransform.LeanSetLocalPosX(-offscreenX);
			packSelectionRectTransform.LeanSetLocalPosX(-offscreenX);
			songSelectionRectTransform.LeanSetLocalPosX(0f);
			shopRectTransform.LeanSetLocalPosY(offscreenY);
			currentScreen = MenuScreen.SongSelect;
		}
		else
		{
			titleRectTransform.gameObject.SetActive(true);
			packSelectionRectTransform.gameObject.SetActive(false);
			songSelectionRectTransform.gameObject.SetActive(false);
			shopRectTransform.gameObject.SetActive(false);

			titleRectTransform.LeanSetLocalPosX(0);
			packSelectionRectTransform.LeanSetLocalPosX(offscreenX);
			songSelectionRectTransform.LeanSetLocalPosX(offscreenX);
			shopRectTransform.LeanSetLocalPosY(offscreenY);
			currentScreen = MenuScreen.Title;
		}
		
		// Only handlers already attached when Awake runs receive this first notification.
		OnMenuScreenChanged?.Invoke(currentScreen);
	}

	public void ClickTitleButton()
	{
		// The first click slides the title to titleMovePos and reveals the buttons. Once they are
		// revealed, the title acts as the pack-selection button.
		if(revealedButtons)
			GoToPackSelection();
		else
		{
			titleRectTransform.LeanMoveX(titleMovePos, titleMoveTime).setEase(titleMoveType);
			RevealButtons();
			OnTitleButtonPressed?.Invoke();
		}
	}

	private void RevealButtons()
	{
		revealedButtons = true;
		foreach(var button in buttons) 
		{
			button.gameObject.SetActive(true);
			button.Scale();
		}
	}

	private void HideButtons()
	{
		revealedButtons = false;
		foreach(var button in buttons) 
			button.gameObject.SetActive(false);
	}

	public void GoToPackSelection()
	{
		if(moving) return;
		moving = true;

		packSelectionRectTransform.gameObject.SetActive(true);
		packSelectionRectTransform.LeanMoveLocalX(0, screenMoveTime).setEase(screenMoveType);
		// The title leaves in half the time the pack screen takes to arrive, and moving clears
		// when the title finishes. With screenMoveTime 1, another transition can start at 0.5s
		// while pack select is still sliding in.
		titleRectTransform.LeanMoveLocalX(-offscreenX, screenMoveTime * 0.5f).setEase(screenMoveType).setOnComplete(() => 
		{
			moving = false;
			titleRectTransform.gameObject.SetActive(false);
		});

		currentScreen = MenuScreen.PackSelect;
		OnMenuScreenChanged?.Invoke(currentScreen);
	}

	public void GoToSongSelection()
	{
		if(moving) return;
		moving = true;

		// The song screen is activated after a one-frame delay through WaitUtils, while its slide
		// starts immediately.
		WaitUtils.Wait(Time.deltaTime, false, () => songSelectionRectTransform.gameObject.SetActive(true));
		songSelectionRectTransform.LeanMoveLocalX(0, screenMoveTime).setEase(screenMoveType);
		// Here both tweens share the full duration, so moving clears only when both screens have
		// finished.
		packSelectionRectTransform.LeanMoveLocalX(-offscreenX, screenMoveTime).setEase(screenMoveType).setOnComplete(() => 
		{
			moving = false;
			packSelectionRectTransform.gameObject.SetActive(false);
		});

		currentScreen = MenuScreen.SongSelect;
		OnMenuScreenChanged?.Invoke(currentScreen);
	}

	public void ReturnToPackSelection()
	{
		if(moving) return;
		moving = true;
		
		packSelectionRectTransform.gameObject.SetActive(true);
		packSelectionRectTransform.LeanMoveLocalX(0, screenMoveTime).setEase(screenMoveType);
		songSelectionRectTransform.LeanMoveLocalX(offscreenX, screenMoveTime).setEase(screenMoveType).setOnComplete(() => 
		{
			moving = false;
			songSelectionRectTransform.gameObject.SetActive(false);
		});

		currentScreen = MenuScreen.PackSelect;
		OnMenuScreenChanged?.Invoke(currentScreen);
	}

	public void GoToTitle()
	{
		if(moving) return;
		moving = true;

		HideButtons();
		backgroundColor.DefaultColor();
		
		titleRectTransform.gameObject.SetActive(true);
		// GoBack calls this only from PackSelect or Shop, which are the two screens with a return
		// animation here.
		if(currentScreen == MenuScreen.PackSelect)
		{
			titleRectTransform.LeanMoveLocalX(0, screenMoveTime).setEase(screenMoveType);
			packSelectionRectTransform.LeanMoveLocalX(offscreenX, screenMoveTime).setEase(screenMoveType).setOnComplete(() => 
			{
				moving = false;
				packSelectionRectTransform.gameObject.SetActive(false);
			});
		}
		else if(currentScreen == MenuScreen.Shop)
		{
			titleRectTransform.LeanMoveLocalY(0, screenMoveTime).setEase(screenMoveType);
			// X is reset as well, because the first title click may have left the title at
			// titleMovePos.
			titleRectTransform.LeanMoveLocalX(0, screenMoveTime).setEase(screenMoveType);
			shopRectTransform.LeanMoveLocalY(offscreenY, screenMoveTime).setEase(screenMoveType).setOnComplete(() => 
			{
				moving = false;
				shopRectTransform.gameObject.SetActive(false);
			});
		}

		currentScreen = MenuScreen.Title;
		OnMenuScreenChanged?.Invoke(currentScreen);
	}

	public void GoToShop()
	{
		if(moving) return;
		moving = true;

		shopRectTransform.gameObject.SetActive(true);
		shopRectTransform.LeanMoveLocalY(0, screenMoveTime).setEase(screenMoveType);
		// The title moves down out of view in half the shop's time. As in GoToPackSelection,
		// moving clears when the title finishes.
		titleRectTransform.LeanMoveLocalY(-offscreenY, screenMoveTime*0.5f).setEase(screenMoveType).setOnComplete(() => 
		{
			moving = false;
			titleRectTransform.gameObject.SetActive(false);
		});

		currentScreen = MenuScreen.Shop;
		OnMenuScreenChanged?.Invoke(currentScreen);
	}

	public void GoBack()
	{
		// Back sends pack select and shop to the title and song select to pack select. On the
		// title it asks to quit. It is ignored mid-transition.
		if(moving) return;

		if(currentScreen == MenuScreen.PackSelect || currentScreen == MenuScreen.Shop)
			GoToTitle();
		else if(currentScreen == MenuScreen.SongSelect) 
			ReturnToPackSelection();
		else if(currentScreen == MenuScreen.Title) 
			QuitPopup();
	}

	/// <summary>
	/// Application.Quit is handed to the popup as its callback, so quitting happens only if the
	/// popup invokes it.
	/// </summary>
	public void QuitPopup() => popup.Popup(Application.Quit);
}
