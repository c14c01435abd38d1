/*
 * Steps through the songs of the current MapPack, fills the song info, thumbnail and buttons, and
 * starts the preview music and background color for the selected song. Listeners are told through
 * OnSelectedSongChanged. When a map is played, the static pack and index are stored, and the next
 * OnEnable restores them once and then clears them. Selecting a pack elsewhere only swaps the pack
 * reference.
 */
using System;
using GameJolt.API;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class SongSelectionCarousel : MonoBehaviour
{
    public MapPack pack;

    [Space]
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI artist;
    [SerializeField] private TextMeshProUGUI difficulty;
    [SerializeField] private TextMeshProUGUI noteCount;
    [SerializeField] private TextMeshProUGUI length;
    [SerializeField] private Image thumbnail;

    [Space]
    [SerializeField] private Button next;
    [SerializeField] private Button previous;
    [SerializeField] private ScaleTween thumbnailScaleTween;
    [SerializeField] private ScaleTween textScaleTween;
    [SerializeField] private AudioSfx changeMapSfx;
    
    [Space, SerializeField] private MenuPlaylistPlayer musicPlayer;
    [SerializeField] private MainMenuBackgroundColorChanger backgroundColorChanger;
    [SerializeField] private MapPackCarousel mapPackCarousel;

    [Space, SerializeField] private Button playButton;
    [SerializeField] private GameObject lockedGameobject;

    /// <summary>
    /// Re-evaluated on every read, so it always follows the current pack and index.
    /// </summary>
    public Song selectedSong => pack.songs[currentIndex];

    public int currentIndex;
    /// <summary>
    /// Static, so these survive loading the gameplay scene and returning to the menu.
    /// </summary>
    private static int? playedIndex;
    private static MapPack playedPack;

    public event Action<Song> OnSelectedSongChanged;

    private void Awake()
    {
        MapPack.OnSelected += ChangePack;
    }

    private void OnEnable()
    {
        // A stored index is used once and then cleared, so a later enable without playing starts
        // at index 0.
        currentIndex = playedIndex ?? 0;
        if (playedPack != null)
        {
            pack = playedPack;
        }
        playedPack = null;
        playedIndex = null;
        
        previous.interactable = currentIndex != 0;
        // For a pack with only one song, both buttons end up non-interactable.
        next.interactable = currentIndex + 1 != pack.songs.Length;
        
        lockedGameobject.SetActive(false);
        playButton.interactable = true;
        
        // false: the first display after enabling shows no scale tweens.
        UpdateSelectedSong(false);
    }

    private void OnDestroy()
    {
        MapPack.OnSelected -= ChangePack;
    }

    /// <summary>
    /// Only the reference changes. currentIndex and the UI are not touched until the next enable.
    /// </summary>
    public void ChangePack(MapPack newPack)
    {
        pack = newPack;
    }

    public void Next()
    {
        // At the last song this returns without sound or update.
        if (currentIndex + 1 == pack.songs.Length)
        {
            return;
        }

        currentIndex++;

        previous.interactable = true;
        next.interactable = currentIndex + 1 != pack.songs.Length;
        
        changeMapSfx.Play();

        UpdateSelectedSong();
    }

    public void Previous()
    {
        if (currentIndex == 0)
        {
            return;
        }

        currentIndex--;

        next.interactable = true;
        previous.interactable = currentIndex != 0;
        
        changeMapSfx.Play();

        UpdateSelectedSong();
    }

    void UpdateSelectedSong(bool scaleTweens = true)
    {
        title.text = selectedSong.DisplayName;
        artist.text = selectedSong.Artist;
        difficulty.text = "Difficulty: " + selectedSong.DifficultyName;
        noteCount.text = $"Note Count: {selectedSong.leftDiscNotes.Length + selectedSong.rightDiscNotes.Length}";

        var length = selectedSong.Length();
        
        // Minutes and seconds from the song length, with the seconds padded to two digits. For
        // example, a length of 125 gives "Length: 2:05".
        this.length.text = $"Length: {(length / 60).Floor()}:{(length % 60).Floor():00}";
        thumbnail.sprite = selectedSong.Thumbnail;

        if (scaleTweens)
        {
            thumbnailScaleTween.Scale(false);
            textScaleTween.Scale(false);
        }

        // Function to play the preview of the song.
        musicPlayer.PlaySong(selectedSong, changeColor: true, selectedSong.PreviewTimeSeconds);

        // Sets the music Queue
        musicPlayer.ResetQueue(selectedSong);

        // Changes the colors of the background to the preview color of the song
        backgroundColorChanger.ChangeColor(selectedSong.PreviewColor);

        // Raised after the UI and music are updated, so listeners see a consistent state.
        OnSelectedSongChanged?.Invoke(selectedSong);
    }

    public void PlaySelectedMap()
    {
        // Recorded so that OnEnable can return to this song when the menu loads again.
        playedIndex = currentIndex;
        playedPack = pack;
        mapPackCarousel.SetPlayedPackIndex(pack);
        
        // Sets the state.
        MainMenu.playedState = MainMenu.PlayState.PlayedMap;
        
        // Passes the song to be loaded.
        SongLoader.songToLoad = selectedSong;
        
        // Loads the gameplay scene.
        Singleton<TransitionManager>.instance.LoadScene(2);
    }
}
