/*
 * Keeps the player's mails, loading them at Start from mail.be in the data path and saving them
 * back there. Each mail keeps the BE node it came from, and Save writes those nodes rather than
 * building new ones. Open clears the scroll panel and rebuilds one button per mail, newest first,
 * and hands each click to the mail itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MailPanel : Panel, EscapeHandler
{
    public static MailPanel Instance { get; private set; }

    List<MailBase> mails = new List<MailBase>();

    public GameObject mailButtonPrefab;
    public dfControl scrollPanel;

    // Use this for initialization
    void Start()
    {
        Instance = this;
        filename = CommonPrefab.dataPath + "/mail.be";
        if (File.Exists(filename))
        {
            Load(BE.Load(filename));
        }
    }

    public void Load(BE be)
    {
        // Child nodes named "war" become war reports and "t" become text mails; each one asks
        // IslandPlayerManager for the sender so its avatar can arrive later.
        int num = be.GetSonNum();
        for (int i = 0; i < num; ++i)
        {
            string name = be.GetSon(i).NodeName;
            MailBase mail = null;
            if (name == "war")
            {
                int invader = 0;
                be.ReadSon("invader", ref invader);

                long time = 0;
                be.ReadSon("time", ref time);
                Vector2Int pos = new Vector2Int();
                be.ReadSon("pos", ref pos);

                int winner = 0;
                be.ReadSon("winner", ref winner);
                IslandPlayerManager.Instance.Request(invader);
                // Times are stored as DateTime binary values and shown in local time.
                mail = new MailWarReport(invader, winner, pos, DateTime.FromBinary(time).ToLocalTime());
            }
            else if (name == "t")
            {
                string text;
                be.Read(out text);
                long time = 0;
                be.ReadSon("time", ref time);
                int from = 0;
                be.ReadSon("from", ref from);
                IslandPlayerManager.Instance.Request(from);
                mail = new TextMail(from, text, DateTime.FromBinary(time).ToLocalTime());
            }
            // The node is captured from the BE focus, and ToParent returns to the parent before
            // the next child is read.
            mail.beNode = be.focus;
            Add(mail);
            be.ToParent();
        }
    }

    string filename = null;
    public void Save()
    {
        BE be = BE.New("mails");
        mails.Sort((x, y) => x.time.CompareTo(y.time)); // Open sorts the list newest first: the tail kept must be the newest
        // Only the 40 newest mails are written; with 45 mails, start is 5 and indices 5 to 44 are
        // saved.
        int itemNum = 40;
        int start = 0;
        if (mails.Count > itemNum)
        {
            start = mails.Count - itemNum;
        }
        for (int i = start; i < mails.Count; ++i)
        {
            be.AddForiegnNode(mails[i].beNode);
        }
        be.Save(filename);
        // Saving also lights the new-mail icon, which Open hides again.
        IslandWorldPanel.Instance.newMailIcon.IsVisible = true;
    }

    dfControl Add(int from, string title, string text, string sprite, int zOrder)
    {
        dfControl d = scrollPanel.AddPrefab(mailButtonPrefab);
        (d as dfSlicedSprite).SpriteName = sprite;
        d.transform.Find("title").GetComponent<dfLabel>().Text = title;
        d.transform.Find("text").GetComponent<dfLabel>().Text = text;
        IslandPlayer p = IslandPlayerManager.Instance.Get(from);
        // The avatar hook is attached only if IslandPlayerManager already knows the sender.
        if (p != null)
        {
            p.AddAvatarListener(m =>
                d.transform.Find("avatar").GetComponent<dfTextureSprite>().Texture = m.mainTexture
                );
        }
        d.ZOrder = zOrder;
        return d;
    }

    public void Add(MailBase m)
    {
        mails.Add(m);
    }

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
        foreach (Transform item in scrollPanel.transform)
        {
            Destroy(item.gameObject);
        }
        mails.Sort((x, y) => y.time.CompareTo(x.time));
        for (int i = 0; i < mails.Count; ++i)
        {
            MailBase m = mails[i];

            // The index doubles as the ZOrder, so buttons stack in the sorted order; m is a
            // per-iteration local, so each button calls its own mail.
            Add(m.from, m.Title, m.Text, m.SpriteIcon, i).Click +=
                delegate { m.OnClick(); };
        }
        IslandWorldPanel.Instance.newMailIcon.IsVisible = false;
    }

    public override void Close()
    {
        base.Close();
        TouchManager.popUI = null;
    }

    void Update()
    {
        // A click on the panel's own background, not on a mail button, closes it.
        if (TouchManager.Instance.boolClick && GetComponent<dfControl>() == dfInputManager.ControlUnderMouse)
        {
            Close();
        }
    }
}
