/// <summary>
/// Copies the inherited text box into a label as the user types, and clicking the label focuses the
/// text box.
/// </summary>
public class TextPanel : NamePanel
{
	public static TextPanel Instance { get; private set;} 
	public dfLabel label;

	protected void Awake()
	{
        Instance = this;
	}

	protected override void Start()
	{
		base.Start();
		textBox.TextChanged += textBox_TextChanged;
		label.Click += (arg1, arg2) => 
        {
            print("focus");
            textBox.Focus();
		};
	}

	void textBox_TextChanged(dfControl control, string value)
	{
		label.Text = value;
	}
}
