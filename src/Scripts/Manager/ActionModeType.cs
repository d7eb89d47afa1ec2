public enum ActionModeType {
	home,
	combat,
	shipEdit
}
