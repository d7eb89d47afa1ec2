/*
 * Drives one skill button. Energy refills by one unit per second of fixed time, up to maxEnergy,
 * and a click or the button's key spends all of it to cast the device's super on the controlled
 * ship. While casting, refilling stops, the tween plays and clicks are ignored until superTimeLen
 * seconds pass. FixedUpdate then stops the tween and resets the color to white.
 */
using UnityEngine;

public class SkillButton : MonoBehaviour
{
    public dfControl ui;
    public dfSprite sprite;
    public dfRadialSprite radial;
    public dfLabel keyLabel;
    public SkillUI skillUI;
    public dfTweenColor32 tween;
    
    public float maxEnergy;
    float energy = 0;
    public KeyCode keycode;
    Device mDevice;

    public Device device
    {
        get
        {
            return mDevice;
        }
        set
        {
            mDevice = value;
            radial.SpriteName = sprite.SpriteName = value.atlasName;
        }
    }

    float goldVisibleTimer;


    // Use this for initialization
    void Start()
    {
        ui.Click += (obj, e) => ClickButton();
    }

    float superTimer;
    bool boolCasting;
    void ClickButton()
    {
        if (boolCasting)
        {
            return;
        }
        if (energy >= maxEnergy)
        {
            energy = 0;
            Cast();
        }
    }

    void Cast()
    {
        // Example: with superTimeLen 3 and a cast at time 10, the cast ends at the first fixed
        // step after time 13.
        superTimer = Time.time + device.superTimeLen;
        boolCasting = true;
        tween.Play();
        var controlShip = BattleManager.Instance.controlShip;
        controlShip.Super(device.typeIndex);
        PvPGame.Instance.OnSuper(controlShip, device.typeIndex);
    }

    void FixedUpdate()
    {
        if (boolCasting)
        {
            if (Time.time > superTimer)
            {
                tween.Stop();
                boolCasting = false;
                ui.Color = Color.white;
            }
        }
        else
        {
            energy = Mathf.Min(energy + Time.fixedDeltaTime, maxEnergy);
            radial.FillAmount = energy / maxEnergy;
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(keycode))
        {
            // The hotkey is ignored while a TalkPanel box is visible, so typing digits there does
            // not fire skills.
            if (TalkPanel.Instance == null || !TalkPanel.Instance.box.IsVisible)
            {
                ClickButton();
            }
        }
    }
}
