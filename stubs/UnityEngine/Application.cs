// Stand-in for Unity's UnityEngine.Application, Resources, TextAsset, Debug and the script attributes
// (the engine can't be had here): level loading through GameLoop, files for data, the log on standard output.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying => true;
        public static string loadedLevelName => GameLoop.loadedLevel;

        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "BlockShips");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        // Unity empties the scene and builds the level at the end of the current frame.
        public static void LoadLevel(string name) => GameLoop.pendingLevel = name;

        public static void Quit() => GameLoop.quitRequested = true;
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');

        public TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            this.bytes = bytes;
        }

        public override string ToString() => text;
    }

    public static class Resources
    {
        // path has no extension: the first file "path.*" under the output's Resources folder, as a TextAsset.
        public static Object Load(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            string found = Directory.GetFiles(dir, file + ".*").Where(f => !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
            return found == null ? null : new TextAsset(file, File.ReadAllBytes(found));
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
        public static void LogException(Exception exception) => Console.WriteLine("[Error] " + exception);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
