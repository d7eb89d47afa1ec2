/*
 * Enters the base design editor with the map anchor at the origin, and installs a quit hook that
 * forces a map save. It claims ESC focus, and opens map settings when the map has no terrain yet.
 * Close saves only if dirty.
 */
using UnityEngine;

public class TerrainEdit : Panel,EscapeHandler
{
    public MapParams mapParams;
    public static TerrainEdit Instance
    {
        get;
        private set;
    }
    void Awake()
    {
        Instance = this;
    }
    public System.Action onOpen;
    public override void Open()
    {
        base.Open();
		// The quit hook saves without checking boolDirty, unlike Close.
		BaseDesign.Instance.onQuitEdit = () =>
		{
			MapData.Instance.saveTask.ForceSave();
		};
        MapAnchor.Instance.transform.position = Vector3.zero;
        BaseDesign.Instance.Open(true, null, null);
        /// 强制接受ESC事件
        TouchManager.focusUI = this;
        /// 加载地图参数面板
        if (MapData.Instance.terrainList.Count == 0)
        {
            MapSettingPanel.Instance.Open();
        }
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
    public override void Close()
    {
        base.Close();
        if (MapData.Instance.saveTask.boolDirty)
        {
            MapData.Instance.saveTask.ForceSave();
        }
        BaseDesign.Instance.Close();
    }
}
