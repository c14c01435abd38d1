/*
 * Drives the custom-songs menu. On enable it waits one frame, shows a loading indicator, asks the
 * loader for every custom song and rebuilds a list of buttons cloned from a hidden template.
 * Typing in the search box hides each button whose song fails the query. ShowMapDetails records
 * selectedSong, highlights that song's button and previews its audio through the playlist player.
 * The Play, Edit and Delete actions then work on that selection: they load scene 2, load scene 3,
 * or remove the song's folder and reload the list. CreateNewMap builds a blank song from a chosen
 * audio file and opens it in scene 3.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SFB;
using Sirenix.Utilities;
using Steamworks;
using TMPro;
using UnityEngine;

public class MenuCustomSongsPanel : MonoBehaviour
{
    [SerializeField] private GameObject loadingObject;
    [SerializeField] private GameObject songList;
    [SerializeField] private GameObject settingsCanvas;
    [SerializeField] private CustomSongsLoader songsLoader;
    [SerializeField] private MenuPlaylistPlayer musicPlayer;
    [SerializeField, Space] private CustomMapButton mapButtonTemplate;
    [SerializeField] private CustomSongsViewPanel songPanel;
    [SerializeField] private SkinPurchasePopup deletePrompt;
    [SerializeField, Space] private TMP_InputField searchField;

    [SerializeField, Space] private GameObject infoPanel;
    [SerializeField] private GameObject leaderboardsPanel;

    private List<CustomMapButton> mapButtons = new List<CustomMapButton>();

    private bool hasLoadedSongs = false;
    public CustomSong[] loadedSongs;
    public CustomSong selectedSong;
    /// <summary>
    /// Null while the view panel has no difficulty chosen (index -1). Otherwise it looks up that
    /// index on selectedSong, so a selected song is required whenever the index is not -1.
    /// </summary>
    public CustomSong.DifficultyData? CurrentDifficulty =>
        songPanel.currentDifficulty == -1
            ? (CustomSong.DifficultyData?)null
            : selectedSong.GetDifficulty(songPanel.currentDifficulty);

    private CustomMapButton selectedMapButton;

    public event Action OnSelectedSongChanged;


    private void OnEnable()
    {
        // Loading is deferred by one frame's delta time. LoadMaps then returns early if the object
        // was deactivated in the meantime.
        WaitUtils.Wait(Time.deltaTime, false, LoadMaps);
    }


    private void LoadMaps()
    {
        if (!gameObject.activeSelf) return;
        // Stays false until ProcessLoadedSongs runs, which keeps SearchFilter and the focus grab
        // in FixedUpdate idle while loading.
        hasLoadedSongs = false;
        selectedSong = null;
        loadingObject.SetActive(true);
        songList.SetActive(false);
        // The text is cleared before the listener is attached, so this reset does not run
        // SearchFilter. The RemoveListener in OnDisable pairs with the AddListener below.
        searchField.text = "";
        searchField.onValueChanged.AddListener(SearchFilter);
        searchField.ActivateInputField();
        // Loading can finish later. ProcessLoadedSongs receives the array and completes the switch
        // from the loading indicator to the list.
        songsLoader.LoadAllCustomSongs(ProcessLoadedSongs);
    }


    private void OnDisable()
    {
        searchField.onValueChanged.RemoveListener(SearchFilter);
    }


    private void ProcessLoadedSongs(CustomSong[] songs)
    {
        hasLoadedSongs = true;
        loadedSongs = songs;
        // The template is activated for a moment so its clones come out active. It is hidden again
        // once cloning is done.
        mapButtonTemplate.gameObject.SetActive(true);
        // Removes every sibling of the template left from an earlier load, keeping the template
        // itself.
        foreach (Transform button in mapButtonTemplate.transform.parent)
        {
            if (button == mapButtonTemplate.transform) continue;
            Destroy(button.gameObject);
        }

        mapButtons.Clear();

        foreach (CustomSong song in loadedSongs)
        {
            // Creates one button per song, in the loader's order. SearchFilter and ShowMapDetails
            // later read each button's song back through assignedSong.
            CustomMapButton mapButton = Instantiate(mapButtonTemplate, mapButtonTemplate.transform.parent);
            mapButton.UpdateUI(song, this);
            mapButtons.Add(mapButton);
        }

        mapButtonTemplate.gameObject.SetActive(false);
        loadingObject.SetActive(false);
        songList.SetActive(true);
    }


    void FixedUpdate()
    {
        // Refocuses the search box on each physics step so typing always lands there. This is
        // skipped while the settings canvas is open or before songs have loaded.
        if (!settingsCanvas.activeSelf && hasLoadedSongs && !searchField.isFocused)
            searchField.ActivateInputField();
    }


    private void SearchFilter(string textFilter)
    {
        if (!hasLoadedSongs) return;

        // An empty or whitespace-only query shows every button again.
        if (textFilter.IsNullOrWhitespace())
        {
            foreach (var button in mapButtons)
                button.gameObject.SetActive(true);

            return;
        }

        // The query is split on single spaces, and every word must appear, ignoring case, within
        // one field. For example, "foo bar" matches an artist containing both words, but not a
        // title with "foo" plus an artist with "bar". A double space yields an empty word, which
        // every text contains.
        string[] filters = textFilter.Split(' ');
        bool PassesFilter(string text)
        {
            return filters.All(filter => text.ToLowerInvariant().Contains(filter.ToLowerInvariant()));
        }

        bool PassesSong(CustomSong song)
        {
            if (PassesFilter(song.DisplayName)) return true;
            if (PassesFilter(song.Artist)) return true;
            return false;
        }

        bool PassesMapper(CustomSong song)
        {
            return PassesFilter(song.mapperName);
        }

        // Checks the main difficulty name and every name in additionalDifficulties.
        bool PassesDiffName(CustomSong song)
        {
            if (PassesFilter(song.DifficultyName)) return true;
            if (song.additionalDifficulties.Any(diff => PassesFilter(diff.DifficultyName))) return true;
            return false;
        }

        foreach (CustomMapButton button in mapButtons)
        {
            CustomSong song = button.assignedSong;
            // A button stays visible if any one field (title, artist, mapper or a difficulty name)
            // holds all of the query words.
            bool active = PassesSong(song) || PassesMapper(song) || PassesDiffName(song);
            button.gameObject.SetActive(active);
        }
    }


    public void ShowMapDetails(CustomSong song)
    {
        // Picking the already selected song does nothing, so its preview is not restarted.
        if (song == selectedSong) return;

        selectedSong = song;

        StartCoroutine(LoadClipCoroutine(song));

        // Resets the difficulty index to -1, so CurrentDifficulty is null until the user picks
        // one.
        songPanel.SelectDifficulty(-1, song);

        // Collapses the previous button before expanding the new one. First throws
        // InvalidOperationException if no current button holds the song.
        if (selectedMapButton != null)
            selectedMapButton.UpdateHeight(false);

        selectedMapButton = mapButtons.First(mapButton => mapButton.assignedSong == song);
        selectedMapButton.UpdateHeight(true);
        // Raised only after selectedSong and the highlighted button are both updated.
        OnSelectedSongChanged?.Invoke();
    }


    // Used to avoid race conditions if loading the clip takes longer than the player takes to select the next map
    private IEnumerator LoadClipCoroutine(CustomSong song)
    {
        // Waits until the clip is built. It then plays from the song's preview time without
        // changing the background color.
        yield return song.CreateAudioClip(null, true, false);
        musicPlayer.PlaySong(song, false, song.PreviewTimeSeconds);
        // A queue position of -1 makes the next PlayNext land on index 0, the default first song.
        musicPlayer.ResetQueue(-1);
    }


    public void PlaySelectedSong()
    {
        if (selectedSong == null) return;
        // Applies the chosen difficulty's data to the song before loading. With -1 the song keeps
        // its own data.
        if (songPanel.currentDifficulty != -1)
            CurrentDifficulty?.LoadToSong(selectedSong);

        MainMenu.playedState = MainMenu.PlayState.PlayedCustomMap;
        SongLoader.songToLoad = selectedSong;
        selectedSong.LoadSpecialEvents();

        // The callback captures this local, so the scene loads with this song's clip even if
        // selectedSong changes before the clip is ready.
        CustomSong song = selectedSong;
        StartCoroutine(song.CreateAudioClip(() => TransitionManager.instance.LoadScene(2, song.clip), false, false));
    }

    
    public void EditSelectedSong()
    {
        if (selectedSong == null) return;
        
        // Closes settings and resets the save path. It then hands the song to the editor scene (3)
        // through EditorMapLoader.
        Settings.SetOpen(false);
        selectedSong.ResetLastSavePath();
        
        MainMenu.playedState = MainMenu.PlayState.PlayedCustomMap;
        EditorMapLoader.customMapToLoad = selectedSong;
        TransitionManager.instance.LoadScene(3);
    }


    public void DeleteSelectedSongPopup()
    {
        if (selectedSong == null) return;
        // This action runs only when the delete prompt invokes it.
        Action deleteAction = () =>
        {
            // The delayed callback reads the folder path from this local copy.
            CustomSong song = selectedSong;
            if (selectedSong.downloadedFromWorkshop)
                SteamUGC.UnsubscribeItem(new PublishedFileId_t(selectedSong.steamFileID));

            songPanel.Hide();
            // Replaces the preview with a random queue song and keeps the current background
            // color.
            musicPlayer.PlayRandom(false);

            // A workshop item waits 0.5 s after unsubscribing before its folder is deleted
            // recursively, while a local song is deleted at once. The list is reloaded afterwards.
            WaitUtils.Wait(selectedSong.downloadedFromWorkshop ? 0.5f : 0, false, () =>
            {
                System.IO.Directory.Delete(song.folderPath, true);
                selectedSong = null;
                LoadMaps();
            });
        };
        deletePrompt.Popup(deleteAction.Invoke);
    }


    public void CreateNewMap()
    {
        // Shows the cursor for the file dialog. CreateMapCallback hides it again.
        Cursor.visible = true;
        ExtensionFilter[] filter = new[]
        {
            new ExtensionFilter("Audio files (.wav, .mp3)", "wav", "mp3"),
        };
        string userFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // Opens an asynchronous single-file picker limited to wav and mp3, starting in the user
        // profile folder.
        StandaloneFileBrowser.OpenFilePanelAsync("Choose song audio", userFolderPath, filter, false, CreateMapCallback);
    }


    private void CreateMapCallback(string[] fileStrings)
    {
        Settings.SetOpen(false);
        Cursor.visible = false;
        // A cancelled dialog gives an empty array. Settings are still closed and the cursor hidden
        // before returning.
        if (fileStrings.Length == 0) return;

        string path = System.IO.Path.Combine(Application.persistentDataPath, CustomSong.customSongsFolderName, "temp");
        // An existing "temp" folder is renamed to "temp_backup" after any older backup is deleted,
        // since Directory.Move throws when the target already exists.
        if (System.IO.Directory.Exists(path))
        {
            if (System.IO.Directory.Exists(path + "_backup"))
                System.IO.Directory.Delete(path + "_backup", true);
            System.IO.Directory.Move(path, path + "_backup");
        }

        CustomSong song = ScriptableObject.CreateInstance<CustomSong>();
        // Starts the song at 128 BPM with no offset, empty note and event arrays, and one "Normal"
        // difficulty.
        song.bpm = 128;
        song.firstBeatOffsetInMs = 0;
        song.difficultySettings = new DifficultySettings
        {
            noteAppearTime = 0.75f,
            rotationSpeed = 65
        };
        song.leftDiscNotes = Array.Empty<Note>();
        song.rightDiscNotes = Array.Empty<Note>();
        song.songEvents = Array.Empty<SongEvent>();
        song.additionalDifficulties = new List<CustomSong.DifficultyData>();
        song.DifficultyName = "Normal";
        song.ResetLastSavePath();
        song.SaveFromEditor();
        
        // Marks the asset with DontUnloadUnusedAsset so the engine's unused-asset unloading does
        // not free it.
        song.UpdateHideFlags(HideFlags.DontUnloadUnusedAsset);

        string audioExtension = System.IO.Path.GetExtension(fileStrings[0]);

        // The audio is stored as "audio" plus the original extension, for example "track.mp3"
        // becomes "audio.mp3", and is copied to audioPath.
        song.audioFileName = "audio" + audioExtension;
        System.IO.File.Copy(fileStrings[0], song.audioPath);

        MainMenu.playedState = MainMenu.PlayState.PlayedCustomMap;
        EditorMapLoader.customMapToLoad = song;

        TransitionManager.instance.LoadScene(3);
    }
    
    
    /// <summary>
    /// Calls with false are ignored. True shows the info panel and hides the leaderboards panel.
    /// </summary>
    public void EnableInfoPanel(bool active = true)
    {
        if (!active)
            return;
        
        infoPanel.SetActive(true);
        leaderboardsPanel.SetActive(false);
    }
    
    
    public void EnableLeaderboardsPanel(bool active = true)
    {
        // The mirror of EnableInfoPanel: false is ignored, and true shows the leaderboards panel
        // and hides the info panel.
        if (!active)
            return;
        
        infoPanel.SetActive(false);
        leaderboardsPanel.SetActive(true);
    }
}
