/*
 * Opens the custom songs folder under persistentDataPath with the operating system's default
 * handler for folders.
 */
using System.IO;
using UnityEngine;

public class SongFolderButton : MonoBehaviour
{
    public void Open()
    {
        OpenFolder();
    }

    public static void OpenFolder()
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(Application.persistentDataPath, CustomSong.customSongsFolderName)) { UseShellExecute = true });
    }
}
