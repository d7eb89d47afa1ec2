// Stand-in for Steamworks.NET's SteamAPI, Callback<T> and CallResult<T> (Steam can't be had here): a plain local Steam.
// One user per process (env STEAM_STANDIN_USER), all state as files under env STEAM_STANDIN_DIR so processes see each other;
// results and callbacks are queued and delivered by SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Steamworks
{
    public static class SteamAPI
    {
        static bool initialized;
        static List<Action> queue = new List<Action>();
        static ulong lastCall;

        public static bool Init()
        {
            if (initialized) return true;
            Local.Setup();
            Directory.CreateDirectory(Local.Remote);
            Local.WriteAtomic(Path.Combine(Local.UserDir(Local.Me), "name"), Encoding.UTF8.GetBytes(Local.Name));
            if (Directory.Exists(Local.Inbox(Local.Me))) Directory.Delete(Local.Inbox(Local.Me), true);
            initialized = true;
            return true;
        }

        public static void Shutdown()
        {
            if (!initialized) return;
            SteamMatchmaking.LeaveAll();
            initialized = false;
        }

        public static void RunCallbacks()
        {
            if (!initialized) return;
            SteamMatchmaking.Poll();
            SteamNetworking.Poll();
            var due = queue;
            queue = new List<Action>();
            foreach (var a in due) a();
        }

        internal static void Post<T>(T value) { queue.Add(() => Callback<T>.Raise(value)); }

        internal static SteamAPICall_t Result<T>(T value, bool ioFailure = false)
        {
            var call = new SteamAPICall_t(++lastCall);
            queue.Add(() => CallResult<T>.Deliver(call.m_SteamAPICall, value, ioFailure));
            return call;
        }
    }

    public class Callback<T>
    {
        static List<Callback<T>> registered = new List<Callback<T>>();
        Action<T> handler;

        public Callback(Action<T> handler) { this.handler = handler; registered.Add(this); }
        public void UnRegister() { registered.Remove(this); }

        internal static void Raise(T value)
        {
            foreach (var c in registered.ToArray()) c.handler(value);
        }
    }

    public class CallResult<T>
    {
        static Dictionary<ulong, CallResult<T>> waiting = new Dictionary<ulong, CallResult<T>>();
        Action<T, bool> handler;
        ulong call;

        public CallResult(Action<T, bool> handler = null, SteamAPICall_t call = default(SteamAPICall_t))
        {
            this.handler = handler;
            if (call.m_SteamAPICall != 0) Set(call);
        }

        public static CallResult<T> Create(Action<T, bool> handler = null) { return new CallResult<T>(handler); }

        public void Set(SteamAPICall_t call, Action<T, bool> handler = null)
        {
            if (handler != null) this.handler = handler;
            Cancel();
            this.call = call.m_SteamAPICall;
            waiting[this.call] = this;
        }

        public void Cancel()
        {
            CallResult<T> w;
            if (call != 0 && waiting.TryGetValue(call, out w) && w == this) waiting.Remove(call);
            call = 0;
        }

        internal static void Deliver(ulong call, T value, bool ioFailure)
        {
            CallResult<T> w;
            if (!waiting.TryGetValue(call, out w)) return;
            waiting.Remove(call);
            w.call = 0;
            if (w.handler != null) w.handler(value, ioFailure);
        }
    }

    // The shared folder: paths, cross-process locks, atomic writes, increasing ids.
    internal static class Local
    {
        internal static string Dir, Name;
        internal static CSteamID Me;
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };

        static Local() { Setup(); }

        // Reads the user and the folder from the environment (again at each SteamAPI.Init).
        internal static void Setup()
        {
            Name = Environment.GetEnvironmentVariable("STEAM_STANDIN_USER");
            if (Name == null) Name = string.IsNullOrEmpty(Environment.UserName) ? "player" : Environment.UserName;
            Name = Name.Trim(); // set but blank: a user without a persona name
            Dir = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR");
            if (string.IsNullOrEmpty(Dir)) Dir = Path.Combine(Path.GetTempPath(), "steam-standin");
            Me = new CSteamID(76561197960265728UL + AccountOf(Name));
        }

        internal static uint AccountOf(string name)
        {
            uint h = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name)) h = (h ^ b) * 16777619;
            return (h & 0x7FFFFFFF) | 1;
        }

        internal static string UserDir(CSteamID id) { return Path.Combine(Dir, "users", id.GetAccountID().m_AccountID.ToString()); }
        internal static string Remote { get { return Path.Combine(UserDir(Me), "remote"); } }
        internal static string Inbox(CSteamID id) { return Path.Combine(Dir, "p2p", id.GetAccountID().m_AccountID.ToString()); }
        internal static uint Now { get { return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

        internal static void WriteAtomic(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmp = path + "." + Environment.ProcessId + ".tmp";
            File.WriteAllBytes(tmp, bytes);
            File.Move(tmp, path, true);
        }

        internal static T Load<T>(string path) where T : class
        {
            try { return JsonSerializer.Deserialize<T>(File.ReadAllText(path), json); }
            catch (IOException) { return null; }
        }

        internal static void Save<T>(string path, T value) { WriteAtomic(path, JsonSerializer.SerializeToUtf8Bytes(value, json)); }

        // Runs f while holding an exclusive lock on path + ".lock" (honoured by every process using this stand-in).
        internal static R Locked<R>(string path, Func<R> f)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            FileStream lk = null;
            while (lk == null)
            {
                try { lk = new FileStream(path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) { Thread.Sleep(2); }
            }
            using (lk) return f();
        }

        internal static ulong NextId(string kind)
        {
            string path = Path.Combine(Dir, "ids", kind);
            return Locked(path, () =>
            {
                ulong n = File.Exists(path) ? ulong.Parse(File.ReadAllText(path)) + 1 : 1;
                WriteAtomic(path, Encoding.ASCII.GetBytes(n.ToString()));
                return n;
            });
        }
    }
}
