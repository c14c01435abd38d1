/*
 * Uploads a content folder to the Steam Workshop as a coroutine, either creating a new item or
 * updating an existing one. UploadItem validates its inputs into the static errors list, truncates
 * text fields with warnings, and creates an item if no id was given. It then fills and submits an
 * update, waiting on each Steam call result through the shared lastCallResultEnded flag. A newly
 * created item is deleted if a later step fails. GetProgress reads the stored update handle, so it
 * reflects the update started most recently.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

public static class WorkshopSongSend
{
    public static List<Error> errors;
    public static HashSet<Warnings> warnings;
    /// <summary>
    /// True when the last UploadItem run recorded no error; the errors list is replaced at the
    /// start of each run.
    /// </summary>
    public static bool OperationSucceeded => errors.Count == 0;

    /// <summary>
    /// Shared by every pending call result: each request clears it and its callback sets it, so
    /// only one request can be awaited at a time.
    /// </summary>
    private static bool lastCallResultEnded = false;

    private static PublishedFileId_t lastUploadId = new PublishedFileId_t();
    private static UGCUpdateHandle_t updateHandle;

    private static CallResult<CreateItemResult_t> CreateItemResult;
    private static CallResult<DeleteItemResult_t> DeleteItemResult;
    private static CallResult<SubmitItemUpdateResult_t> SubmitItemUpdateResult;

    public enum Error
    {
        None = -1,
        LevelNameNullOrEmpty = 1,
        PreviewImageNotFound = 2,
        PreviewImageInvalidSize = 7,
        ItemDirectoryNotFound = 3,
        CreateItemFailed = 4,
        InvalidUpdateHandle = 5,
        UpdateItemFailed = 6,
        DeleteItemFailed = 8
    }

    public enum Warnings
    {
        TitleTruncated,
        DescriptionTruncated,
        TagsTruncated
    }

    public static float GetProgress()
    {
        // Maps each update stage to a fixed fraction, and any other status gives 0. Byte counts
        // are discarded, so progress jumps between stages rather than moving within an upload.
        var progress = SteamUGC.GetItemUpdateProgress(updateHandle, out _, out _);
        var cur = 0.0f;

        switch (progress)
        {
            case EItemUpdateStatus.k_EItemUpdateStatusPreparingConfig:
                cur = 0.05f;
                break;
            case EItemUpdateStatus.k_EItemUpdateStatusPreparingContent:
                cur = 0.1f;
                break;
            case EItemUpdateStatus.k_EItemUpdateStatusUploadingContent:
                cur = 0.3f;
                break;
            case EItemUpdateStatus.k_EItemUpdateStatusUploadingPreviewFile:
                cur = 0.6f;
                break;
            case EItemUpdateStatus.k_EItemUpdateStatusCommittingChanges:
                cur = 0.9f;
                break;
            default:
                break;
        }

        return cur;
    }

    private static IEnumerator DeleteItem(PublishedFileId_t publishedFileId)
    {
        var handle = SteamUGC.DeleteItem(publishedFileId);

        DeleteItemResult = CallResult<DeleteItemResult_t>.Create();
        lastCallResultEnded = false;

        // On an IO failure or a non-OK result, DeleteItemFailed is added. The flag is set on
        // success or failure, so the wait below ends either way.
        DeleteItemResult.Set(handle, (param, bIOFailure) =>
        {
            if (bIOFailure || param.m_eResult != EResult.k_EResultOK)
            {
                errors.Add(Error.DeleteItemFailed);
                Debug.Log(
                    $"Couldn't delete the item in the workshop: bIOFailure = {bIOFailure}, result = {param.m_eResult}, for item = {param.m_nPublishedFileId}");
            }

            lastCallResultEnded = true;
        });

        yield return new WaitUntil(() => lastCallResultEnded);
    }

    public static IEnumerator UploadItem(string title, string contentPath, string previewPath, string description,
        string[] tags,
        Action<PublishedFileId_t> uploadCallback = null, PublishedFileId_t updateId = new PublishedFileId_t())
    {
        errors = new List<Error>();
        warnings = new HashSet<Warnings>();


        // All three checks run before the early exit, so one call can report several errors at
        // once.
        if (string.IsNullOrEmpty(title))
            errors.Add(Error.LevelNameNullOrEmpty);
        else
            title = title.TruncateAnyEncoding(127, () => warnings.Add(Warnings.TitleTruncated));


        if (string.IsNullOrEmpty(previewPath) || !File.Exists(previewPath))
        {
            errors.Add(Error.PreviewImageNotFound);
        }
        else
        {
            var previewFileSize = new FileInfo(previewPath).Length;

            // Both limits are exclusive: 16 bytes and 1,000,000 bytes fail, while 17 and 999,999
            // pass.
            if (previewFileSize <= 16 || previewFileSize >= 1000000)
            {
                errors.Add(Error.PreviewImageInvalidSize);
                Debug.Log($"Preview Image invalid size {previewFileSize}");
            }
        }

        if (string.IsNullOrEmpty(contentPath) || !Directory.Exists(contentPath))
            errors.Add(Error.ItemDirectoryNotFound);

        if (!OperationSucceeded) yield break;

        // Tags are trimmed of spaces only and truncated to 64 in place, so the caller's array is
        // changed.
        for (var i = 0; tags != null && i < tags.Length; i++)
        {
            tags[i] = tags[i].Trim(' ');
            tags[i] = tags[i].TruncateAnyEncoding(64, () => warnings.Add(Warnings.TagsTruncated));
        }

        // Only descriptions longer than 1000 characters reach the truncation call.
        if (!string.IsNullOrEmpty(description) && description.Length > 1000)
            description = description.TruncateAnyEncoding(1000, () => warnings.Add(Warnings.DescriptionTruncated));

        lastUploadId = updateId;

        // A default id means there is no existing item, so one is created and its new id replaces
        // lastUploadId before the update starts.
        if (lastUploadId == new PublishedFileId_t()) //Create new item
        {
            var createHandle = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);

            CreateItemResult = CallResult<CreateItemResult_t>.Create();
            lastCallResultEnded = false;

            CreateItemResult.Set(createHandle, (param, bIOFailure) =>
            {
                if (!bIOFailure && param.m_eResult == EResult.k_EResultOK)
                {
                    lastUploadId = param.m_nPublishedFileId;
                }
                else
                {
                    errors.Add(Error.CreateItemFailed);
                    Debug.Log(
                        $"Create item failed: bIOFailure = {bIOFailure}, result = {param.m_eResult}, must accept WLA = {param.m_bUserNeedsToAcceptWorkshopLegalAgreement}");
                }

                lastCallResultEnded = true;
            });
            yield return new WaitUntil(() => lastCallResultEnded);
            if (!OperationSucceeded)
                yield break;
        }

        updateHandle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), lastUploadId);
        // Because && binds tighter than ||, an empty description or null or empty tags skip their
        // setters. The chain stops at the first setter that returns false.
        if (!SteamUGC.SetItemTitle(updateHandle, title) ||
            !SteamUGC.SetItemContent(updateHandle, contentPath) ||
            !SteamUGC.SetItemPreview(updateHandle, previewPath) ||
            !string.IsNullOrEmpty(description) &&
            !SteamUGC.SetItemDescription(updateHandle, description) ||
            tags != null && tags.Length >= 1 && !SteamUGC.SetItemTags(updateHandle, tags) ||
            !SteamUGC.SetItemVisibility(updateHandle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic))
        {
            errors.Add(Error.InvalidUpdateHandle);
            // Only an item created in this call is deleted; an existing item passed in as updateId
            // is left as it was.
            if (updateId == new PublishedFileId_t())
                yield return DeleteItem(lastUploadId);
            yield break;
        }
        
        Debug.Log($"Uploading to workshop with id {lastUploadId}");
        
        // The update is submitted with a null change note.
        var apiCall = SteamUGC.SubmitItemUpdate(updateHandle, null);

        SubmitItemUpdateResult = CallResult<SubmitItemUpdateResult_t>.Create();
        lastCallResultEnded = false;

        SubmitItemUpdateResult.Set(apiCall, (param, bIOFailure) =>
        {
            if (bIOFailure || param.m_eResult != EResult.k_EResultOK)
            {
                errors.Add(Error.UpdateItemFailed);
                Debug.Log(
                    $"SubmitItemUpdateResult - any failure: {bIOFailure}, result: {param.m_eResult}," +
                    $" needs to accept legal agreement: {param.m_bUserNeedsToAcceptWorkshopLegalAgreement}");
                errors.Print();
            }
            lastCallResultEnded = true;
        });
        yield return new WaitUntil(() => lastCallResultEnded);
        
        // A failed submit is rolled back the same way: a new item is deleted and an existing one
        // is kept. On success, the callback receives the item id, whether it was new or given.
        if (!OperationSucceeded)
        {
            if (updateId == new PublishedFileId_t())
                yield return DeleteItem(lastUploadId);
        }
        else
        { //Operation Success
            Debug.Log($"UploadToWorkshop success: {OperationSucceeded}, errors: {errors.Count}");
            uploadCallback?.Invoke(lastUploadId);
        }
    }
}
