using UnityEngine;

public static class ComponentExtension {
	// the component's GameObject, or null when there is no component (nothing to destroy)
	public static GameObject gameobj(this Component c) {
		return c ? c.gameObject : null;
	}
}
