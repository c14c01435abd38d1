/*
 * Builds the list of playable custom levels from disk and keeps workshop levels in step with the
 * player's Steam subscriptions. LoadingCoroutine reads every level folder and lets
 * GetNewWorkshopContent delete unsubscribed copies and copy new or updated items out of Steam's
 * install folders. It reads the folders again only when that step set songsChanged. It then sorts
 * the levels by folder name, loads each cover in turn and hands the array to the callback.
 * Workshop copies are saved once after copying so their files carry the item ID and workshop flag.
 */
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class CustomSongsLoader : MonoBehaviour
{
    public static string mainFolderPath => Path.Combine(Application.persistentDataPath, CustomSong.customSongsFolderName);
    
    /// <summary>
    /// Set by GetNewWorkshopContent whenever it deletes or copies a folder; reset at the start of
    /// each load.
    /// </summary>
    bool songsChanged;

    public void LoadAllCustomSongs(Action<CustomSong[]> callback = null)
    {
        StartCoroutine(LoadingCoroutine(callback));
    }

    IEnumerator LoadingCoroutine(Action<CustomSong[]> callback)
    {
        List<CustomSong> songs = GetSongs();

        songsChanged = false;

        yield return GetNewWorkshopContent(songs);

        if (songsChanged)
        {
            songs = GetSongs();
        }

        // Sorting by folder name mixes workshop and local levels into one order.
        songs = songs.OrderBy(song => song.mapFolderName).ToList();

        foreach (var song in songs)
        {
            // Covers load one after another; each CreateThumbnail finishes before the next starts.
            yield return song.CreateThumbnail();
        }

        yield return new WaitForSeconds(0.1f);
        callback?.Invoke(songs.ToArray());
    }

    private IEnumerator GetNewWorkshopContent(IReadOnlyList<CustomSong> songs)
    {
        // Without Steam nothing is synced and songsChanged stays false.
        if (!SteamManager.Initialized) yield break;

        uint subscribedItemsCount = SteamUGC.GetNumSubscribedItems();
        PublishedFileId_t[] subscribedItems = new PublishedFileId_t[subscribedItemsCount];
        SteamUGC.GetSubscribedItems(subscribedItems, subscribedItemsCount);

        // A workshop copy whose ID is no longer among the subscriptions has its whole folder
        // deleted.
        foreach (var song in songs.Where(song => song.downloadedFromWorkshop))
        {
            if (subscribedItems.All(subscribedSong => subscribedSong.m_PublishedFileId != song.steamFileID))
            {
                Directory.Delete(song.folderPath, true);
                songsChanged = true;
            }
        }

        var workshopFolder = Path.Combine(mainFolderPath, CustomSong.workshopSongsFolderName);

        if (!Directory.Exists(workshopFolder))
        {
            Directory.CreateDirectory(workshopFolder);
        }

        // Each query's callback sets this flag when it ends, even on an exception; the WaitUntil below
        // keeps only one query in flight, so songsChanged is final when the coroutine ends.
        bool previousQueryCompleted = false;

        foreach (var workshopLevelID in subscribedItems)
        {
            UGCQueryHandle_t getWorkshopQuery = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { workshopLevelID }, 1);
            SteamAPICall_t queryCall = SteamUGC.SendQueryUGCRequest(getWorkshopQuery);
            CallResult<SteamUGCQueryCompleted_t> queryCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(null);
            
            previousQueryCompleted = false;

            queryCallResult.Set(queryCall, (param, bIOFailure) =>
            {
                try
                {
                    if (bIOFailure)
                    {
                        Debug.Log("Get workshop query failed");
                    }
                    else
                    {
                        // Only result 0 is read, since each query asks about a single item; install
                        // info is available only once Steam has the item on disk.
                        SteamUGC.GetQueryUGCResult(getWorkshopQuery, 0, out SteamUGCDetails_t pDetails);
                        if (SteamUGC.GetItemInstallInfo(workshopLevelID, out var punSizeOnDisk, out var pchFolder, 1024,
                            out var punTimeStamp))
                        {
                            CustomSong song = null;
                            var songPath = "";

                            // The first .song file in Steam's folder is loaded just to learn the
                            // level's folder name under _WorkshopSongs.
                            foreach (var path in Directory.GetFiles(pchFolder))
                            {
                                if (Path.GetExtension(path) != ".song") continue;
                                song = ScriptableObject.CreateInstance<CustomSong>();
                                song.Load(path);
                                songPath = path;
                                break;
                            }

                            if (song != null)
                            {
                                var destinationFolderPath = Path.Combine(workshopFolder, song.mapFolderName);

                                if (NeedsToBeUpdated(song, destinationFolderPath, songPath, (long)punTimeStamp))
                                {
                                    // The old copy is removed before copying, since CopyDirectory does
                                    // not overwrite existing files.
                                    if (Directory.Exists(destinationFolderPath))
                                    {
                                        Directory.Delete(destinationFolderPath, true);
                                    }

                                    CopyDirectory(pchFolder, destinationFolderPath, true);
                                    songsChanged = true;

                                    foreach (var path in Directory.GetFiles(destinationFolderPath))
                                    {
                                        if (Path.GetExtension(path) != ".song") continue;
                                        // Reloaded from the copy, stamped with the item ID and
                                        // workshop flag, and saved back so later loads recognise it;
                                        // aligning lastSavePath with the song's folder first stops
                                        // Save from treating this write as a rename.
                                        song = ScriptableObject.CreateInstance<CustomSong>();
                                        song.Load(path);
                                        song.steamFileID = workshopLevelID.m_PublishedFileId;
                                        song.downloadedFromWorkshop = true;
                                        song.ResetLastSavePath();
                                        song.Save();
                                        song.ResetLastSavePath();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    SteamUGC.ReleaseQueryUGCRequest(getWorkshopQuery);
                    previousQueryCompleted = true;
                }
            });

            yield return new WaitUntil(() => previousQueryCompleted);
        }
    }

    /// <summary>
    /// True when the level's workshop copy is missing, or when the copy's .song file was last written
    /// before the item's update timestamp Steam reports, e.g. written at 1000 with timestamp 1200;
    /// otherwise the existing copy is kept.
    /// </summary>
    private static bool NeedsToBeUpdated(CustomSong song, string songFolderPath, string steamSongFilePath, long lastUpdateTimeUnix)
    {
        if (!Directory.Exists(songFolderPath))
        {
            Debug.Log("Directory doesn't exist, needs to update");
            return true;
        }

        if (new DateTimeOffset(File.GetLastWriteTime(Path.Combine(songFolderPath, Path.GetFileName(steamSongFilePath)))).ToUnixTimeSeconds() < lastUpdateTimeUnix)
        {
            // if the file of the song in the workshop folder is older than the item's last update on steam, then it needs to update
            return true;
        }

        return false;
    }

    /// <summary>
    /// Files are copied without overwrite, so callers must clear the destination first.
    /// </summary>
    static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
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
    /// Lists every top-level level folder plus each folder inside _WorkshopSongs, loads every .song
    /// file in them and returns those that load; the custom songs folder must already exist.
    /// </summary>
    internal static List<CustomSong> GetSongs()
    {
        var songDirs = Directory.GetDirectories(mainFolderPath, "*", SearchOption.TopDirectoryOnly).ToList();
        var workshopMainFolderPath = Path.Combine(mainFolderPath, CustomSong.workshopSongsFolderName);

        if (songDirs.Contains(workshopMainFolderPath))
        {
            var dirs = Directory.GetDirectories(workshopMainFolderPath, "*", SearchOption.TopDirectoryOnly);
            songDirs = songDirs.Concat(dirs).ToList();
            // The workshop parent is removed so its own files are not scanned as a level.
            songDirs.Remove(workshopMainFolderPath);
        }

        var songs = new List<CustomSong>();

        foreach (var dir in songDirs)
        {
            foreach (var path in Directory.GetFiles(dir))
            {
                if (Path.GetExtension(path) != ".song") continue;
                var song = ScriptableObject.CreateInstance<CustomSong>();

                // A file that fails to parse is logged and skipped rather than aborting the whole
                // list.
                try
                {
                    song.Load(path);
                }
                catch (Exception e)
                {
                    Debug.LogError("Error loading song: " + path);
                    Debug.LogException(e);

                    continue;
                }

                // Drops .song files whose stored songFileName differs from their own name, e.g. a
                // "Copy.song" holding "Hellsnake.song".
                if (!string.Equals(song.songFileName, Path.GetFileName(path), StringComparison.OrdinalIgnoreCase))
                {
                    Destroy(song);
                }
                else
                {
                    songs.Add(song);
                }
            }
        }

        return songs;
    }
}
