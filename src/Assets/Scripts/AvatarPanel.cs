/*
 * Lets the player paint a 32×32 avatar pixel by pixel, using colours picked from a palette. The
 * avatar starts from the synced PNG if there is one, and from the Steam small avatar otherwise.
 * Awake registers a sync task for the file and an auto-save task whose callback encodes the
 * texture to PNG. Start must run after Awake because it reads the sync file. While the pointer is
 * held over the big sprite, FixedUpdate paints and marks the save task dirty. Close then forces a
 * save and sends the PNG bytes over the network as "editAvatar".
 */
using UnityEngine;
using System.IO;
using Lidgren.Network;
using Steamworks;


public class AvatarPanel : Panel, EscapeHandler {
    public static AvatarPanel Instance { get; private set; }

    public dfControl resetButton;
    public dfTextureSprite palette;

    public dfTextureSprite bigSprite;
    public dfTextureSprite headSprite;

    const int texSize = 32;
    public Texture2D tex { get; private set; }
    SyncManager.Task syncTask;
    AutoSaver.Task saveTask = null;
    Color focusColor = Color.black;

    /// <summary>
    /// Returns null while the sync task has no local file yet.
    /// </summary>
    public byte[] GetFileBytes()
    {
        if (syncTask.GetFile() == null)
        {
            return null;
        }
        return File.ReadAllBytes(syncTask.GetFile());
    }

    void Awake()
    {
        Instance = this;
        syncTask = SyncManager.Instance.AddTask("Avatar", OnDownload, "png");
        saveTask = AutoSaver.Instance.CreateTask(Save);
    }

    // Use this for initialization
    void Start ()
    {
	    // Point filtering and clamping keep each painted pixel a sharp square when the small
	    // texture is shown enlarged.
	    tex = new Texture2D(texSize, texSize, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Point;
        string file = syncTask.GetFile();
        if (file != null)
        {
            tex.LoadImage(File.ReadAllBytes(file));
        }
        else
        {
            LoadSteamAvatar();
        }
	    headSprite.Texture = tex;
        bigSprite.Texture = tex;
        palette.MouseDown += delegate(dfControl control, dfMouseEventArgs e)
        {
            // The UV is scaled by the palette texture's own size, so UV (0.5, 0.25) on a 256×64
            // palette reads pixel (128, 16).
            Vector2 uv = GetUV(palette);
            Texture2D paletteTex = palette.Texture as Texture2D;
            focusColor =
                paletteTex.GetPixel((int)( uv.x * palette.Texture.width),
                             (int) (uv.y * palette.Texture.height));
        };
        resetButton.Click += delegate { LoadSteamAvatar(); };
    }

    void LoadSteamAvatar()
    {
        int id = SteamFriends.GetSmallFriendAvatar(SteamUser.GetSteamID());
        // Four RGBA bytes per pixel: 32 × 32 × 4 = 4096 bytes.
        uint size = texSize * texSize * 4; 
        byte[] buff = new byte[size];
        SteamUtils.GetImageRGBA(id, buff, (int)size);
        for (int x = 0; x < texSize; ++x)
        {
            for (int y = 0; y < texSize; ++y)
            {
                // Steam rows run top to bottom while Texture2D rows run bottom to top, so row y is
                // written at texSize - y - 1; pixel (2, 1) reads from index 136 and lands on row
                // 30.
                int index = (y * texSize * 4) + (x * 4);
                Color c = new Color(buff[index] / 255.0f, buff[index + 1] / 255.0f, buff[index + 2] / 255.0f, buff[index + 3] / 255.0f);
                tex.SetPixel(x, texSize - y - 1, c);
            }
        }
        tex.Apply();
        saveTask.boolDirty = true;
        saveTask.ForceSave();
    }

    public bool OnEscape()
    {
        Close();
        return false;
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
        if (saveTask.boolDirty)
        {
            saveTask.ForceSave();
            Net.TrySend(BE.New("editAvatar", GetFileBytes()), NetDeliveryMethod.ReliableOrdered);
        }
        TouchManager.popUI = null;
    }

    /// <summary>
    /// Replaces the texture contents with a PNG fetched by the sync task.
    /// </summary>
    void OnDownload(string filename)
    {
        tex.LoadImage(File.ReadAllBytes(filename));
    }

    /// <summary>
    /// Converts the touch position to a 0..1 UV inside the sprite, offset by the parent's and the
    /// sprite's relative positions and flipped in y; a point 16 right and 48 down in a 64×64 sprite
    /// gives (0.25, 0.25).
    /// </summary>
    Vector2 GetUV(dfTextureSprite ui)
    {
        Vector2 localPos = ui.GetManager().ScreenToGui(TouchManager.Instance.currentPos);
        Vector2 relative = localPos -
                           new Vector2(ui.Parent.RelativePosition.x + ui.RelativePosition.x,
                                       ui.Parent.RelativePosition.y + ui.RelativePosition.y);
        return new Vector2(relative.x / ui.Size.x, 1 - (relative.y / ui.Size.y));
    }

    void FixedUpdate()
    {
        if (dfInputManager.ControlUnderMouse == bigSprite && TouchManager.Instance.boolHold)
        {
            Vector2 uv = GetUV(bigSprite);
            // Scaling the UV by texSize picks the texel; a pixel is set and uploaded on every
            // fixed step the hold lasts.
            tex.SetPixel((int)(uv.x * texSize), (int)(uv.y * texSize), focusColor);
            tex.Apply();
            saveTask.boolDirty = true;
        }
    }

    void Save()
    {
        syncTask.Save(tex.EncodeToPNG());
    }
}
