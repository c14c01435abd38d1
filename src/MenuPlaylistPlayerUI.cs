/*
 * Slide-out now-playing panel for the menu playlist. Awake records the shown positions of the
 * panel and its handle, hides the panel instantly, and subscribes to OnSongPlayed to keep the
 * "Artist - Title" label current. TogglePanel switches between ShowPanel, which tweens back to the
 * recorded positions and scales the control buttons in, and HidePanel, which moves the panel to a
 * y equal to its height plus one and scales the buttons out.
 */
using TMPro;
using UnityEngine;

public class MenuPlaylistPlayerUI : MonoBehaviour
{
    [SerializeField] private MenuPlaylistPlayer playlistPlayer;
    [SerializeField] private AutoTween moveTween;
    [SerializeField, Space] private RectTransform handle;
    [SerializeField] private AutoTween handleMoveTween;
    [SerializeField] private float handleMoveX = 0f;
    [SerializeField] private ScaleTween controlButtons;

    [SerializeField, Space] private TextMeshProUGUI nowPlayingText;

    private RectTransform rectTransform;
    private Vector2 startPos;
    private Vector2 handleStartPos;


    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        // The shown positions must be read before HidePanel moves anything.
        startPos = rectTransform.anchoredPosition;
        handleStartPos = handle.anchoredPosition;

        HidePanel(false);
        playlistPlayer.OnSongPlayed += song =>
        {
            nowPlayingText.text = song.Artist + " - " + song.DisplayName;
        };

        // Before any song event, the label shows the current song, or the default first song if
        // none is playing.
        Song song = playlistPlayer.currentSong != null ? playlistPlayer.currentSong : playlistPlayer.defaultFirstSong;
        nowPlayingText.text = song.Artist + " - " + song.DisplayName;
    }


    private void HidePanel(bool useTween = true)
    {
        panelOpen = false;
        // Only y changes. For example, a panel 80 units tall moves to y = 81.
        Vector2 endPos = new Vector2(rectTransform.anchoredPosition.x, rectTransform.sizeDelta.y + 1);
        if (!useTween)
        {
            rectTransform.anchoredPosition = endPos;
        }
        else
        {
            moveTween.Play(rectTransform.LeanMoveAnchored(endPos, moveTween.time));
        }
        
        // The handle returns to its start even when the panel itself is moved without a tween.
        Vector2 endHandlePos = handleStartPos;
        handleMoveTween.Play(handle.LeanMoveAnchored(endHandlePos, handleMoveTween.time));
        
        // The buttons are deactivated only after they finish scaling out.
        controlButtons.Scale(false, true, () => controlButtons.gameObject.SetActive(false), 0);
    }


    private void ShowPanel(bool useTween = true)
    {
        panelOpen = true;
        if (!useTween)
        {
            rectTransform.anchoredPosition = startPos;
        }
        else
        {
            moveTween.Play(rectTransform.LeanMoveAnchored(startPos, moveTween.time));
        }
        
        // The handle slides to handleMoveX and keeps its current y.
        Vector2 endHandlePos = new Vector2(handleMoveX, handle.anchoredPosition.y);
        handleMoveTween.Play(handle.LeanMoveAnchored(endHandlePos, handleMoveTween.time));
        
        controlButtons.gameObject.SetActive(true);
        controlButtons.Scale();
    }


    /// <summary>
    /// Starts false, matching the hidden state that Awake sets.
    /// </summary>
    private bool panelOpen;
    public void TogglePanel()
    {
        if (panelOpen)
        {
            HidePanel();
        }
        else
        {
            ShowPanel();
        }
    }
}
