/*
 * Builds one labelled textbox per entry of LevelData's parameter list and keeps the two in step.
 * Start creates the boxes and wires each box's edits back to its parameter's setter. Open re-reads
 * the current values into the boxes by index, so the box list must stay aligned with paramList.
 */
using UnityEngine;
using Steamworks;
using Lidgren.Network;
using System.Collections.Generic;

public class LevelEdit : Panel {

    public static LevelEdit Instance {
        get;
        private set;
    }
    public dfPanel attrEditPrefab;
    public Transform scrollPanel;
    public dfButton addEnemyBtn;
    public dfButton delEnemyBtn;
    public dfRichTextLabel enemyNames;
    List<dfTextbox> paramTextBoxs = new List<dfTextbox>();

	void Awake () {
        Instance = this;
	}
	
	// Use this for initialization
	void Start () {
        foreach (var param in LevelData.Instance.paramList)
        {
            var texteditor = AddAttr(param.name);
            paramTextBoxs.Add(texteditor);
            texteditor.Text = param.getValue().ToString();
            var setValue = param.setValue;
            // Only text that parses as an int is applied: "12" calls setValue(12), while "" or
            // "1a" leaves the parameter unchanged.
            texteditor.TextChanged += (o, s) =>
            {
                int i = 0;
                if (int.TryParse(s, out i))
                    setValue(i);
            };
        }
	}
    public override void Open()
    {
        base.Open();
        for (int i = 0; i < LevelData.Instance.paramList.Count; i++)
        {
            // Relies on Start having made one box per parameter in the same order, so
            // paramTextBoxs[i] belongs to paramList[i].
            paramTextBoxs[i].Text = LevelData.Instance.paramList[i].getValue().ToString();
        }
        RefreshUI();
    }
    void RefreshUI()
    {
        enemyNames.Text = string.Empty;
    }
    dfTextbox AddAttr(string name)
    {
        var attr = Instantiate(attrEditPrefab) as dfPanel;
        // The prefab is looked up by child names "Label" and "box"; the returned textbox is the
        // one Start binds and fills.
        attr.transform.Find("Label").GetComponent<dfRichTextLabel>().Text = name;
        attr.transform.parent = scrollPanel;
        return attr.transform.Find("box").GetComponent<dfTextbox>();
    }
}
