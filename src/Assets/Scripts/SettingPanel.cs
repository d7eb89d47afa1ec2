/*
 * Builds the settings panel: it fills a resolution dropdown, reads saved options from the cloud
 * file "setting.bytes", applies them to the screen, the ship camera's effects, the directional
 * light's shadows and the audio listener, and then copies the live values into its controls. Each
 * control's change handler applies its new value at once and marks an AutoSaver task dirty, and
 * that task calls Save to write every option back to the same file. Load runs before the handlers
 * are attached, so the values it pushes into the controls do not mark the task dirty. Closing
 * forces the pending save, clears TouchManager.popUI and loads the "worldmap" level.
 */
using UnityEngine;
using Steamworks;

public class SettingPanel : Panel,EscapeHandler
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened panel.
    /// </summary>
    public static SettingPanel Instance
    {
        get;
        private set;
    }

    public dfDropdown resolutionDropdown;
    public dfCheckbox fullscreenCheckbox;
    public dfCheckbox bloomCheckbox;
    public dfCheckbox colorCorrectionCheckbox;
    public dfCheckbox shadowCheckbox;
    public dfSlider volumeSlider;
    /// <summary>
    /// Created in Awake with Save as its callback; the handlers set its dirty flag and Close forces
    /// it to run.
    /// </summary>
    AutoSaver.Task saveTask;
    void Awake()
    {
        Instance = this;
        Resolution[] resolutions = Screen.GetResolution;
        foreach (Resolution res in resolutions)
        {
            // Each item reads as width, "X", height, for example "1920X1080"; the handler and Load
            // both use a selected position as an index into Screen.resolutions.
            resolutionDropdown.AddItem(res.width.ToString() + "X" + res.height.ToString());
        }
        // The task is created before any handler is attached, because every handler writes to it.
        saveTask = AutoSaver.Instance.CreateTask(Save);
        Load();
        resolutionDropdown.SelectedIndexChanged += delegate(dfControl c, int i)
        {
            Resolution = Screen.resolutions[i];
            saveTask.boolDirty = true;
        };
        fullscreenCheckbox.CheckChanged += delegate(dfControl c, bool b)
        {
            FullScreen = b;
            saveTask.boolDirty = true;
        };
        bloomCheckbox.CheckChanged += delegate(dfControl c, bool b)
        {
            Bloom = b;
            saveTask.boolDirty = true;
        };
        colorCorrectionCheckbox.CheckChanged += delegate(dfControl c, bool b)
        {
            ColorCorrection = b;
            saveTask.boolDirty = true;
        };
        shadowCheckbox.CheckChanged += delegate(dfControl c, bool b)
        {
            Shadow = b;
            saveTask.boolDirty = true;
        };
        volumeSlider.ValueChanged += delegate(dfControl c, float v)
        {
            Volume = v;
            saveTask.boolDirty = true;
        };
    }

    void Load()
    {
        byte[] bytes = CommonUtility.ReadCloudFile("setting.bytes");
        if (bytes != null)
        {
            BE be = new BE(bytes);
            int resoIndex = 0;
            // The stored index is applied only when it is not -1 and is inside the current
            // resolution list; otherwise the current resolution and dropdown selection stay as
            // they are.
            if (be.ReadSon("reso", ref resoIndex, false))
            {
                if(resoIndex!=-1&&resoIndex<Screen.resolutions.Length)
                {
                    Resolution = Screen.resolutions[resoIndex];
                    resolutionDropdown.SelectedIndex = resoIndex;
                }
            }
            bool boolValue = false;
            be.ReadSon("fullscreen", ref boolValue, true);
            FullScreen = boolValue;
            be.ReadSon("bloom", ref boolValue, true);
            Bloom = boolValue;
            be.ReadSon("colorcorrection", ref boolValue, true);
            ColorCorrection = boolValue;
            be.ReadSon("shadow", ref boolValue, true);
            Shadow = boolValue;
            float volumeV = 0;
            be.ReadSon("volume", ref volumeV, true);
            Volume = volumeV;
        }
        // This also runs when no saved file exists, so the controls always start from the live
        // engine state.
        fullscreenCheckbox.IsChecked = FullScreen;
        bloomCheckbox.IsChecked = Bloom;
        colorCorrectionCheckbox.IsChecked = ColorCorrection;
        shadowCheckbox.IsChecked = Shadow;
        volumeSlider.Value = Volume;
    }
    
    /// <summary>
    /// The getter reports the monitor's current resolution, and the setter keeps whatever
    /// fullscreen mode is active.
    /// </summary>
    Resolution Resolution
    {
        get
        {
            return Screen.currentResolution;
        }
        set
        {
            Screen.SetResolution(value.width, value.height, Screen.fullScreen);
        }
    }
    bool FullScreen
    {
        get
        {
            return Screen.fullScreen;
        }
        set
        {
            Screen.fullScreen = value;
        }
    }
    /// <summary>
    /// 辉光效果
    /// </summary>
    bool Bloom
    {
        // Reads false, and ignores writes, when the ship camera has no FastBloom component.
        get
        {
            FastBloom fastBloom = ShipCamera.Instance.GetComponent<FastBloom>();
            return fastBloom && fastBloom.enabled;
        }
        set
        {
            FastBloom fastBloom = ShipCamera.Instance.GetComponent<FastBloom>();
            if (fastBloom)
            {
                fastBloom.enabled = value;
            }
        }
    }
    /// <summary>
    /// 色彩校正效果
    /// </summary>
    bool ColorCorrection
    {
        get
        {
            return ShipCamera.Instance.GetComponent<ColorCorrectionCurves>().enabled;
        }
        set
        {
            ShipCamera.Instance.GetComponent<ColorCorrectionCurves>().enabled = value;
        }
    }
    /// <summary>
    /// 影子
    /// </summary>
    bool Shadow
    {
        // Only hard shadows count as on, so soft shadows read as false; turning the option off
        // sets None. The light is found by its root path on every access.
        get
        {
            return GameObject.Find("/Directional light").light.shadows == LightShadows.Hard;
        }
        set
        {
            GameObject.Find("/Directional light").light.shadows = value ? LightShadows.Hard : LightShadows.None;
        }
    }
    /// <summary>
    /// AudioListener.volume is global, so this scales every sound in the game.
    /// </summary>
    float Volume
    {
        get
        {
            return AudioListener.volume;
        }
        set
        {
            AudioListener.volume = value;
        }
    }

    /// <summary>
    /// The keys match those read in Load; "reso" stores the dropdown position, not the width and
    /// height.
    /// </summary>
    void Save()
    {
        // save opitons
        var be = BE.New("setting");
        be.A("reso", resolutionDropdown.SelectedIndex);
        be.A("fullscreen", FullScreen);
        be.A("bloom", Bloom);
        be.A("colorcorrection", ColorCorrection);
        be.A("shadow", Shadow);
        be.A("volume", Volume);
        CommonUtility.RemoteFileWrite("setting.bytes", be.SaveBytes());
    }

    /// <summary>
    /// Escape goes through Close, so it also saves and leaves for the world map.
    /// </summary>
    public bool OnEscape()
    {
        Close();
        return true;
    }

    public void OnEscapeTo()
    {
        
    }
    public override void Open()
    {
        base.Open();
        TouchManager.popUI = this;
    }
    public override void Close()
    {
        base.Close();
        // The save is forced before the level load so that pending changes are written before this
        // panel goes away.
        saveTask.ForceSave();
        TouchManager.popUI = null;
        Application.LoadLevel("worldmap");
    }
    void Update()
    {
        // Closes only when the control under the mouse is the panel's own dfControl, so a click on
        // the panel's background closes it, while clicks on its child controls do not.
        if (TouchManager.Instance.boolClick && GetComponent<dfControl>() == dfInputManager.ControlUnderMouse)
        {
            Close();
        }
    }
}
