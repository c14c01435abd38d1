/*
 * Drives the editor's Steam Workshop upload form for the current song. On enable it fills the
 * title from the song; if the song already has a Workshop ID, it asynchronously queries that item.
 * The query rejects non-owners, restores the description and tags, and downloads the preview
 * image. Sending gathers the selected tags and runs the WorkshopSongSend upload coroutine,
 * creating a new item or updating the existing ID. On success it saves the returned ID into the
 * song. A single state value chooses which of the three panels is visible and gates the
 * progress-slider smoothing. Finish turns WorkshopSongSend's error and warning lists into a result
 * line.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Sirenix.Utilities;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class EditorWorkshopUploadPanel : MonoBehaviour
{
    [SerializeField] private SongEditor      songEditor;
    [Space]
    [SerializeField] private TMP_InputField  titleField;
    [SerializeField] private TMP_InputField  descriptionField;
    [SerializeField] private EditorPreviewImage previewImage;
    [SerializeField] private Toggle[]        tagToggles;
    [Space]
    [SerializeField] private GameObject      uploadPanel;
    [SerializeField] private GameObject      uploadingPanel;
    [SerializeField] private GameObject      finishedPanel;
    [Space]
    [SerializeField] private Slider          uploadSlider;
    [Space]
    [SerializeField] private TextMeshProUGUI uploadResultText;
    [SerializeField] private Button          checkLogsButton;
    [SerializeField] private float           uploadValueLerpSpeed = 5f;
    
    private string Title => songEditor.song.Artist + " - " + songEditor.song.DisplayName;
    
    private CustomSong song => songEditor.song as CustomSong;
    /// <summary>
    /// An ID still at its type's default means the song has never been published, so sending
    /// creates a new item rather than updating one.
    /// </summary>
    private bool isAlreadyOnSteam => song.steamFileID != default;

    private Texture defaultPreviewImageTexture;
    
    private enum UploadState
    {
        Editing,
        Uploading,
        Finished
    }

    private UploadState currentUploadState = UploadState.Editing;

    private void Awake()
    {
        // The texture is captured before anything else touches the image, so the reset below
        // restores the inspector-assigned image.
        defaultPreviewImageTexture = previewImage.texture;

        descriptionField.text  = "";
        previewImage.texture = defaultPreviewImageTexture;

        tagToggles.ForEach(toggle => toggle.isOn = false);
    }

    private void OnEnable()
    {
        titleField.text = Title;
        // The Steam query completes later in a callback, after ChangeUploadState(Editing) below
        // has run, so a Finished state set there wins over Editing.
        if (isAlreadyOnSteam)
        {
            var getCurrentWorkshopQuery = SteamUGC.CreateQueryUGCDetailsRequest(
                new[] { new PublishedFileId_t(song.steamFileID) }, 1);
            SteamUGC.SetReturnLongDescription(getCurrentWorkshopQuery, true);
            SteamAPICall_t apiCall = SteamUGC.SendQueryUGCRequest(getCurrentWorkshopQuery);
            CallResult<UGCQueryHandle_t>.Create().Set(apiCall, (param, bIOFailure) =>
            {
                if (bIOFailure)
                {
                    Debug.Log("Get current workshop query failed");
                }
                else
                {
                    SteamUGC.GetQueryUGCResult(getCurrentWorkshopQuery, 0, out SteamUGCDetails_t result);
                    // The item's owner is compared with the signed-in user. The handle is released
                    // before the early return because the release at the end of the callback would
                    // otherwise be skipped.
                    if (result.m_ulSteamIDOwner != SteamUser.GetSteamID().m_SteamID)
                    {
                        ChangeUploadState(UploadState.Finished);
                        checkLogsButton.gameObject.SetActive(false);
                        uploadResultText.text = "You're not the original creator of this song, you can't update it!";
                        SteamUGC.ReleaseQueryUGCRequest(getCurrentWorkshopQuery);
                        return;
                    }
                    
                    descriptionField.text = result.m_rgchDescription;

                    // Set the tags
                    var tags = result.m_rgchTags.Split(',').Select(steamTag => steamTag.ToLowerInvariant()).ToList();
                    // Both sides are lowercased and the toggle label is trimmed. For example,
                    // Steam tags "Rock,Pop" become "rock" and "pop", so a toggle labelled "Pop "
                    // is switched on.
                    foreach (var toggle in tagToggles)
                        toggle.isOn = tags.Contains(toggle.GetComponentInChildren<TextMeshProUGUI>().text.Trim().ToLowerInvariant());
                    
                    GetPreviewImageFromSteam(result);
                }
                
                SteamUGC.ReleaseQueryUGCRequest(getCurrentWorkshopQuery);
            });
        }

        ChangeUploadState(UploadState.Editing);
    }

    private void GetPreviewImageFromSteam(SteamUGCDetails_t workshopDetails)
    {
        var previewHandle    = workshopDetails.m_hPreviewFile;
        var apiCall = SteamRemoteStorage.UGCDownload(previewHandle, 0);
        CallResult<UGCHandle_t>.Create().Set(apiCall, (param, bIOFailure) =>
        {
            if (bIOFailure)
            {
                Debug.Log("Get current preview image query failed");
                return;
            }

            // Get the actual preview image for the file
            byte[] previewImageBytes = new byte[workshopDetails.m_nPreviewFileSize];
            // The whole preview is read in one call from offset 0, using the size reported by the
            // item details, and the read closes the download handle.
            SteamRemoteStorage.UGCRead(previewHandle, previewImageBytes, workshopDetails.m_nPreviewFileSize, 0, EUGCReadAction.k_EUGCRead_Close);

            // The downloaded bytes overwrite any earlier copy in the song folder. That path then
            // goes to the preview image, which supplies the file path used by a later upload.
            string path = Path.Combine(song.folderPath + "/SteamPreviewImage.png");
            File.WriteAllBytes(path, previewImageBytes);
            
            previewImage.GetFileFromPath(path);
        });
    }

    /// <summary>
    /// Exactly one of the three panels is active for any state.
    /// </summary>
    private void ChangeUploadState(UploadState newState)
    {
        uploadPanel.gameObject.SetActive(newState == UploadState.Editing);
        uploadingPanel.gameObject.SetActive(newState == UploadState.Uploading);
        finishedPanel.gameObject.SetActive(newState == UploadState.Finished);
        
        currentUploadState = newState;
    }

    private void FixedUpdate()
    {
        if (currentUploadState != UploadState.Uploading)
            return;

        // Inside FixedUpdate, Time.deltaTime gives the fixed step. With a speed of 5 and a 0.02 s
        // step, each step closes 10% of the gap to the real progress.
        uploadSlider.value = Mathf.Lerp(uploadSlider.value, WorkshopSongSend.GetProgress(),
            Time.deltaTime * uploadValueLerpSpeed);
    }

    public void SendSong()
    {
        StartCoroutine(SendSongCoroutine());
    }

    private IEnumerator SendSongCoroutine()
    {
        var tags = new List<string>();
        // The raw label text of each ticked toggle becomes a Steam tag.
        foreach (Toggle toggle in tagToggles)
        {
            if (toggle.isOn)
                tags.Add(toggle.GetComponentInChildren<TextMeshProUGUI>().text);
        }

        PublishedFileId_t publishedFileId = isAlreadyOnSteam ? new PublishedFileId_t(song.steamFileID) : PublishedFileId_t.Invalid;

        ChangeUploadState(UploadState.Uploading);
        
        // A new item is uploaded with a default ID, while an update passes the existing ID. In
        // both cases the callback stores the ID the upload reports.
        if (!isAlreadyOnSteam)
        {
            yield return WorkshopSongSend.UploadItem(Title, song.folderPath, previewImage.filePath, descriptionField.text, tags.ToArray(),
                id => publishedFileId = id, default(PublishedFileId_t));
        }
        else
        {
            yield return WorkshopSongSend.UploadItem(Title, song.folderPath, previewImage.filePath, descriptionField.text, tags.ToArray(),
                id => publishedFileId = id, publishedFileId);
        }

        // On failure the song's stored ID and file are left untouched, and only the summary is
        // shown.
        if (!WorkshopSongSend.OperationSucceeded)
        {
            Finish();
            yield break;
        }

        // Saving the ID makes the next opening of the panel treat this song as an update.
        song.steamFileID = publishedFileId.m_PublishedFileId;
        songEditor.SaveSong();
        
        SteamFriends.ActivateGameOverlayToWebPage($"steam://url/CommunityFilePage/{publishedFileId}");

        Finish();
    }

    private void Finish()
    {
        ChangeUploadState(UploadState.Finished);

        string summaryString = $"No errors/warnings";

        checkLogsButton.gameObject.SetActive(false);
        if (WorkshopSongSend.errors.Count > 0)
        {
            // Two errors and one warning trace to "2 Errors", and the warning branch then appends
            // " and 1 Warning".
            summaryString = $"{WorkshopSongSend.errors.Count} Error{(WorkshopSongSend.errors.Count >= 2 ? "s" : "")}";
            Debug.Log("Errors:");
            foreach (var error in WorkshopSongSend.errors)
                Debug.Log(error);

            checkLogsButton.gameObject.SetActive(true);
        }
        if (WorkshopSongSend.warnings.Count > 0)
        {
            // With warnings but no errors, the default text is cleared so that only the warning
            // count is shown.
            if (WorkshopSongSend.errors.Count <= 0)
                summaryString = "";
            
            summaryString +=
                $" {(WorkshopSongSend.errors.Count >= 1 ? "and " : "")}{WorkshopSongSend.warnings.Count} Warning{(WorkshopSongSend.warnings.Count >= 2 ? "s" : "")}";
            
            Debug.Log("Warnings:");
            foreach (var warning in WorkshopSongSend.warnings)
                Debug.Log(warning);
            
            checkLogsButton.gameObject.SetActive(true);
        }

        uploadResultText.text = $"<b>Upload complete!</b>\nResult: {summaryString}";
    }

    public void OpenLogs()
    {
        // Shell execution opens the player log with the system's default handler for the file.
        Process.Start(new ProcessStartInfo(Path.Combine(Application.persistentDataPath, "Player.log")) { UseShellExecute = true });
    }
}
