// Stand-in for Steamworks.NET's SteamUGC and SteamRemoteStorage: Workshop items kept in <data folder>/Workshop, call results on the loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Steamworks
{
    internal sealed class WorkshopItem
    {
        public ulong id, owner;
        public uint appId, created, updated;
        public string title = "", description = "", tags = "", previewFile;
        public ERemoteStoragePublishedFileVisibility visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
        public bool subscribed;
    }

    internal static class WorkshopStore
    {
        static Dictionary<ulong, WorkshopItem> items;
        static string loadedFrom;

        internal static string Root => Path.Combine(Application.persistentDataPath, "Workshop");
        static string IndexPath => Path.Combine(Root, "items.json");
        internal static string ContentFolder(ulong id) => Path.Combine(Root, id.ToString());
        internal static string PreviewPath(WorkshopItem item) => item.previewFile == null ? null : Path.Combine(Root, item.previewFile);
        internal static uint Now => (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        internal static Dictionary<ulong, WorkshopItem> Items
        {
            get
            {
                if (items != null && loadedFrom == IndexPath) return items;
                loadedFrom = IndexPath;
                items = File.Exists(loadedFrom)
                    ? JsonConvert.DeserializeObject<List<WorkshopItem>>(File.ReadAllText(loadedFrom)).ToDictionary(i => i.id)
                    : new Dictionary<ulong, WorkshopItem>();
                return items;
            }
        }

        internal static WorkshopItem Get(PublishedFileId_t id) => Items.TryGetValue(id.m_PublishedFileId, out WorkshopItem i) ? i : null;

        internal static void Save()
        {
            Directory.CreateDirectory(Root);
            File.WriteAllText(IndexPath, JsonConvert.SerializeObject(Items.Values.OrderBy(i => i.id).ToList(), Formatting.Indented));
        }

        internal static WorkshopItem Create(ulong owner, uint appId)
        {
            ulong id = Math.Max(3000000000UL, Items.Keys.DefaultIfEmpty(0UL).Max()) + 1;
            var item = new WorkshopItem { id = id, owner = owner, appId = appId, created = Now, updated = Now };
            Items[id] = item;
            Save();
            return item;
        }

        internal static void SetContent(WorkshopItem item, string sourceFolder)
        {
            string dest = ContentFolder(item.id);
            if (Directory.Exists(dest)) Directory.Delete(dest, true);
            CopyFolder(sourceFolder, dest);
        }

        internal static void SetPreview(WorkshopItem item, string sourceFile)
        {
            if (PreviewPath(item) != null && File.Exists(PreviewPath(item))) File.Delete(PreviewPath(item));
            item.previewFile = item.id + "_preview" + Path.GetExtension(sourceFile);
            Directory.CreateDirectory(Root);
            File.Copy(sourceFile, PreviewPath(item), true);
        }

        internal static void Delete(WorkshopItem item)
        {
            if (Directory.Exists(ContentFolder(item.id))) Directory.Delete(ContentFolder(item.id), true);
            if (PreviewPath(item) != null && File.Exists(PreviewPath(item))) File.Delete(PreviewPath(item));
            Items.Remove(item.id);
            Save();
        }

        internal static long FolderSize(string folder)
            => Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0;

        static void CopyFolder(string source, string dest)
        {
            Directory.CreateDirectory(dest);
            foreach (string file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(source)) CopyFolder(dir, Path.Combine(dest, Path.GetFileName(dir)));
        }
    }

    public static class SteamUGC
    {
        sealed class Update
        {
            public ulong item;
            public string title, description, content, preview;
            public string[] tags;
            public ERemoteStoragePublishedFileVisibility? visibility;
            public SteamAPICall_t submitted = SteamAPICall_t.Invalid;
            public ulong bytes;
        }

        sealed class Query { public PublishedFileId_t[] ids; public bool longDescription; }

        static readonly Dictionary<ulong, Update> updates = new Dictionary<ulong, Update>();
        static readonly Dictionary<ulong, Query> queries = new Dictionary<ulong, Query>();
        static ulong nextHandle = 1;

        public const int k_cchPublishedDocumentTitleMax = 128 + 1;
        public const int k_cchPublishedDocumentDescriptionMax = 8000;
        public const int k_cchTagListMax = 1024 + 1;

        /// <summary>For the host and tests: publishes an item as another user would (or the local user), optionally already subscribed.</summary>
        public static PublishedFileId_t AddItem(string title, string contentFolder, string previewFile = null, string description = "",
            string tags = "", ulong owner = 76561198000000999, bool subscribed = true)
        {
            WorkshopItem item = WorkshopStore.Create(owner, SteamUtils.AppId);
            item.title = title ?? "";
            item.description = description ?? "";
            item.tags = tags ?? "";
            item.visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic;
            item.subscribed = subscribed;
            if (contentFolder != null) WorkshopStore.SetContent(item, contentFolder);
            if (previewFile != null) WorkshopStore.SetPreview(item, previewFile);
            WorkshopStore.Save();
            return new PublishedFileId_t(item.id);
        }

        /// <summary>
        /// eFileType is ignored, unlike Steam, which creates the item with that type. The item is
        /// written to the store at once, and the result is always OK.
        /// </summary>
        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            SteamAPI.Check();
            WorkshopItem item = WorkshopStore.Create(SteamUser.LocalSteamID, nConsumerAppId.m_AppId);
            return SteamCalls.Start(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(item.id) });
        }

        /// <summary>
        /// nConsumerAppId is ignored, unlike Steam, which uses it for the update.
        /// </summary>
        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            SteamAPI.Check();
            ulong h = nextHandle++;
            updates[h] = new Update { item = nPublishedFileID.m_PublishedFileId };
            return new UGCUpdateHandle_t(h);
        }

        static Update Open(UGCUpdateHandle_t handle)
        {
            SteamAPI.Check();
            return updates.TryGetValue(handle.m_UGCUpdateHandle, out Update u) && u.submitted == SteamAPICall_t.Invalid ? u : null;
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle)
        {
            Update u = Open(handle);
            if (u == null || pchTitle == null || pchTitle.Length >= k_cchPublishedDocumentTitleMax) return false;
            u.title = pchTitle;
            return true;
        }

        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription)
        {
            Update u = Open(handle);
            if (u == null || pchDescription == null || pchDescription.Length > k_cchPublishedDocumentDescriptionMax) return false;
            u.description = pchDescription;
            return true;
        }

        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder)
        {
            Update u = Open(handle);
            if (u == null || string.IsNullOrEmpty(pszContentFolder)) return false;
            u.content = pszContentFolder;
            return true;
        }

        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile)
        {
            Update u = Open(handle);
            if (u == null || string.IsNullOrEmpty(pszPreviewFile)) return false;
            u.preview = pszPreviewFile;
            return true;
        }

        /// <summary>
        /// bAllowAdminTags is ignored, where Steam uses it to allow admin tags. Only the tags'
        /// lengths are checked.
        /// </summary>
        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags, bool bAllowAdminTags = false)
        {
            Update u = Open(updateHandle);
            if (u == null || pTags == null || pTags.Any(t => t == null || t.Length > 255) || string.Join(",", pTags).Length >= k_cchTagListMax) return false;
            u.tags = pTags.ToArray();
            return true;
        }

        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility)
        {
            Update u = Open(handle);
            if (u == null) return false;
            u.visibility = eVisibility;
            return true;
        }

        /// <summary>Applies the update to the local store at once; the result arrives a frame later.</summary>
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            Update u = Open(handle);
            if (u == null) return SteamAPICall_t.Invalid;
            var id = new PublishedFileId_t(u.item);
            WorkshopItem item = WorkshopStore.Get(id);
            EResult result = EResult.k_EResultOK;
            if (item == null) result = EResult.k_EResultFileNotFound;
            else if (item.owner != SteamUser.LocalSteamID) result = EResult.k_EResultAccessDenied;
            else if (u.content != null && !Directory.Exists(u.content)) result = EResult.k_EResultFileNotFound;
            else if (u.preview != null && !File.Exists(u.preview)) result = EResult.k_EResultFileNotFound;
            else if (u.preview != null && new FileInfo(u.preview).Length >= 1024 * 1024) result = EResult.k_EResultLimitExceeded;
            if (result == EResult.k_EResultOK)
            {
                if (u.title != null) item.title = u.title;
                if (u.description != null) item.description = u.description;
                if (u.tags != null) item.tags = string.Join(",", u.tags);
                if (u.visibility != null) item.visibility = u.visibility.Value;
                if (u.content != null) { WorkshopStore.SetContent(item, u.content); u.bytes = (ulong)WorkshopStore.FolderSize(u.content); }
                if (u.preview != null) WorkshopStore.SetPreview(item, u.preview);
                item.updated = WorkshopStore.Now;
                WorkshopStore.Save();
            }
            u.submitted = SteamCalls.Start(new SubmitItemUpdateResult_t { m_eResult = result });
            return u.submitted;
        }

        /// <summary>Committing while the submission's result is pending, Invalid before the submission and after it is done.</summary>
        public static EItemUpdateStatus GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
        {
            SteamAPI.Check();
            punBytesProcessed = punBytesTotal = 0;
            if (!updates.TryGetValue(handle.m_UGCUpdateHandle, out Update u) || !SteamCalls.IsPending(u.submitted))
                return EItemUpdateStatus.k_EItemUpdateStatusInvalid;
            punBytesProcessed = punBytesTotal = u.bytes;
            return EItemUpdateStatus.k_EItemUpdateStatusCommittingChanges;
        }

        public static SteamAPICall_t DeleteItem(PublishedFileId_t nPublishedFileID)
        {
            SteamAPI.Check();
            WorkshopItem item = WorkshopStore.Get(nPublishedFileID);
            EResult result = item == null ? EResult.k_EResultFileNotFound
                : item.owner != SteamUser.LocalSteamID ? EResult.k_EResultAccessDenied : EResult.k_EResultOK;
            if (result == EResult.k_EResultOK) WorkshopStore.Delete(item);
            return SteamCalls.Start(new DeleteItemResult_t { m_eResult = result, m_nPublishedFileId = nPublishedFileID });
        }

        public static SteamAPICall_t UnsubscribeItem(PublishedFileId_t nPublishedFileID)
        {
            SteamAPI.Check();
            WorkshopItem item = WorkshopStore.Get(nPublishedFileID);
            if (item != null && item.subscribed)
            {
                item.subscribed = false;
                WorkshopStore.Save();
                Callback<RemoteStoragePublishedFileUnsubscribed_t>.Raise(new RemoteStoragePublishedFileUnsubscribed_t());
            }
            return SteamCalls.Start(new RemoteStorageUnsubscribePublishedFileResult_t());
        }

        static IEnumerable<WorkshopItem> Subscribed => WorkshopStore.Items.Values.Where(i => i.subscribed).OrderBy(i => i.id);

        public static uint GetNumSubscribedItems() { SteamAPI.Check(); return (uint)Subscribed.Count(); }

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            SteamAPI.Check();
            WorkshopItem[] list = Subscribed.Take((int)Math.Min(cMaxEntries, (uint)pvecPublishedFileID.Length)).ToArray();
            for (int i = 0; i < list.Length; i++) pvecPublishedFileID[i] = new PublishedFileId_t(list[i].id);
            return (uint)list.Length;
        }

        /// <summary>Installed means subscribed: the folder is the item's content folder in the local store.</summary>
        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            SteamAPI.Check();
            WorkshopItem item = WorkshopStore.Get(nPublishedFileID);
            string folder = item == null ? null : WorkshopStore.ContentFolder(item.id);
            if (item == null || !item.subscribed || !Directory.Exists(folder))
            {
                punSizeOnDisk = 0; pchFolder = ""; punTimeStamp = 0;
                return false;
            }
            punSizeOnDisk = (ulong)WorkshopStore.FolderSize(folder);
            pchFolder = folder.Length < cchFolderSize ? folder : folder.Substring(0, (int)cchFolderSize);
            punTimeStamp = item.updated;
            return true;
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
        {
            SteamAPI.Check();
            ulong h = nextHandle++;
            queries[h] = new Query { ids = pvecPublishedFileID.Take((int)unNumPublishedFileIDs).ToArray() };
            return new UGCQueryHandle_t(h);
        }

        public static bool SetReturnLongDescription(UGCQueryHandle_t handle, bool bReturnLongDescription)
        {
            SteamAPI.Check();
            if (!queries.TryGetValue(handle.m_UGCQueryHandle, out Query q)) return false;
            q.longDescription = bReturnLongDescription;
            return true;
        }

        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            SteamAPI.Check();
            if (!queries.TryGetValue(handle.m_UGCQueryHandle, out Query q)) return SteamAPICall_t.Invalid;
            return SteamCalls.Start(new SteamUGCQueryCompleted_t());
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            SteamAPI.Check();
            pDetails = default;
            if (!queries.TryGetValue(handle.m_UGCQueryHandle, out Query q) || index >= q.ids.Length) return false;
            pDetails = Details(q.ids[index], q.longDescription);
            return true;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) { SteamAPI.Check(); return queries.Remove(handle.m_UGCQueryHandle); }

        static SteamUGCDetails_t Details(PublishedFileId_t id, bool longDescription)
        {
            WorkshopItem item = WorkshopStore.Get(id);
            if (item == null) return new SteamUGCDetails_t { m_rgchDescription = "", m_rgchTags = "" };
            string preview = WorkshopStore.PreviewPath(item);
            bool hasPreview = preview != null && File.Exists(preview);
            return new SteamUGCDetails_t
            {
                m_rgchDescription = longDescription || item.description.Length <= 255 ? item.description : item.description.Substring(0, 255),
                m_ulSteamIDOwner = item.owner,
                m_rgchTags = item.tags,
                m_hPreviewFile = hasPreview ? new UGCHandle_t(item.id) : UGCHandle_t.Invalid,
                m_nFileSize = (int)WorkshopStore.FolderSize(WorkshopStore.ContentFolder(item.id)),
                m_nPreviewFileSize = hasPreview ? (int)new FileInfo(preview).Length : 0,
            };
        }
    }

    public static class SteamRemoteStorage
    {
        static string PreviewFile(UGCHandle_t hContent)
        {
            WorkshopItem item = WorkshopStore.Get(new PublishedFileId_t(hContent.m_UGCHandle));
            string path = item == null ? null : WorkshopStore.PreviewPath(item);
            return path != null && File.Exists(path) ? path : null;
        }

        /// <summary>Downloads a preview file (handles are the ones in SteamUGCDetails_t); an unknown handle gives an invalid call.</summary>
        public static SteamAPICall_t UGCDownload(UGCHandle_t hContent, uint unPriority)
        {
            SteamAPI.Check();
            string path = PreviewFile(hContent);
            if (path == null) return SteamAPICall_t.Invalid;
            return SteamCalls.Start(new RemoteStorageDownloadUGCResult_t());
        }

        /// <summary>
        /// eAction is ignored and the whole preview file is read again on every call, without
        /// waiting for UGCDownload. In Steam, k_EUGCRead_Close releases the handle's data and a
        /// read needs a finished download.
        /// </summary>
        public static int UGCRead(UGCHandle_t hContent, byte[] pvData, int cubDataToRead, uint cOffset, EUGCReadAction eAction)
        {
            SteamAPI.Check();
            string path = PreviewFile(hContent);
            if (path == null || pvData == null) return 0;
            byte[] bytes = File.ReadAllBytes(path);
            int count = (int)Math.Max(0, Math.Min(Math.Min(cubDataToRead, pvData.Length), bytes.Length - (long)cOffset));
            Array.Copy(bytes, (int)cOffset, pvData, 0, count);
            return count;
        }
    }
}
