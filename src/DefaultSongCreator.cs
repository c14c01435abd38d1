/*
 * On start, when the custom songs folder does not exist yet, creates it and writes the assigned
 * starter level there: the song file through Save, the cover re-encoded as PNG, and the clip
 * through SavWav.Save.
 */
using System.IO;
using UnityEngine;

public class DefaultSongCreator : MonoBehaviour
{
    [SerializeField] private CustomSong defaultSong;

    private void Start()
    {
        if (!Directory.Exists(CustomSongsLoader.mainFolderPath))
        {
            CreateDefaultSong();
        }
    }

    private void CreateDefaultSong()
    {
        Directory.CreateDirectory(CustomSongsLoader.mainFolderPath);
        // Save comes first because it creates the level folder that the next two writes go into.
        defaultSong.Save();

        var pngData = defaultSong.Thumbnail.texture.EncodeToPNG();
        File.WriteAllBytes(Path.Combine(defaultSong.folderPath, defaultSong.thumbnailFileName), pngData);

        SavWav.Save(defaultSong.folderPath, defaultSong.audioFileName, defaultSong.clip);
    }
}
