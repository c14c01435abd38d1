// Stand-in for Steamworks.NET's handle types, enums, result structs, CallResult<T> and Callback<T>; results arrive on the player loop a frame later.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    // Handles are plain numbers: two are equal when their numbers are (a struct's own Equals does that).
    public struct PublishedFileId_t
    {
        /// <summary>
        /// Invalid here holds ulong.MaxValue, while Steamworks.NET's PublishedFileId_t.Invalid is
        /// 0, so a zero id does not equal Invalid in this stub.
        /// </summary>
        public static readonly PublishedFileId_t Invalid = new PublishedFileId_t(ulong.MaxValue);
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
        public override string ToString() => m_PublishedFileId.ToString();
        public static bool operator ==(PublishedFileId_t a, PublishedFileId_t b) => a.m_PublishedFileId == b.m_PublishedFileId;
        public static bool operator !=(PublishedFileId_t a, PublishedFileId_t b) => !(a == b);
    }

    public struct UGCUpdateHandle_t { public ulong m_UGCUpdateHandle; public UGCUpdateHandle_t(ulong value) { m_UGCUpdateHandle = value; } }
    public struct UGCQueryHandle_t { public ulong m_UGCQueryHandle; public UGCQueryHandle_t(ulong value) { m_UGCQueryHandle = value; } }

    public struct UGCHandle_t
    {
        public static readonly UGCHandle_t Invalid = new UGCHandle_t(ulong.MaxValue);
        public ulong m_UGCHandle;
        public UGCHandle_t(ulong value) { m_UGCHandle = value; }
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
        public static bool operator ==(SteamAPICall_t a, SteamAPICall_t b) => a.m_SteamAPICall == b.m_SteamAPICall;
        public static bool operator !=(SteamAPICall_t a, SteamAPICall_t b) => !(a == b);
    }

    public struct AppId_t { public uint m_AppId; public AppId_t(uint value) { m_AppId = value; } }

    public struct CSteamID
    {
        public static readonly CSteamID Nil = new CSteamID();
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
    }

    public enum EResult
    {
        k_EResultNone = 0, k_EResultOK = 1, k_EResultFail = 2, k_EResultNoConnection = 3, k_EResultInvalidParam = 8,
        k_EResultFileNotFound = 9, k_EResultAccessDenied = 15, k_EResultTimeout = 16, k_EResultLimitExceeded = 25,
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeFirst = 0, k_EWorkshopFileTypeCommunity = 0, k_EWorkshopFileTypeMicrotransaction = 1,
        k_EWorkshopFileTypeCollection = 2, k_EWorkshopFileTypeArt = 3, k_EWorkshopFileTypeVideo = 4,
        k_EWorkshopFileTypeScreenshot = 5, k_EWorkshopFileTypeGame = 6, k_EWorkshopFileTypeSoftware = 7,
    }

    public enum ERemoteStoragePublishedFileVisibility
    {
        k_ERemoteStoragePublishedFileVisibilityPublic = 0, k_ERemoteStoragePublishedFileVisibilityFriendsOnly = 1,
        k_ERemoteStoragePublishedFileVisibilityPrivate = 2, k_ERemoteStoragePublishedFileVisibilityUnlisted = 3,
    }

    public enum EItemUpdateStatus
    {
        k_EItemUpdateStatusInvalid = 0, k_EItemUpdateStatusPreparingConfig = 1, k_EItemUpdateStatusPreparingContent = 2,
        k_EItemUpdateStatusUploadingContent = 3, k_EItemUpdateStatusUploadingPreviewFile = 4, k_EItemUpdateStatusCommittingChanges = 5,
    }

    [Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagNone = 0x00, k_EFriendFlagBlocked = 0x01, k_EFriendFlagFriendshipRequested = 0x02,
        k_EFriendFlagImmediate = 0x04, k_EFriendFlagClanMember = 0x08, k_EFriendFlagAll = 0xFFFF,
    }

    public enum EUGCReadAction { k_EUGCRead_ContinueReadingUntilFinished = 0, k_EUGCRead_ContinueReading = 1, k_EUGCRead_Close = 2 }

    public enum EActivateGameOverlayToWebPageMode { k_EActivateGameOverlayToWebPageMode_Default = 0, k_EActivateGameOverlayToWebPageMode_Modal = 1 }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct DeleteItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    // The game only waits for these results and notices, it reads none of their fields.
    public struct SteamUGCQueryCompleted_t { }
    public struct RemoteStorageUnsubscribePublishedFileResult_t { }
    public struct RemoteStorageDownloadUGCResult_t { }
    public struct RemoteStoragePublishedFileUnsubscribed_t { }

    public struct SteamUGCDetails_t
    {
        public string m_rgchDescription;
        public ulong m_ulSteamIDOwner;
        public string m_rgchTags;
        public UGCHandle_t m_hPreviewFile;
        public int m_nFileSize;
        public int m_nPreviewFileSize;
    }

    /// <summary>Pending call results: each completes at the start of the frame after the call.</summary>
    internal static class SteamCalls
    {
        sealed class Pending { public object result; public bool ioFailure, ready; public readonly List<Action<object, bool>> waiters = new List<Action<object, bool>>(); }
        static readonly Dictionary<ulong, Pending> pending = new Dictionary<ulong, Pending>();
        static ulong next = 1;

        internal static SteamAPICall_t Start(object result, bool ioFailure = false)
        {
            ulong id = next++;
            pending[id] = new Pending { result = result, ioFailure = ioFailure };
            NextFrame.Post(() => { if (pending.TryGetValue(id, out Pending p)) { p.ready = true; Fire(id); } });
            return new SteamAPICall_t(id);
        }

        internal static void Wait(SteamAPICall_t call, Action<object, bool> deliver)
        {
            if (!pending.TryGetValue(call.m_SteamAPICall, out Pending p)) { NextFrame.Post(() => deliver(null, true)); return; }
            p.waiters.Add(deliver);
            if (p.ready) NextFrame.Post(() => Fire(call.m_SteamAPICall));
        }

        internal static void Cancel(SteamAPICall_t call, Action<object, bool> deliver)
        {
            if (pending.TryGetValue(call.m_SteamAPICall, out Pending p)) p.waiters.Remove(deliver);
        }

        internal static bool IsPending(SteamAPICall_t call) => pending.TryGetValue(call.m_SteamAPICall, out Pending p) && !p.ready;

        static void Fire(ulong id)
        {
            if (!pending.TryGetValue(id, out Pending p) || p.waiters.Count == 0) return;
            pending.Remove(id);
            foreach (Action<object, bool> w in p.waiters.ToArray()) w(p.result, p.ioFailure);
        }
    }

    public sealed class CallResult<T> : IDisposable
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        APIDispatchDelegate func;
        SteamAPICall_t call = SteamAPICall_t.Invalid;
        readonly Action<object, bool> deliver;

        public CallResult(APIDispatchDelegate func = null)
        {
            this.func = func;
            deliver = (result, ioFailure) =>
            {
                call = SteamAPICall_t.Invalid;
                this.func?.Invoke(result is T t ? t : default, ioFailure);
            };
        }

        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);

        /// <summary>
        /// Steamworks.NET throws when neither the constructor nor Set gives a function, and it
        /// registers nothing for an Invalid handle. This stub accepts a null function, and
        /// SteamCalls.Wait answers an Invalid or unknown handle with a null result and an I/O
        /// failure a frame later.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) this.func = func;
            Cancel();
            call = hAPICall;
            SteamCalls.Wait(hAPICall, deliver);
        }

        public bool IsActive() => call != SteamAPICall_t.Invalid;
        public void Cancel() { if (IsActive()) SteamCalls.Cancel(call, deliver); call = SteamAPICall_t.Invalid; }
        public void Dispose() => Cancel();
    }

    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);
        /// <summary>
        /// Nothing in this stub adds to this list, and unlike Steamworks.NET it has no Create, so
        /// Raise reaches no callback.
        /// </summary>
        static readonly List<Callback<T>> registered = new List<Callback<T>>();
        DispatchDelegate func;
        public void Unregister() => registered.Remove(this);
        public void Dispose() => Unregister();

        /// <summary>Sends the value to every registered callback of this type on the next frame.</summary>
        internal static void Raise(T value) => NextFrame.Post(() => { foreach (Callback<T> c in registered.ToArray()) c.func?.Invoke(value); });
    }
}
