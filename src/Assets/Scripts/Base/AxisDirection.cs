public enum AxisDirection {
	left = 2,
	right,
	front,
	back
}
