/*
 * Keeps named file tasks, each tied to a path under CommonPrefab.dataPath with an optional
 * download callback. A Task writes bytes to its path and reports the path only when the file
 * exists; otherwise GetFile returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class SyncManager : MonoBehaviour
{
    public class Task
    {
        string m_name;
        public string filename
        {
            get;
            private set;
        }
        public string name
        {
            get;
            private set;
        }
        public System.Action<string> onDownload;
        public Task(string name, string filename)
        {
            this.name = name;
            this.filename = filename;
        }
        public string GetFile()
        {
            if (File.Exists(filename))
                return filename;
            return null;
        }
        public void Save(byte[] bytes)
        {
            File.WriteAllBytes(filename, bytes);
        }
        float uploadTimer;
        public float uploadElapse = 5f;
    }
    public static SyncManager Instance
    {
        get;
        private set;
    }
    Dictionary<string, Task> tasks = new Dictionary<string, Task>();
    public Task AddTask(string name, System.Action<string> onDownload, string exten)
    {
        // The path is the data path, the name and the extension; for example, "avatar" with "png"
        // gives dataPath/avatar.png. Adding a name again replaces the earlier task.
        Task t = new Task(name, CommonPrefab.dataPath + "/" + name + "." + exten);
        t.onDownload = onDownload;
        tasks[name] = t;
        return t;
    }
	void Start () {
	
	}

    void Awake()
    {
        Instance = this;
    }
}
