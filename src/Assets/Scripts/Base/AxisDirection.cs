public enum AxisDirection {
	up,
	down,
	left,
	right,
	front,
	back
}
