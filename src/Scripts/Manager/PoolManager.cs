using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// A pooled object hears when a pool hands it out again.
public interface PoolObj {
	void OnPop(PoolManager manager);
}

// Keeps used copies of prefabs inactive and hands them out again instead of instantiating new ones.
public class PoolManager {
	static List<PoolManager> pools = new List<PoolManager>();

	public static PoolManager pool_explode = new PoolManager();

	Dictionary<Component, Stack<Component>> freeByPrefab = new Dictionary<Component, Stack<Component>>();
	Dictionary<Component, Stack<Component>> stackOfObj = new Dictionary<Component, Stack<Component>>();

	public PoolManager() {
		pools.Add(this);
	}

	public Component Pop(Component prefab, Vector3 pos, Quaternion rot, bool active) {
		Stack<Component> free;
		if(!freeByPrefab.TryGetValue(prefab, out free)) {
			free = new Stack<Component>();
			freeByPrefab[prefab] = free;
		}
		Component obj = null;
		while(free.Count > 0 && obj == null)
			obj = free.Pop();
		if(obj == null) {
			obj = Object.Instantiate(prefab, pos, rot) as Component;
			stackOfObj[obj] = free;
		} else {
			obj.transform.position = pos;
			obj.transform.rotation = rot;
		}
		obj.gameObject.SetActive(active);
		foreach(MonoBehaviour b in obj.GetComponents<MonoBehaviour>()) {
			PoolObj p = b as PoolObj;
			if(p != null)
				p.OnPop(this);
		}
		return obj;
	}

	public IEnumerator Push(Component obj, float delay) {
		yield return new WaitForSeconds(delay);
		Stack<Component> free;
		if(obj != null && stackOfObj.TryGetValue(obj, out free)) {
			obj.gameObject.SetActive(false);
			free.Push(obj);
		}
	}

	public void Clear() {
		freeByPrefab.Clear();
		stackOfObj.Clear();
	}

	public static void ClearAll() {
		foreach(PoolManager p in pools)
			p.Clear();
	}
}
