/*
 * After a WaitUtils.Wait callback, it loads all custom songs, picks the one whose file name equals
 * songToLoadName, and falls back to the first song when none matches. It hands the choice to
 * EditorMapLoader through its static customMapToLoad field, then activates and starts the loader.
 */
using UnityEngine;

public class EditorTestCustomMaps : MonoBehaviour
{
    [SerializeField]
    private CustomSongsLoader songsLoader;

    [SerializeField]
    private EditorMapLoader editorLoader;

    [SerializeField]
    private string songToLoadName = "Sweets Rave Party (ft. Guest Artist).song";

    // Load custom map on startup in the editor. only for testing purposes
    private void Awake()
    {
        WaitUtils.Wait(1, false, () =>
        {
            songsLoader.LoadAllCustomSongs(songs =>
            {
                // An empty song list leaves the editor loader inactive and unstarted.
                if (songs.Length == 0) return;
                var mapToLoad = songs[0];

                foreach (var customSong in songs)
                {
                    if (customSong.songFileName != songToLoadName)
                    {
                        continue;
                    }

                    mapToLoad = customSong;
                    break;
                }

                // The static field is set before the loader object is activated and Start is
                // called, so Start can see the chosen song.
                EditorMapLoader.customMapToLoad = mapToLoad;
                editorLoader.gameObject.SetActive(true);
                editorLoader.Start();
            });
        });
    }
}
