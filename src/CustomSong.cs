/*
 * Represents one player-made level as a ScriptableObject and moves it between memory and a JSON
 * song file in the level's own folder under persistentDataPath. Save and Load pass every persisted
 * field through the private SaveData struct. The folder name comes from artist, title and mapper,
 * so Save moves the folder when any of them change, using the static lastSavePath shared by all
 * instances. In the file the top-level fields always hold the default difficulty, and
 * ChangeDifficulty swaps entries of additionalDifficulties into the live fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Sirenix.Utilities;

[CreateAssetMenu(fileName = "Song", menuName = "ScriptableObjects/CustomSong")]
public class CustomSong : Song
{
    [Space]
    public string mapperName = "elmeren";
    public string audioFileName = "audio.mp3";
    public string thumbnailFileName = "thumb.png";
    /// <summary>
    /// GetSongs keeps a loaded level only when this matches its file's name, ignoring case.
    /// </summary>
    public string songFileName = "Hellsnake.song";

    /// <summary>
    /// Workshop item ID compared with the subscribed items; Save sets it to 0 when a workshop level
    /// is saved from the editor.
    /// </summary>
    public ulong steamFileID;
    public bool downloadedFromWorkshop;

    [Space]
    public List<DifficultyData> additionalDifficulties = new List<DifficultyData>();

    /// <summary>
    /// Not saved; -1 means the default difficulty is in the live fields, and any other value
    /// indexes additionalDifficulties.
    /// </summary>
    [NonSerialized] public int currentDifficultyIndex = -1;
    [Space] public string[] SpecialEvents;

    /// <summary>
    /// Snapshot of the default difficulty, taken by Load and by Save while the default is active;
    /// while an extra difficulty is active, Save loads it back so the file's top level stays the
    /// default.
    /// </summary>
    [NonSerialized] public DifficultyData defaultDifficulty;

    /// <summary>
    /// Shared by all instances and keyed by full thumbnail path; CreateAssets and SaveFromEditor
    /// clear it.
    /// </summary>
    private static readonly Dictionary<string, Sprite> ThumbnailCache = new Dictionary<string, Sprite>();

    public const string customSongsFolderName = "CustomSongs";
    public const string workshopSongsFolderName = "_WorkshopSongs";

    /// <summary>
    /// E.g. Artist "A", DisplayName "B" and mapper "C" give "A B (C)" before Encode; a blank title
    /// always gives "temp".
    /// </summary>
    public string mapFolderName
    {
        get
        {
            if (string.IsNullOrWhiteSpace(DisplayName))
            {
                return "temp";
            }

            return (Artist + " " + DisplayName + " (" + mapperName + ")").Encode();
        }
    }

    public string folderPath => downloadedFromWorkshop
        ? Path.Combine(Application.persistentDataPath, customSongsFolderName, workshopSongsFolderName, mapFolderName)
        : Path.Combine(Application.persistentDataPath, customSongsFolderName, mapFolderName);

    public string FilePath => Path.Combine(folderPath, songFileName);
    public string audioPath => Path.Combine(folderPath, audioFileName);

    /// <summary>
    /// Static, so it holds the folder of whichever instance saved last; Save compares the target
    /// path with it to detect a renamed folder.
    /// </summary>
    private static string lastSavePath;

    /// <summary>
    /// Aligns lastSavePath with this level's folder so the next Save sees no rename and moves
    /// nothing.
    /// </summary>
    public void ResetLastSavePath()
    {
        lastSavePath = folderPath;
    }

    /// <summary>
    /// Loads audioPath into the inherited clip; the callback runs one frame after the request,
    /// whether or not a clip was set.
    /// </summary>
    public IEnumerator CreateAudioClip(Action callback = null, bool stream = true, bool loadingToEditor = false)
    {
        var extension = Path.GetExtension(audioPath);

        // An unsupported extension is only logged; the request still runs with AudioType.UNKNOWN.
        if (extension != ".mp3" && extension != ".wav")
        {
            Debug.LogError("Tried to load an audio file other than .mp3 or .wav");
        }

        var audioType = extension switch
        {
            ".mp3" => AudioType.MPEG,
            ".wav" => AudioType.WAV,
            _ => AudioType.UNKNOWN
        };
        
        using (var www = UnityWebRequestMultimedia.GetAudioClip(audioPath, audioType))
        {
            ((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = stream;
            yield return www.SendWebRequest();
            if (www.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.Log(www.error);
            }
            else
            {
                clip = DownloadHandlerAudioClip.GetContent(www);
            }
        }

        yield return null;
        callback?.Invoke();
    }

    /// <summary>
    /// A cache hit assigns the sprite and runs the callback at once without yielding; otherwise the
    /// file is read if present and the callback runs a frame later, even when nothing loaded.
    /// </summary>
    public IEnumerator CreateThumbnail(Action callback = null)
    {
        var thumbnailPath = Path.Combine(folderPath, thumbnailFileName);

        if (ThumbnailCache.ContainsKey(thumbnailPath))
        {
            Thumbnail = ThumbnailCache[thumbnailPath];
            callback?.Invoke();
        }
        else
        {
            if (File.Exists(thumbnailPath))
            {
                using (var www = UnityWebRequestTexture.GetTexture(thumbnailPath))
                {
                    yield return www.SendWebRequest();
                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        Debug.Log(www.error);
                    }
                    else
                    {
                        var thumbnailTexture = DownloadHandlerTexture.GetContent(www);
                        var newSprite = Sprite.Create(thumbnailTexture,
                            new Rect(0f, 0f, thumbnailTexture.width, thumbnailTexture.height), new Vector2(0.5f, 0.5f));
                        Thumbnail = newSprite;

                        // Checked again because another coroutine for the same path may have
                        // filled the entry during the request, and Add would throw on a duplicate
                        // key.
                        if (ThumbnailCache.ContainsKey(thumbnailPath))
                        {
                            ThumbnailCache[thumbnailPath] = Thumbnail;
                        }
                        else
                        {
                            ThumbnailCache.Add(thumbnailPath, Thumbnail);
                        }
                    }
                }
            }

            yield return null;
            callback?.Invoke();
        }
    }

    /// <summary>
    /// Clearing the shared cache first makes the cover be read from disk again; audio and cover
    /// then load one after the other.
    /// </summary>
    public IEnumerator CreateAssets(Action callback = null, bool streamAudio = true, bool fromEditor = false)
    {
        ThumbnailCache.Clear();
        yield return CreateAudioClip(null, streamAudio, fromEditor);
        yield return CreateThumbnail();
        callback?.Invoke();
    }

    /// <summary>
    /// The old file name is handed to Save so it can delete the old song file when the folder is
    /// renamed; a blank title yields "temp.song".
    /// </summary>
    public void SaveFromEditor()
    {
        var lastFileName = songFileName;


        if (!downloadedFromWorkshop)
        {
            mapperName = PlayerPreferences.Nickname;
        }

        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            songFileName = "temp.song";
        }
        else
        {
            songFileName = string.Join("_", DisplayName.Split(Path.GetInvalidFileNameChars())) + ".song";
        }

        Save(null, true, lastFileName);
        ThumbnailCache.Clear();
    }

    public void Save(string folderPathOverride = null, bool savedFromEditor = false, string lastFileName = "")
    {
        // Must come first: it swaps the active extra difficulty out of the live fields that
        // SaveData copies, and LoadCurrentDifficulty at the end swaps it back.
        SaveCurrentDifficulty();

        var wasDownloadedFromWorkshop = downloadedFromWorkshop;
        // Captured before the flags change, because clearing downloadedFromWorkshop makes
        // folderPath point at the local folder.
        var previousFolderPath = wasDownloadedFromWorkshop ? folderPath : null;

        // Saving a workshop level from the editor turns it into the player's own local level.
        if (wasDownloadedFromWorkshop && savedFromEditor)
        {
            downloadedFromWorkshop = false;
            steamFileID = 0;
            mapperName = PlayerPreferences.Nickname;
        }

        var path = folderPathOverride ?? folderPath;

        // Runs before any folder move, so only a file already at the target path is backed up.
        SaveBackup(path);

        var saveData = new SaveData();
        saveData.GetFromSong(this);

        var file = JsonConvert.SerializeObject(saveData, Formatting.Indented, SongSerializerSettings());

        if (wasDownloadedFromWorkshop && savedFromEditor)
        {
            // Copies every file and subfolder of the workshop folder into the new local folder;
            // the workshop folder stays in place.
            CopyDirectory(previousFolderPath, path, true);
        }
        else
        {
            // A target that differs from the last saved folder means a rename, e.g. retitling "B"
            // to "D" moves the folder for "A B (C)" to "A D (C)"; the old-named song file is
            // deleted so only the new one remains.
            if (!lastSavePath.IsNullOrWhitespace() && path != lastSavePath)
            {
                var lastSongFilePath = Path.Combine(lastSavePath, lastFileName);

                if (File.Exists(lastSongFilePath))
                {
                    File.Delete(lastSongFilePath);
                }

                var tempPath = Path.Combine(Application.persistentDataPath, "RenameTemp");

                Directory.Move(lastSavePath, tempPath);
                Directory.Move(tempPath, path);
            }

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        File.WriteAllText(Path.Combine(path, songFileName), file);
        lastSavePath = path;
        LoadCurrentDifficulty();
    }

    /// <summary>
    /// Keeps a single backup, LastSaved.song in the custom songs folder, overwritten by every save
    /// that replaces an existing file.
    /// </summary>
    private void SaveBackup(string path)
    {
        var filePath = Path.Combine(path, songFileName);

        if (File.Exists(filePath))
        {
            var backupFilePath = Path.Combine(Application.persistentDataPath, customSongsFolderName, "LastSaved.song");
            File.Copy(filePath, backupFilePath, true);
        }
    }

    /// <summary>
    /// Files are copied without overwrite, so a file already at the destination makes CopyTo throw
    /// an IOException.
    /// </summary>
    private static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
    {
        // Get information about the source directory
        var dir = new DirectoryInfo(sourceDir);

        // Check if the source directory exists
        if (!dir.Exists)
            throw new DirectoryNotFoundException($"Source directory not found: {dir.FullName}");

        // Cache directories before we start copying
        DirectoryInfo[] dirs = dir.GetDirectories();

        // Create the destination directory
        Directory.CreateDirectory(destinationDir);

        // Get the files in the source directory and copy to the destination directory
        foreach (FileInfo file in dir.GetFiles())
        {
            string targetFilePath = Path.Combine(destinationDir, file.Name);
            file.CopyTo(targetFilePath);
        }

        // If recursive and copying subdirectories, recursively call this method
        if (recursive)
        {
            foreach (DirectoryInfo subDir in dirs)
            {
                string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                CopyDirectory(subDir.FullName, newDestinationDir, true);
            }
        }
    }

    /// <summary>
    /// Without an override the path comes from the current name fields, so they must already locate
    /// the file; the loaded top-level data becomes the active default difficulty.
    /// </summary>
    public void Load(string filePathOverride = "")
    {
        var songPath = Path.Combine(folderPath, songFileName);
        var json = File.ReadAllText(filePathOverride.IsNullOrWhitespace()
            ? songPath
            : filePathOverride);
        var saveData = JsonConvert.DeserializeObject<SaveData>(json, SongSerializerSettings());

        saveData.LoadToSong(this);
        LoadSpecialEvents();

        defaultDifficulty = new DifficultyData();
        defaultDifficulty.GetFromSong(this);
        currentDifficultyIndex = -1;
    }

    /// <summary>
    /// A null or empty array leaves customEvents as it was.
    /// </summary>
    public void LoadSpecialEvents()
    {
        if (SpecialEvents != null && SpecialEvents.Length != 0)
        {
            customEvents = new CustomSongEvent[SpecialEvents.Length];
            
            for (int i = 0; i < SpecialEvents.Length; i++)
            {
                var songEvent = CustomSongEvent.FromJson(SpecialEvents[i]);
                songEvent.Init();
                customEvents[i] = songEvent;
            }
        }
    }

    /// <summary>
    /// Overwrites the live fields directly, so edits made to the previous difficulty since the last
    /// Save are lost.
    /// </summary>
    public void ChangeDifficulty(int difficultyIndex)
    {
        var difficultyData = GetDifficulty(difficultyIndex);
        difficultyData.LoadToSong(this);
        currentDifficultyIndex = difficultyIndex;
    }

    /// <summary>
    /// With the default active, only its snapshot is refreshed; otherwise the live fields go into
    /// the active slot and the default is loaded back for SaveData.
    /// </summary>
    private void SaveCurrentDifficulty()
    {
        if (currentDifficultyIndex == -1)
        {
            defaultDifficulty = new DifficultyData();
            defaultDifficulty.GetFromSong(this);
            return;
        }

        var difficultyData = new DifficultyData();
        difficultyData.GetFromSong(this);
        additionalDifficulties[currentDifficultyIndex] = difficultyData;

        defaultDifficulty.LoadToSong(this);
    }

    private void LoadCurrentDifficulty()
    {
        if (currentDifficultyIndex == -1)
        {
            return;
        }

        GetCurrentDifficulty().LoadToSong(this);
    }

    public DifficultyData GetCurrentDifficulty()
    {
        return GetDifficulty(currentDifficultyIndex);
    }

    /// <summary>
    /// Out-of-range indices log an error and fall back to the default, e.g. with two extra
    /// difficulties, index 2 returns defaultDifficulty.
    /// </summary>
    public DifficultyData GetDifficulty(int index)
    {
        if (index == -1)
        {
            return defaultDifficulty;
        }

        if (index < -1 || index >= additionalDifficulties.Count)
        {
            Debug.LogError("Tried to get a non-existent difficulty");
            return defaultDifficulty;
        }

        return additionalDifficulties[index];
    }

    public void UpdateHideFlags(HideFlags flags)
    {
        hideFlags = flags;
    }

    /// <summary>
    /// Defines the song file: Newtonsoft.Json writes these public fields by name, so renaming one
    /// changes the format; lists and arrays are shared with the song, not copied.
    /// </summary>
    [Serializable]
    private struct SaveData
    {
        public string mapperName;

        public string audioFileName;
        public string thumbnailFileName;
        public string songFileName;

        public ulong steamFileID;
        public bool downloadedFromWorkshop;

        public string DisplayName;
        public string Artist;
        public string DifficultyName;
        public float PreviewTimeSeconds;
        public float Bpm;

        public DifficultySettings DifficultySettings;
        public int FirstBeatOffsetInMs;
        public List<TimingPoint> TimingPoints;

        public Note[] RightDiscNotes;
        public Note[] LeftDiscNotes;

        public SongEvent[] SongEvents;
        public SpecialSection[] SpecialSections;
        public List<Break> Breaks;

        public List<DifficultyData> AdditionalDifficulties;

        public string[] SpecialEvents;
        public List<RotationSpeedChange> RotationSpeedChanges;

        /// <summary>
        /// Keeps only bare file names, e.g. "sub/audio.mp3" becomes "audio.mp3", so assets are
        /// looked up directly inside folderPath.
        /// </summary>
        public void LoadToSong(CustomSong song)
        {
            song.mapperName = mapperName;
            song.audioFileName = Path.GetFileName(audioFileName);
            song.thumbnailFileName = Path.GetFileName(thumbnailFileName);
            song.songFileName = Path.GetFileName(songFileName);
            song.steamFileID = steamFileID;
            song.downloadedFromWorkshop = downloadedFromWorkshop;

            song.DisplayName = DisplayName;
            song.Artist = Artist;
            song.DifficultyName = DifficultyName;
            song.PreviewTimeSeconds = PreviewTimeSeconds;
            song.bpm = Bpm;

            song.difficultySettings = DifficultySettings;
            song.firstBeatOffsetInMs = FirstBeatOffsetInMs;
            song.timingPoints = TimingPoints;

            song.rightDiscNotes = RightDiscNotes;
            song.leftDiscNotes = LeftDiscNotes;

            song.songEvents = SongEvents;
            song.specialSections = SpecialSections;
            song.breaks = Breaks;
            song.additionalDifficulties = AdditionalDifficulties;

            song.SpecialEvents = SpecialEvents;
            song.rotationSpeedChanges = RotationSpeedChanges;
        }

        public void GetFromSong(CustomSong song)
        {
            mapperName = song.mapperName;
            audioFileName = song.audioFileName;
            thumbnailFileName = song.thumbnailFileName;
            songFileName = song.songFileName;
            steamFileID = song.steamFileID;
            downloadedFromWorkshop = song.downloadedFromWorkshop;

            DisplayName = song.DisplayName;
            Artist = song.Artist;
            DifficultyName = song.DifficultyName;
            PreviewTimeSeconds = song.PreviewTimeSeconds;
            Bpm = song.bpm;

            DifficultySettings = song.difficultySettings;
            FirstBeatOffsetInMs = song.firstBeatOffsetInMs;
            TimingPoints = song.timingPoints;

            RightDiscNotes = song.rightDiscNotes;
            LeftDiscNotes = song.leftDiscNotes;

            SongEvents = song.songEvents;
            SpecialSections = song.specialSections;
            Breaks = song.breaks;
            AdditionalDifficulties = song.additionalDifficulties;

            SpecialEvents = song.SpecialEvents;
            RotationSpeedChanges = song.rotationSpeedChanges;
        }
    }

    /// <summary>
    /// Holds only per-difficulty data; title, artist, audio, BPM and timing points stay shared
    /// across a level's difficulties.
    /// </summary>
    [Serializable]
    public struct DifficultyData
    {
        public string DifficultyName;

        public DifficultySettings DifficultySettings;

        public Note[] RightDiscNotes;
        public Note[] LeftDiscNotes;

        public SongEvent[] SongEvents;
        public SpecialSection[] SpecialSections;
        public List<Break> Breaks;

        public int NoteCount()
        {
            return LeftDiscNotes.Length + RightDiscNotes.Length;
        }

        /// <summary>
        /// Returns the timeInSec of the latest note across both discs, or 0 with no notes; both
        /// arrays must be non-null.
        /// </summary>
        public float Length()
        {
            var allNotes = LeftDiscNotes.Concat(RightDiscNotes).OrderBy(note => note.time).ToArray();

            if (allNotes.Length == 0) return 0;

            return allNotes.Last().timeInSec;
        }

        public float NoteDensity()
        {
            var length = Length();

            if (length <= 0) return 0;

            // E.g. 250 notes over 120 seconds gives 2.0833; times 100 is 208.33, rounded to 208,
            // so the result is 2.08.
            return Mathf.Round(NoteCount() / length * 100f) / 100f;
        }

        public void LoadToSong(CustomSong song)
        {
            song.DifficultyName = DifficultyName;

            song.difficultySettings = DifficultySettings;

            song.rightDiscNotes = RightDiscNotes;
            song.leftDiscNotes = LeftDiscNotes;

            song.songEvents = SongEvents;
            song.specialSections = SpecialSections;
            song.breaks = Breaks;
        }

        public void GetFromSong(CustomSong song)
        {
            DifficultyName = song.DifficultyName;

            DifficultySettings = song.difficultySettings;

            RightDiscNotes = song.rightDiscNotes;
            LeftDiscNotes = song.leftDiscNotes;

            SongEvents = song.songEvents;
            SpecialSections = song.specialSections;
            Breaks = song.breaks;
        }

        /// <summary>
        /// Shallow copy: the note arrays, event arrays and break list stay shared with the
        /// original.
        /// </summary>
        public DifficultyData Clone()
        {
            return (DifficultyData) MemberwiseClone();
        }
    }

    /// <summary>
    /// E.g. title "Song" with difficulty "Hard" gives "Song (Hard)".
    /// </summary>
    public static implicit operator string(CustomSong s)
    {
        return s.DisplayName + " (" + s.DifficultyName + ")";
    }
}
