/*
 * Ship file editor built on FileEditorPanel: picking a file in RefreshSelect spawns a preview
 * Ship, OnEdit hands it to BaseDesign, and edits reach the file through an AutoSaver task that
 * calls Save once marked dirty. Callers configure it through the onPlay, onDBClick, onEdit and
 * onEscapTo callbacks and boolEnemy before calling Open. Files are stored compressed and hold the
 * ship's chunk bytes and best distance.
 */
using System;
using UnityEngine;

public class ShipEditor : FileEditorPanel, EscapeHandler
{
    public dfControl fightButton;
    public dfSlider distanceSlider;

    public static ShipEditor Instance { get; private set; }

    public Action onPlay;
    public Action onDBClick;
    public Action onEdit;
    public Action onEscapTo;
    public GameObject gridObj;

    bool m_BoolEnemy;
    AutoSaver.Task saveTask;
    public Ship focusShip;
    public Vector3 shipPosition;

    protected override void Start()
    {
        Instance = this;
        base.Start();

        saveTask = AutoSaver.Instance.CreateTask(Save);

        fightButton.Click += delegate
        {
            OnPlay();
        };

        distanceSlider.ValueChanged += delegate (dfControl o, float v)
        {
            // RefreshSelect sets the slider value while it is hidden; this guard keeps that load
            // from being written back to the ship and marking it dirty.
            if (!distanceSlider.IsVisible) return;

            focusShip.bestDistance = v;
            OnChangeDataInEditor();
        };
    }

    public bool boolEnemy
    {
        get { return m_BoolEnemy; }
        // Enemy mode switches to the enemy folder, sets design points to zero and hides publish
        // and fight; cargo mode restores the GSet point limit.
        set
        {
            m_BoolEnemy = value;
            folder = value ? "enemy" : "cargo";
            BaseDesign.Instance.designPoints = value ? 0 : GSet.shipMaxDesignPoints;

            actionPanel.publishButton.IsVisible = !value;
            actionPanel.playButton.IsVisible = false;
            fightButton.IsVisible = !value;
        }
        
    }

    public override void Open()
    {
        listTitle = Translator.Instance.Translate("selectship");

        base.Open();

        ShipCamera.Instance.cam.clearFlags = CameraClearFlags.SolidColor;
        gridObj.SetActive(true);

        TouchManager.focusUI = this;

        // An empty file list triggers the add action straight away.
        if (itemListPanel.Num == 0) actionPanel.addButton.DoClick();

        actionPanel.Open();

        distanceSlider.IsVisible = false;
    }

    public override void Close()
    {
        base.Close();
        if (focusShip) Destroy(focusShip.gameObject);

        ShipCamera.Instance.cam.clearFlags = CameraClearFlags.Skybox;
        gridObj.SetActive(false);

        // Clearing it here means a caller's escape callback lasts only until this Close.
        onEscapTo = null;
    }

    public bool OnEscape()
    {
        Close();
        return true;
    }

    public void OnEscapeTo()
    {
        Open();

        if (onEscapTo != null) onEscapTo();
    }

    void Save()
    {
        // Record layout: the chunk bytes under "ship" and bestDistance under "distance",
        // compressed before writing; RefreshSelect and LoadBattleShip decompress it before
        // reading.
        BE be = BE.New("ship", focusShip.chunk.GetDatas().bytes).A("distance", focusShip.bestDistance);

        CommonUtility.RemoteFileWrite(focusFile, CommonUtility.Compress(be.SaveBytes()));

    }

    public void OnChangeDataInEditor()
    {
        // Only changes to the previewed ship mark the save task dirty; edits of any other vehicle
        // in BaseDesign are ignored.
        if (BaseDesign.Instance.vehicle != focusShip) return;
        saveTask.boolDirty = true;
    }

    public override void OnPlay()
    {
        if (string.IsNullOrEmpty(focusFile)) return;
        base.OnPlay();
        if (BaseDesign.Instance.IsOpen) BaseDesign.Instance.Close();
        onPlay();
        Close();
    }

    public override void OnEdit()
    {
        base.OnEdit();
        if (onEdit != null) onEdit();
        distanceSlider.IsVisible = true;

        actionPanel.Close();
        itemListPanel.Close();

        // On leaving the designer, pending edits are saved at once instead of waiting for the
        // autosave, and the file actions return.
        BaseDesign.Instance.onQuitEdit = () =>
        {
            saveTask.ForceSave();
            actionPanel.Open();
        };
        ActionModeManager.Instance.mode = ActionModeType.shipEdit;
        BaseDesign.Instance.Open(false, focusShip);
        BaseDesign.Instance.RefreshWeightLabel();
        TouchManager.focusUI = BaseDesign.Instance;
    }

    public Ship LoadBattleShip(Vector3 pos)
    {
        Ship ship = Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
        byte[] bytes = CommonUtility.ReadCloudFile(focusFile);
        bytes = CommonUtility.UnCompress(bytes);
        BE be = new BE(bytes);
        ship.LoadData(be);
        ship.position = pos;
        BattleManager.Instance.AddShip(ship);
        return ship;
    }

    public byte[] GetLocalShipBytes(bool compress = false)
    {
        var bytes = CommonUtility.ReadCloudFile(focusFile);
        // With compress set, the stored file bytes are returned as they are, which Save already
        // wrote compressed.
        if (compress)
        {
            return bytes;
        }


        var _bytes = CommonUtility.UnCompress(bytes);
        var be = new BE(_bytes);

        // Reads a byte array out of the decoded record and returns it in place of the whole
        // decompressed buffer.
        be.Read(out _bytes);

        return _bytes;
    }

    protected override void RefreshSelect()
    {
        base.RefreshSelect();

        if (focusShip) Destroy(focusShip.gameObject);

        if (string.IsNullOrEmpty(focusFile)) return;
        focusShip = Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
        focusShip.position = shipPosition;

        if (CommonUtility.RemoteFileExist(focusFile))
        {
            byte[] bytes = CommonUtility.ReadCloudFile(focusFile );
            bytes = CommonUtility.UnCompress(bytes);
            BE be = new BE(bytes);
            focusShip.LoadData(be);
            distanceSlider.Value = focusShip.bestDistance;
        }
        else
        {
            // A file that does not exist yet gets a one-cell ship at chunk position 8,8 with
            // height 1 and device 1.
            ChunkData chunkData = new ChunkData();

            chunkData.Set(8, 8, new ChunkData.Data() { height = 1, device = 1 });

            focusShip.LoadData(chunkData.bytes);
        }

        focusShip.boolMeshCollider = true;

        MapAnchor.Instance.transform.position = focusShip.trans.position;

        actionPanel.Open();
    }

    protected override void OnDBClickItem(object obj)
    {
        base.OnDBClickItem(obj);

        onDBClick();
    }
}
