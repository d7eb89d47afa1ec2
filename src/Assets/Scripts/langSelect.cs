using UnityEngine;

/// <summary>
/// The left and right buttons step through the panels with wrap-around, showing only
/// selections[index].
/// </summary>
public class langSelect : MonoBehaviour {
	public dfControl leftBtn;
	public dfControl rightBtn;
	public int index;
	public dfPanel[] selections;

	void Start(){
		leftBtn.Click += delegate(dfControl control, dfMouseEventArgs e) {
			Select(-1);
		};
		rightBtn.Click += delegate(dfControl control, dfMouseEventArgs e) {
			Select(1);
		};
	}

	void Select(int add){
		index += add;
		// C# % keeps the sign, so Length is added: with 3 panels, index -1 gives (-1+3)%3 = 2, the
		// last panel.
		index = (index % selections.Length + selections.Length) % selections.Length;
		foreach(var sel in selections){
			sel.IsVisible = false;
		}
		selections [index].IsVisible = true;
	}
}
