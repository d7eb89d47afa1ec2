/*
 * Base panel for browsing and editing the files in one remote folder. Start adds a FileActionPanel
 * and wires its buttons, Open rebuilds the file list, and clicking a list item stores its full
 * path in focusFile. Delete, play and publish act only when focusFile is set. Subclasses supply
 * play, edit, selection and double-click behavior by overriding the empty virtual methods.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FileEditorPanel : Panel
{
    public FileActionPanel actionPanel;
    public string defaultFileName;
    public string folder;
    public string listTitle;
    public string[] tags;
    protected string focusFile;

    protected virtual void Start()
    {
        // Any actionPanel set in the inspector is replaced here by the new instance.
        actionPanel = GetComponent<dfControl>().AddPrefab(BattlePrefab.Instance.fileActionPanelPrefab).GetComponent<FileActionPanel>();
        actionPanel.GetComponent<dfControl>().PerformLayout();
        actionPanel.addButton.Click += (_, __) =>
        {
            NamePanel.Instance.textBox.Text = defaultFileName;
            NamePanel.Instance.Show(true).onEnter = (name) =>
            {
                // Example: folder "maps" and name "a" give "maps/a.bytes". If that file already
                // exists, a conflict popup is shown and nothing is added.
                string fullName = folder + "/" + name + ".bytes";
                if (CommonUtility.RemoteFileExist(fullName))
                {
                    PopPanel.Show(Translator.Instance.Translate("nameconflict"), () => { });
                    return;
                }
                string shortName = CommonUtility.GetShortName(folder + "/" + name + ".bytes");
                // The name is only added to the list and selected here; this method writes nothing
                // remotely before calling OnEdit.
                var item = itemListPanel.Add(shortName, fullName);
                item.DoClick();
                OnEdit();
            };
        };
        actionPanel.delButton.Click += (_, e) =>
        {
            if (!string.IsNullOrEmpty(focusFile))
            {
                // After a delete, the selection is cleared and the whole list is rebuilt from the
                // folder.
                CommonUtility.RemoteFileDelete(focusFile);
                focusFile = null;
                RefreshSelect();
                ShowList();
            }
        };
        actionPanel.playButton.Click += (_, __) => {
            if (!string.IsNullOrEmpty(focusFile))
            {
                OnPlay();
            }
        };

        actionPanel.publishButton.Click += (_, __) =>
        {
            if (!string.IsNullOrEmpty(focusFile))
            {
                // The published callback is replaced with one that ignores the result.
                Workshop.Instance.onPublished = (filename, id) =>
                {

                };
                Workshop.Instance.Publish(focusFile, tags);
            }
        };

        actionPanel.editButton.Click += (_, __) => OnEdit();
    }
    public virtual void OnPlay()
    {

    }

    public virtual void OnEdit()
    {

    }

    public override void Open()
    {
        base.Open();
        // Opening clears the selection, so play, delete and publish do nothing until an item is
        // clicked.
        focusFile = string.Empty;
        ShowList();
        actionPanel.Open();
    }

    public ItemListPanel itemListPanel
    {
        get;
        protected set;
    }

    protected void ShowList()
    {
        if (itemListPanel)
        {
            // Each call destroys the old list panel and builds a new one, so no item state carries
            // over.
            Destroy(itemListPanel.gameObject);
        }
        itemListPanel = ItemListPanel.CreateInstance();
        itemListPanel.SetTitle(listTitle);
        itemListPanel.onClickItem = OnClickItem;
        itemListPanel.onDBClickItem = OnDBClickItem;
        itemListPanel.onChangePage = null;
        itemListPanel.Open();
        List<string> list = CommonUtility.RemoteFileList(folder);
        foreach (var s in list)
        {
            string shortName = CommonUtility.GetShortName(s);
            itemListPanel.Add(shortName, s);
        }
    }

    void OnClickItem(System.Object obj)
    {
        focusFile = (string)obj;
        RefreshSelect();
    }

    protected virtual void RefreshSelect()
    {

    }

    protected virtual void OnDBClickItem(System.Object obj)
    {

    }

    public override void Close()
    {
        base.Close();
        if (itemListPanel)
        {
            itemListPanel.Close();
        }
        actionPanel.Close();
    }
}
