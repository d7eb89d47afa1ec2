/*
 * Wires the head button to the avatar panel and the nickname label to account changes. It then
 * loads the account and sets the nickname from the Steam persona name. Open points raycasting at
 * the main camera.
 */
using UnityEngine;
using Steamworks;
using Lidgren.Network;

public class HomeMenu : Panel
{
    public static HomeMenu Instance
    {
        get;
        private set;
    }
    public dfControl userNameButton;
    public dfControl headButton;
    public dfLabel nickNameLabel;
    void Awake()
    {
        Instance = this;
    }
    
    // Use this for initialization
    void Start () {
        headButton.Click += (param1, param2) =>
        {
            AvatarPanel.Instance.Open();
        };
        Account.Instance.onChangeNickName += (str) =>
        {
            nickNameLabel.Text = str;
        };
        Account.Instance.Load();
        // Assigned after Load, so the persona name replaces any nickname Load set.
        Account.Instance.nickname = SteamFriends.GetPersonaName();
	}
    public override void Open()
    {
        base.Open();
        RaycastManager.Instance.rayCastCamera = Camera.main;
        MapAnchor.Instance.ControlCamera();
    }
}
