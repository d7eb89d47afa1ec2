// Stand-in for Steamworks.NET's SteamRemoteStorage and SteamUGC (Steam can't be had here): cloud files are real files under
// DIR/users/<account>/remote/, shared files (UGC) are copies under DIR/ugc/<handle>/, workshop items are DIR/workshop/<id>/item.json
// naming their content by UGC handle; queries filter by required tags, owner and file name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Steamworks
{
    internal class WorkshopItem
    {
        public ulong Id, Owner, File;
        public string Title, Description, ChangeNote, FileName;
        public string[] Tags;
        public uint Updated;
    }

    public static class SteamRemoteStorage
    {
        static Dictionary<ulong, KeyValuePair<ulong, List<Action<WorkshopItem>>>> updates = new Dictionary<ulong, KeyValuePair<ulong, List<Action<WorkshopItem>>>>();
        static ulong lastUpdate;

        static string PathOf(string file) { return Path.Combine(Local.Remote, file); }
        internal static string ItemPath(ulong id) { return Path.Combine(Local.Dir, "workshop", id.ToString(), "item.json"); }
        static string UgcDir(ulong h) { return Path.Combine(Local.Dir, "ugc", h.ToString()); }

        public static bool FileWrite(string file, byte[] data, int size)
        {
            Local.WriteAtomic(PathOf(file), data.Take(size).ToArray());
            return true;
        }

        public static int FileRead(string file, byte[] data, int size)
        {
            if (!FileExists(file)) return 0;
            byte[] b = File.ReadAllBytes(PathOf(file));
            int n = Math.Min(size, b.Length);
            Array.Copy(b, data, n);
            return n;
        }

        public static bool FileExists(string file) { return File.Exists(PathOf(file)); }
        public static int GetFileSize(string file) { return FileExists(file) ? (int)new FileInfo(PathOf(file)).Length : 0; }

        public static bool FileDelete(string file)
        {
            if (!FileExists(file)) return false;
            File.Delete(PathOf(file));
            return true;
        }

        static List<string> Files()
        {
            return Directory.GetFiles(Local.Remote, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".tmp"))
                .Select(f => Path.GetRelativePath(Local.Remote, f).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal).ToList();
        }

        public static int GetFileCount() { return Files().Count; }

        public static string GetFileNameAndSize(int i, out int size)
        {
            var files = Files();
            string name = i >= 0 && i < files.Count ? files[i] : string.Empty;
            size = name.Length > 0 ? GetFileSize(name) : 0;
            return name;
        }

        // Copies a cloud file of this user to a new UGC handle; 0 when there is no such file.
        static ulong Share(string file)
        {
            if (!FileExists(file)) return 0;
            ulong h = Local.NextId("ugc");
            Local.WriteAtomic(Path.Combine(UgcDir(h), "name"), Encoding.UTF8.GetBytes(file));
            Local.WriteAtomic(Path.Combine(UgcDir(h), "data"), File.ReadAllBytes(PathOf(file)));
            return h;
        }

        public static SteamAPICall_t FileShare(string file)
        {
            ulong h = Share(file);
            return SteamAPI.Result(new RemoteStorageFileShareResult_t { m_eResult = h != 0 ? EResult.k_EResultOK : EResult.k_EResultFileNotFound });
        }

        public static SteamAPICall_t UGCDownloadToLocation(UGCHandle_t h, string location, uint priority)
        {
            var r = new RemoteStorageDownloadUGCResult_t { m_eResult = EResult.k_EResultFileNotFound, m_hFile = h };
            string data = Path.Combine(UgcDir(h), "data");
            if (File.Exists(data))
            {
                r.m_pchFileName = File.ReadAllText(Path.Combine(UgcDir(h), "name"));
                string dir = Path.GetDirectoryName(Path.GetFullPath(location));
                Directory.CreateDirectory(dir);
                File.Copy(data, location, true);
                r.m_eResult = EResult.k_EResultOK;
            }
            return SteamAPI.Result(r);
        }

        public static SteamAPICall_t PublishWorkshopFile(string file, string preview, AppId_t app, string title, string description,
            ERemoteStoragePublishedFileVisibility visibility, IList<string> tags, EWorkshopFileType type)
        {
            var r = new RemoteStoragePublishFileResult_t { m_eResult = EResult.k_EResultFileNotFound };
            ulong h = Share(file);
            if (h != 0)
            {
                var it = new WorkshopItem { Id = Local.NextId("workshop"), Owner = Local.Me.m_SteamID, File = h,
                    Title = title, Description = description, FileName = file, Tags = tags.ToArray(), Updated = Local.Now };
                Local.Save(ItemPath(it.Id), it);
                r.m_eResult = EResult.k_EResultOK;
                r.m_nPublishedFileId = new PublishedFileId_t(it.Id);
            }
            return SteamAPI.Result(r);
        }

        public static PublishedFileUpdateHandle_t CreatePublishedFileUpdateRequest(PublishedFileId_t id)
        {
            updates[++lastUpdate] = new KeyValuePair<ulong, List<Action<WorkshopItem>>>(id, new List<Action<WorkshopItem>>());
            return new PublishedFileUpdateHandle_t(lastUpdate);
        }

        static bool Update(PublishedFileUpdateHandle_t h, Action<WorkshopItem> change)
        {
            KeyValuePair<ulong, List<Action<WorkshopItem>>> u;
            if (!updates.TryGetValue(h.m_PublishedFileUpdateHandle, out u)) return false;
            u.Value.Add(change);
            return true;
        }

        public static bool UpdatePublishedFileFile(PublishedFileUpdateHandle_t h, string file) { return Update(h, it => { it.File = Share(file); it.FileName = file; }); }
        public static bool UpdatePublishedFilePreviewFile(PublishedFileUpdateHandle_t h, string file) { return Update(h, it => { }); }
        public static bool UpdatePublishedFileDescription(PublishedFileUpdateHandle_t h, string text) { return Update(h, it => it.Description = text); }
        public static bool UpdatePublishedFileSetChangeDescription(PublishedFileUpdateHandle_t h, string text) { return Update(h, it => it.ChangeNote = text); }

        public static SteamAPICall_t CommitPublishedFileUpdate(PublishedFileUpdateHandle_t h)
        {
            KeyValuePair<ulong, List<Action<WorkshopItem>>> u;
            var r = new RemoteStorageUpdatePublishedFileResult_t { m_eResult = EResult.k_EResultFail };
            if (updates.TryGetValue(h.m_PublishedFileUpdateHandle, out u))
            {
                updates.Remove(h.m_PublishedFileUpdateHandle);
                r.m_nPublishedFileId = new PublishedFileId_t(u.Key);
                r.m_eResult = Local.Locked(ItemPath(u.Key), () =>
                {
                    var it = Local.Load<WorkshopItem>(ItemPath(u.Key));
                    if (it == null) return EResult.k_EResultFileNotFound;
                    if (it.Owner != Local.Me.m_SteamID) return EResult.k_EResultAccessDenied;
                    foreach (var change in u.Value) change(it);
                    if (it.File == 0) return EResult.k_EResultFileNotFound;
                    it.Updated = Local.Now;
                    Local.Save(ItemPath(u.Key), it);
                    return EResult.k_EResultOK;
                });
            }
            return SteamAPI.Result(r);
        }
    }

    public static class SteamUGC
    {
        class Query { public uint? Account; public List<string> Tags = new List<string>(); public string FileName; public uint Page; public List<SteamUGCDetails_t> Results = new List<SteamUGCDetails_t>(); }
        static Dictionary<ulong, Query> queries = new Dictionary<ulong, Query>();
        static ulong lastQuery;
        const int PageSize = 50;

        static UGCQueryHandle_t NewQuery(Query q)
        {
            queries[++lastQuery] = q;
            return new UGCQueryHandle_t(lastQuery);
        }

        public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery order, EUGCMatchingUGCType type, AppId_t creator, AppId_t consumer, uint page)
        {
            return NewQuery(new Query { Page = page });
        }

        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t account, EUserUGCList list, EUGCMatchingUGCType type, EUserUGCListSortOrder order,
            AppId_t creator, AppId_t consumer, uint page)
        {
            return NewQuery(new Query { Account = account.m_AccountID, Page = page });
        }

        public static bool AddRequiredTag(UGCQueryHandle_t h, string tag)
        {
            Query q;
            if (!queries.TryGetValue(h.m_UGCQueryHandle, out q)) return false;
            q.Tags.Add(tag);
            return true;
        }

        public static bool SetCloudFileNameFilter(UGCQueryHandle_t h, string file)
        {
            Query q;
            if (!queries.TryGetValue(h.m_UGCQueryHandle, out q)) return false;
            q.FileName = file;
            return true;
        }

        // A user's list comes in creation order; the list of all items, newest update first (there are no votes to rank by).
        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t h)
        {
            Query q;
            var r = new SteamUGCQueryCompleted_t { m_handle = h, m_eResult = EResult.k_EResultFail };
            if (queries.TryGetValue(h.m_UGCQueryHandle, out q))
            {
                string root = Path.Combine(Local.Dir, "workshop");
                var items = (Directory.Exists(root) ? Directory.GetDirectories(root) : new string[0])
                    .Select(d => Local.Load<WorkshopItem>(Path.Combine(d, "item.json"))).Where(it => it != null
                        && (q.Account == null || (uint)(it.Owner & 0xFFFFFFFF) == q.Account)
                        && (q.FileName == null || it.FileName == q.FileName)
                        && q.Tags.All(t => it.Tags.Contains(t, StringComparer.OrdinalIgnoreCase)));
                var sorted = (q.Account != null ? items.OrderBy(it => it.Id) : items.OrderByDescending(it => it.Updated).ThenByDescending(it => it.Id)).ToList();
                q.Results = sorted.Skip((int)(Math.Max(q.Page, 1) - 1) * PageSize).Take(PageSize).Select(it => new SteamUGCDetails_t
                {
                    m_nPublishedFileId = new PublishedFileId_t(it.Id), m_rgchTitle = it.Title, m_rgchDescription = it.Description,
                    m_hFile = new UGCHandle_t(it.File), m_pchFileName = it.FileName, m_rtimeUpdated = it.Updated
                }).ToList();
                r.m_eResult = EResult.k_EResultOK;
                r.m_unNumResultsReturned = (uint)q.Results.Count;
                r.m_unTotalMatchingResults = (uint)sorted.Count;
            }
            return SteamAPI.Result(r);
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t h, uint index, out SteamUGCDetails_t details)
        {
            Query q;
            details = default(SteamUGCDetails_t);
            if (!queries.TryGetValue(h.m_UGCQueryHandle, out q) || index >= q.Results.Count) return false;
            details = q.Results[(int)index];
            return true;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t h) { return queries.Remove(h.m_UGCQueryHandle); }
    }
}
