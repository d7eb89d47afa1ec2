using UnityEngine;

public class MapEditor : FileEditorPanel, EscapeHandler
{
    public static MapEditor Instance { get; private set; }

    // 单人地图（可直接试玩）或多人地图
    public bool boolSingle;

    void Awake()
    {
        Instance = this;
    }

    public override void Open()
    {
        listTitle = Translator.Instance.Translate("selectmap");
        MapData.Instance.onSave = null;
        MapData.Instance.Clear();

        base.Open();

        MapAnchor.Instance.transform.position = Vector3.zero;
        TouchManager.focusUI = this;
        actionPanel.playButton.IsVisible = boolSingle;

        if (itemListPanel.Num == 0) actionPanel.addButton.DoClick();
    }

    public override void Close()
    {
        base.Close();
        MapData.Instance.onSave = null;
    }

    public bool OnEscape()
    {
        Close();
        return true;
    }

    public void OnEscapeTo()
    {
        Open();
    }

    public override void OnPlay()
    {
        if (!CommonUtility.RemoteFileExist(focusFile)) return;
        base.OnPlay();
        byte[] bytes = CommonUtility.ReadCloudFile(focusFile);
        Close();
        LevelData.Instance.LoadBytes(bytes, false);
        PlayMode.currentMode.Open(bytes);
    }

    public override void OnEdit()
    {
        if (string.IsNullOrEmpty(focusFile)) return;
        base.OnEdit();

        actionPanel.Close();
        itemListPanel.Close();

        string file = focusFile;
        MapData.Instance.onSave = (be, force) =>
        {
            LevelData.Instance.SaveInformation(be);
            CommonUtility.RemoteFileWrite(file, CommonUtility.Compress(be.SaveBytes()));
        };
        BaseDesign.Instance.designPoints = 0;
        LevelEdit.Instance.Close();
        TerrainEdit.Instance.Open();
    }

    protected override void RefreshSelect()
    {
        base.RefreshSelect();

        MapData.Instance.onSave = null;
        if (!string.IsNullOrEmpty(focusFile) && CommonUtility.RemoteFileExist(focusFile))
        {
            LevelData.Instance.LoadBytes(CommonUtility.ReadCloudFile(focusFile), true);
        }
        else
        {
            LevelData.Instance.LoadBytes(null, true);
        }

        MapAnchor.Instance.transform.position = Vector3.zero;

        actionPanel.Open();
    }

    protected override void OnDBClickItem(object obj)
    {
        base.OnDBClickItem(obj);

        if (focusFile != (string)obj)
        {
            focusFile = (string)obj;
            RefreshSelect();
        }
        OnEdit();
    }
}
