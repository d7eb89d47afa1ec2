/*
 * Gameplay HUD whose Open turns on the physics and battle managers and then runs onFight, if set;
 * Close turns both managers off again.
 */
using System;
using UnityEngine;


public class GameUI : Panel {
    public static GameUI Instance { get; private set; }

    public Action onFight;

	// Use this for initialization
	void Start () {
        Instance = this;
	}

    public override void Open()
    {
        base.Open();
        SPhyxManager.Instance.enabled = true;
        BattleManager.Instance.enabled = true;
        if (onFight != null)
        {
            onFight();
        }
    }

    public override void Close()
    {
        base.Close();
        SPhyxManager.Instance.enabled = false;
        BattleManager.Instance.enabled = false;
    }
}
