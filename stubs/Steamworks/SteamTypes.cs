// Stand-in for Steamworks.NET's ids, handles, enums and callback structs (Steam can't be had here): the members the game reads.
using System;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public AccountID_t GetAccountID() { return new AccountID_t((uint)(m_SteamID & 0xFFFFFFFF)); }
        public static explicit operator CSteamID(ulong id) { return new CSteamID(id); }
        public static explicit operator ulong(CSteamID id) { return id.m_SteamID; }
        public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
        public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public override bool Equals(object obj) { return obj is CSteamID && Equals((CSteamID)obj); }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct AccountID_t
    {
        public uint m_AccountID;
        public AccountID_t(uint id) { m_AccountID = id; }
    }

    public struct AppId_t
    {
        public AppId_t(uint id) { }
    }

    // The numeric handles: each converts to its number, so it keys dictionaries and compares as one.
    public struct UGCHandle_t
    {
        public ulong m_UGCHandle;
        public UGCHandle_t(ulong h) { m_UGCHandle = h; }
        public static implicit operator ulong(UGCHandle_t h) { return h.m_UGCHandle; }
        public override string ToString() { return m_UGCHandle.ToString(); }
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong id) { m_PublishedFileId = id; }
        public static implicit operator ulong(PublishedFileId_t id) { return id.m_PublishedFileId; }
        public override string ToString() { return m_PublishedFileId.ToString(); }
    }

    public struct UGCQueryHandle_t
    {
        public ulong m_UGCQueryHandle;
        public UGCQueryHandle_t(ulong h) { m_UGCQueryHandle = h; }
    }

    public struct PublishedFileUpdateHandle_t
    {
        public ulong m_PublishedFileUpdateHandle;
        public PublishedFileUpdateHandle_t(ulong h) { m_PublishedFileUpdateHandle = h; }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong h) { m_SteamAPICall = h; }
    }

    public enum EResult { k_EResultOK = 1, k_EResultFail, k_EResultNoConnection, k_EResultFileNotFound, k_EResultAccessDenied, k_EResultLimitExceeded, k_EResultDuplicateRequest }
    public enum ELobbyType { k_ELobbyTypePublic }
    public enum ELobbyDistanceFilter { k_ELobbyDistanceFilterDefault }
    public enum ELobbyComparison { k_ELobbyComparisonEqual, k_ELobbyComparisonNotEqual }
    [Flags] public enum EChatMemberStateChange { k_EChatMemberStateChangeEntered = 1, k_EChatMemberStateChangeLeft = 2, k_EChatMemberStateChangeDisconnected = 4 }
    public enum EChatEntryType { k_EChatEntryTypeInvalid }
    public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1 }
    public enum EP2PSend { k_EP2PSendUnreliableNoDelay, k_EP2PSendReliable }
    public enum EP2PSessionError { }
    public enum EUGCQuery { k_EUGCQuery_RankedByTrend }
    public enum EUserUGCList { k_EUserUGCList_Published }
    public enum EUserUGCListSortOrder { k_EUserUGCListSortOrder_CreationOrderAsc }
    public enum EUGCMatchingUGCType { k_EUGCMatchingUGCType_Items }
    public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity }
    public enum ERemoteStoragePublishedFileVisibility { k_ERemoteStoragePublishedFileVisibilityPublic }

    public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public struct LobbyMatchList_t { public uint m_nLobbiesMatching; }
    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_EChatRoomEnterResponse; }
    public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDMember; public byte m_bSuccess; }
    public struct LobbyChatUpdate_t { public ulong m_ulSteamIDUserChanged; public uint m_rgfChatMemberStateChange; }
    public struct LobbyChatMsg_t { public uint m_iChatID; }
    public struct P2PSessionRequest_t { public CSteamID m_steamIDRemote; }
    public struct P2PSessionConnectFail_t { public CSteamID m_steamIDRemote; public byte m_eP2PSessionError; }
    public struct EncryptedAppTicketResponse_t { public EResult m_eResult; }
    public struct RemoteStorageFileShareResult_t { public EResult m_eResult; }
    public struct RemoteStoragePublishFileResult_t { public EResult m_eResult; public PublishedFileId_t m_nPublishedFileId; public bool m_bUserNeedsToAcceptWorkshopLegalAgreement; }
    public struct RemoteStorageUpdatePublishedFileResult_t { public EResult m_eResult; public PublishedFileId_t m_nPublishedFileId; public bool m_bUserNeedsToAcceptWorkshopLegalAgreement; }
    public struct RemoteStorageDownloadUGCResult_t { public EResult m_eResult; public UGCHandle_t m_hFile; public string m_pchFileName; }
    public struct SteamUGCQueryCompleted_t { public UGCQueryHandle_t m_handle; public EResult m_eResult; public uint m_unNumResultsReturned; public uint m_unTotalMatchingResults; }

    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public string m_rgchTitle;
        public string m_rgchDescription;
        public uint m_rtimeUpdated;
        public UGCHandle_t m_hFile;
        public string m_pchFileName;
        public uint m_unVotesUp;
    }
}
