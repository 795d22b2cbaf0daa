public enum PrefabTableViewScrollDirection {
	None,
	Vertical,
	Horizontal,
}
