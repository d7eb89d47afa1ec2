using UnityEngine;
using System.Collections;

/// <summary>
/// 设计界面的部件列表
/// </summary>
public class DesignerUI : MonoBehaviour {
	public dfScrollPanel panel;
	public PartsButton partsButtonPrefab;
	public event System.Action<PartsButton> partsButtonAdded;

	public void Add(Device d)
	{
		var button = panel.AddPrefab(partsButtonPrefab.gameObject).GetComponent<PartsButton>();
		button.name = d.name;
		button.prefab = d;
		button.sprite.SpriteName = d.atlasName;
		button.label.Text = Translator.Instance.Translate(d.captain);
		button.tooltipIcon.Tooltip = d.toolTip;
		if(partsButtonAdded != null)
			partsButtonAdded(button);
	}

	public void Clear()
	{
		foreach(Transform child in panel.transform)
			Destroy(child.gameObject);
	}

	public IEnumerator ScrollToBottom()
	{
		yield return null;
		panel.ScrollToBottom();
	}
}
