using UnityEngine;
using System.Collections.Generic;

// Saves what has changed every few seconds of game time, so editors need not save on every edit.
public class AutoSaver : MonoBehaviour {

	public class Task {
		System.Action save;
		bool dirty, unsaved;
		// marked by the owner, cleared by its ForceSave; the timed save keeps it
		public bool boolDirty { get { return dirty; } set { dirty = unsaved = value; } }

		public Task(System.Action save) {
			this.save = save;
		}

		public void ForceSave() {
			boolDirty = false;
			save();
		}

		public void TimedSave() {
			if(!unsaved)
				return;
			unsaved = false;
			save();
		}
	}

	public static AutoSaver Instance { get; private set; }

	public float interval = 5;

	List<Task> tasks = new List<Task>();
	float timer;

	void Awake() {
		Instance = this;
	}

	public Task CreateTask(System.Action save) {
		Task t = new Task(save);
		tasks.Add(t);
		return t;
	}

	void Update() {
		timer += Time.deltaTime;
		if(timer < interval)
			return;
		timer = 0;
		foreach(Task t in tasks)
			t.TimedSave();
	}
}
