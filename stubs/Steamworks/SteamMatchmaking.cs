// Stand-in for Steamworks.NET's SteamMatchmaking and SteamNetworking (Steam can't be had here): lobbies are JSON files
// DIR/lobbies/<id>.json changed under a lock (members of ended processes drop out), polled by RunCallbacks for joins, leaves and
// data changes; P2P packets are files in the recipient's inbox DIR/p2p/<account>/, named so they sort in sending order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Steamworks
{
    internal class LobbyMember { public ulong Id; public int Pid; }

    internal class Lobby
    {
        public ulong Owner;
        public int Limit;
        public List<LobbyMember> Members = new List<LobbyMember>();
        public Dictionary<string, string> Data = new Dictionary<string, string>();
    }

    public static class SteamMatchmaking
    {
        static Dictionary<ulong, Lobby> joined = new Dictionary<ulong, Lobby>();
        static List<Func<Lobby, bool>> filters = new List<Func<Lobby, bool>>();
        static List<ulong> found = new List<ulong>();

        static string PathOf(ulong id) { return Path.Combine(Local.Dir, "lobbies", id + ".json"); }
        static ulong Me { get { return Local.Me.m_SteamID; } }

        static bool Alive(int pid)
        {
            try { using (var p = Process.GetProcessById(pid)) return !p.HasExited; }
            catch (ArgumentException) { return false; }
        }

        // Applies f to the lobby under its lock, drops members whose process ended, hands ownership on, deletes an empty lobby.
        static bool Change(ulong id, Func<Lobby, bool> f)
        {
            return Local.Locked(PathOf(id), () =>
            {
                var l = Local.Load<Lobby>(PathOf(id));
                if (l == null) return false;
                bool ok = f(l);
                l.Members.RemoveAll(m => !Alive(m.Pid));
                if (l.Members.Count == 0) File.Delete(PathOf(id));
                else
                {
                    if (!l.Members.Any(m => m.Id == l.Owner)) l.Owner = l.Members[0].Id;
                    Local.Save(PathOf(id), l);
                }
                return ok;
            });
        }

        static Lobby Read(CSteamID id)
        {
            var l = Local.Load<Lobby>(PathOf(id.m_SteamID));
            if (l != null && l.Members.Any(m => !Alive(m.Pid)))
            {
                Change(id.m_SteamID, x => true);
                l = Local.Load<Lobby>(PathOf(id.m_SteamID));
            }
            return l;
        }

        public static SteamAPICall_t CreateLobby(ELobbyType type, int maxMembers)
        {
            ulong id = 0x0186000000000000UL + Local.NextId("lobby");
            var l = new Lobby { Owner = Me, Limit = maxMembers };
            l.Members.Add(new LobbyMember { Id = Me, Pid = Environment.ProcessId });
            Local.Save(PathOf(id), l);
            joined[id] = l;
            SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = id, m_EChatRoomEnterResponse = 1 });
            return SteamAPI.Result(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id });
        }

        public static SteamAPICall_t JoinLobby(CSteamID id)
        {
            uint response = 2; // 1 entered, 2 no such lobby, 4 full
            Change(id.m_SteamID, l =>
            {
                if (l.Members.Any(m => m.Id == Me)) response = 1;
                else if (l.Members.Count >= l.Limit) response = 4;
                else { l.Members.Add(new LobbyMember { Id = Me, Pid = Environment.ProcessId }); response = 1; }
                return true;
            });
            if (response == 1) joined[id.m_SteamID] = Read(id);
            var r = new LobbyEnter_t { m_ulSteamIDLobby = id.m_SteamID, m_EChatRoomEnterResponse = response };
            SteamAPI.Post(r);
            return SteamAPI.Result(r);
        }

        public static void LeaveLobby(CSteamID id)
        {
            joined.Remove(id.m_SteamID);
            Change(id.m_SteamID, l => l.Members.RemoveAll(m => m.Id == Me) > 0);
        }

        internal static void LeaveAll()
        {
            foreach (var id in joined.Keys.ToList()) LeaveLobby(new CSteamID(id));
        }

        public static bool SetLobbyData(CSteamID id, string key, string value)
        {
            return Change(id.m_SteamID, l =>
            {
                if (l.Owner != Me) return false;
                l.Data[key] = value;
                return true;
            });
        }

        public static string GetLobbyData(CSteamID id, string key)
        {
            var l = Read(id);
            string v;
            return l != null && l.Data.TryGetValue(key, out v) ? v : string.Empty;
        }

        public static bool RequestLobbyData(CSteamID id)
        {
            SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = id.m_SteamID, m_ulSteamIDMember = id.m_SteamID, m_bSuccess = (byte)(Read(id) != null ? 1 : 0) });
            return true;
        }

        public static int GetNumLobbyMembers(CSteamID id)
        {
            var l = Read(id);
            return l == null ? 0 : l.Members.Count;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID id, int i)
        {
            var l = Read(id);
            return l != null && i >= 0 && i < l.Members.Count ? new CSteamID(l.Members[i].Id) : new CSteamID();
        }

        public static int GetLobbyMemberLimit(CSteamID id)
        {
            var l = Read(id);
            return l == null ? 0 : l.Limit;
        }

        // All lobbies are on this machine: there is no distance to filter by.
        public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter filter) { }

        public static void AddRequestLobbyListStringFilter(string key, string value, ELobbyComparison comparison)
        {
            filters.Add(l =>
            {
                string v;
                bool equal = (l.Data.TryGetValue(key, out v) ? v : string.Empty) == value;
                return comparison == ELobbyComparison.k_ELobbyComparisonEqual ? equal : !equal;
            });
        }

        public static SteamAPICall_t RequestLobbyList()
        {
            string dir = Path.Combine(Local.Dir, "lobbies");
            var ids = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.json").Select(f => ulong.Parse(Path.GetFileNameWithoutExtension(f))) : new ulong[0];
            var wanted = filters;
            filters = new List<Func<Lobby, bool>>();
            found = ids.Where(id =>
            {
                var l = Read(new CSteamID(id));
                return l != null && wanted.All(f => f(l));
            }).OrderBy(id => id).ToList();
            return SteamAPI.Result(new LobbyMatchList_t { m_nLobbiesMatching = (uint)found.Count });
        }

        public static CSteamID GetLobbyByIndex(int i) { return i >= 0 && i < found.Count ? new CSteamID(found[i]) : new CSteamID(); }

        // Nothing sends lobby chat messages, so there is never an entry to read.
        public static int GetLobbyChatEntry(CSteamID id, int chatId, out CSteamID user, IntPtr data, int size, out EChatEntryType type)
        {
            user = new CSteamID();
            type = EChatEntryType.k_EChatEntryTypeInvalid;
            return 0;
        }

        // Compares each joined lobby with what was last seen: members who came or went, changed data.
        internal static void Poll()
        {
            foreach (var id in joined.Keys.ToList())
            {
                var old = joined[id];
                var cur = Read(new CSteamID(id)) ?? new Lobby();
                var oldIds = old.Members.Select(m => m.Id).ToList();
                var curIds = cur.Members.Select(m => m.Id).ToList();
                foreach (var m in curIds.Except(oldIds).Where(m => m != Me))
                    SteamAPI.Post(new LobbyChatUpdate_t { m_ulSteamIDUserChanged = m, m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered });
                foreach (var m in oldIds.Except(curIds).Where(m => m != Me))
                    SteamAPI.Post(new LobbyChatUpdate_t { m_ulSteamIDUserChanged = m, m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeLeft });
                if (old.Data.Count != cur.Data.Count || old.Data.Any(kv => { string v; return !cur.Data.TryGetValue(kv.Key, out v) || v != kv.Value; }))
                    SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = id, m_ulSteamIDMember = id, m_bSuccess = 1 });
                joined[id] = cur;
            }
        }
    }

    public static class SteamNetworking
    {
        static HashSet<ulong> accepted = new HashSet<ulong>(), requested = new HashSet<ulong>();
        static long lastStamp;

        // Packet file name: <stamp>-<sender>-<channel>.pkt, the stamp strictly increasing per sender.
        public static bool SendP2PPacket(CSteamID to, byte[] data, uint size, EP2PSend type, int channel = 0)
        {
            accepted.Add(to.m_SteamID);
            lastStamp = Math.Max(DateTime.UtcNow.Ticks, lastStamp + 1);
            string name = lastStamp.ToString("D20") + "-" + Local.Me.m_SteamID + "-" + channel + ".pkt";
            Local.WriteAtomic(Path.Combine(Local.Inbox(to), name), data.Take((int)size).ToArray());
            return true;
        }

        static IEnumerable<KeyValuePair<string, ulong>> Inbox()
        {
            string dir = Local.Inbox(Local.Me);
            if (!Directory.Exists(dir)) return new KeyValuePair<string, ulong>[0];
            return Directory.GetFiles(dir, "*.pkt").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new KeyValuePair<string, ulong>(f, ulong.Parse(Path.GetFileName(f).Split('-')[1])));
        }

        static string Next(int channel, out ulong from)
        {
            var p = Inbox().FirstOrDefault(kv => accepted.Contains(kv.Value) && Path.GetFileNameWithoutExtension(kv.Key).Split('-')[2] == channel.ToString());
            from = p.Value;
            return p.Key;
        }

        public static bool IsP2PPacketAvailable(out uint size, int channel = 0)
        {
            ulong from;
            string f = Next(channel, out from);
            size = f == null ? 0 : (uint)new FileInfo(f).Length;
            return f != null;
        }

        public static bool ReadP2PPacket(byte[] dest, uint destSize, out uint read, out CSteamID remote, int channel = 0)
        {
            ulong from;
            string f = Next(channel, out from);
            read = 0;
            remote = new CSteamID(from);
            if (f == null) return false;
            byte[] b = File.ReadAllBytes(f);
            File.Delete(f);
            read = (uint)Math.Min(b.Length, destSize);
            Array.Copy(b, dest, read);
            return true;
        }

        public static bool AcceptP2PSessionWithUser(CSteamID id)
        {
            accepted.Add(id.m_SteamID);
            return true;
        }

        // Closing drops the session and what it still had waiting; a later packet asks for a new session.
        public static bool CloseP2PSessionWithUser(CSteamID id)
        {
            foreach (var p in Inbox().Where(kv => kv.Value == id.m_SteamID)) File.Delete(p.Key);
            requested.Remove(id.m_SteamID);
            return accepted.Remove(id.m_SteamID);
        }

        // A packet from a user without a session asks for one (P2PSessionRequest_t), once.
        internal static void Poll()
        {
            foreach (var from in Inbox().Select(kv => kv.Value).Distinct())
                if (!accepted.Contains(from) && requested.Add(from))
                    SteamAPI.Post(new P2PSessionRequest_t { m_steamIDRemote = new CSteamID(from) });
        }
    }
}
