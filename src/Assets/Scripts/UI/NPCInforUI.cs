/*
 * Edits one enemy spawn entry, infor. Refresh copies its ship name, counts, wave and AI type into
 * the controls. Each change handler parses the text, clamps it, writes it back to infor and marks
 * MapData's save task dirty. Clicking the ship name opens an ItemListPanel filled from the remote
 * "enemy" file list, with its click callbacks going to infor.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class NPCInforUI : MonoBehaviour
{
    public dfLabel shipNameLabel;
    public dfControl shipNamePanel;
    public dfTextbox numTextBox;
    public dfTextbox maxTextBox;
    public dfTextbox waveTextBox;
    public EnemyBirth infor;
    public dfDropdown aiDropdown;
    public ItemListPanel itemListPanel;
    // Use this for initialization
    void Start()
    {
        // Refresh runs before the handlers are subscribed, so filling the controls does not mark
        // the map dirty.
        Refresh();
        shipNamePanel.Click += (obj, e) =>
        {
            SelectShip();
        };

        numTextBox.TextChanged += (control, text) => OnChangeNum(text);
        maxTextBox.TextChanged += (control, text) => OnChangeMax(text);
        waveTextBox.TextChanged += (control, text) => OnChangeWave(text);
        aiDropdown.SelectedIndexChanged += (control, index) => OnSelectAI(index);
    }

    void OnSelectAI(int index)
    {
        // The dropdown index is cast directly to the AIType enum, so the item order must match the
        // enum order.
        infor.aiType = (EnemyBirth.AIType)index;
        MapData.Instance.saveTask.boolDirty = true;
    }

    public void Refresh()
    {
        shipNameLabel.Text = CommonUtility.GetShortName(infor.filename);
        numTextBox.Text = infor.total.ToString();
        maxTextBox.Text = infor.maxNum.ToString();
        waveTextBox.Text = infor.wave.ToString();
        aiDropdown.SelectedIndex = (int)infor.aiType;
    }

    void OnChangeNum(string text)
    {
        int num;
        // Text that does not parse, such as an empty box, leaves total unchanged, and valid
        // numbers are clamped, so 0 becomes 1.
        if (!Int32.TryParse(text, out num))
        {
            return;
        }
        infor.total = Mathf.Clamp(num, 1, 999);
        MapData.Instance.saveTask.boolDirty = true;
    }

    void OnChangeMax(string text)
    {
        int num;
        if (!Int32.TryParse(text, out num))
        {
            return;
        }
        infor.maxNum = Mathf.Clamp(num, 1, 30);
        MapData.Instance.saveTask.boolDirty = true;
    }

    void OnChangeWave(string text)
    {
        int num;
        if (!Int32.TryParse(text, out num))
        {
            return;
        }
        infor.wave = Mathf.Clamp(num, 1, 20);
        MapData.Instance.saveTask.boolDirty = true;
    }

    void SelectShip()
    {
        // BaseDesign is closed before the picker opens, and infor becomes TouchManager.focusUI
        // only after the list is filled.
        BaseDesign.Instance.Close();
        itemListPanel = ItemListPanel.CreateInstance();
        itemListPanel.SetTitle(Translator.Instance.Translate("selectship"));
        itemListPanel.onClickItem = infor.OnClickShip;
        itemListPanel.onDBClickItem = infor.OnDBClickShip;
        itemListPanel.onChangePage = null;
        itemListPanel.Open();
        GetEnemyFiles();
        TouchManager.focusUI = infor;
    }

    void GetEnemyFiles()
    {
        List<string> list = CommonUtility.RemoteFileList("enemy");
        foreach (var s in list)
        {
            string shortName = CommonUtility.GetShortName(s);
            // Each item shows the short name but keeps the full remote file name as its value.
            itemListPanel.Add(shortName, s);
        }
    }
}
