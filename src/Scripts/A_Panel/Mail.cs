/*
 * Models entries in the mail list. MailBase holds the node, time and sender, and returns null
 * title, text and icon by default; the subclasses build these from translations. TextMail turns
 * marker words into translated system messages with coloured icons and replies when clicked.
 * MailWarReport describes a battle at a grid position and does nothing when clicked.
 */
using UnityEngine;
using System;


public class MailBase
{
    public BE.Node beNode;
    public DateTime time;
    public int from;

    public virtual string Title
    {
        get
        {
            return null;
        }
    }
    public virtual string Text
    {
        get
        {
            return null;
        }
    }
    public virtual string SpriteIcon
    {
        get
        {
            return null;
        }
    }
	
    public virtual void OnClick()
    {
    }
}

public class TextMail : MailBase
{
    string word;
    public TextMail(int from, string word, DateTime time)
    {
        this.from = from;
        this.word = word;
        this.time = time;
    }
    public override string Title
    {
        get
        {
            return Translator.Instance.Translate("mail");
        }
    }

    /// <summary>
    /// Returns "wait..." until the sender's player record is loaded. Each of the three @-marker
    /// words is replaced by its translated message; any other word follows a colon. Example:
    /// nickname N and word "hi" give "N:hi" followed directly by the time text.
    /// </summary>
    public override string Text
    {
        get
        {
            var player = IslandPlayerManager.Instance.Get(from);
            if (player == null) return "wait...";
            string str = string.Empty;
            if(word== "@surrender_message")
            {
                str = Translator.Instance.Translate("surrender_message");
            }
            else if(word== "@betray_message")
            {
                str = Translator.Instance.Translate("betray_message");
            }
            else if(word== "@newking_message")
            {
                str = Translator.Instance.Translate("newking_message");
            }
            else
            str = ":"+word;
            return player.nickname + str + time.ToString();
        }
    }

    /// <summary>
    /// Green for surrender and new-king messages, red for betrayal, yellow for ordinary text.
    /// </summary>
    public override string SpriteIcon
    {
        get
        {
            if(word== "@surrender_message" )
            {
                return "label_style_02_green";
            }
            else if(word== "@betray_message")
            {
                return "label_style_02_red";
            }
            else if (word == "@newking_message")
            {
                return "label_style_02_green";
            }
            return "label_style_02_yellow";
        }
    }

    /// <summary>
    /// Leaves the mail panel and opens a text prompt whose entry is sent back to this mail's sender
    /// as a talkto message.
    /// </summary>
    public override void OnClick()
    {
        MailPanel.Instance.OnEscape();
        TextPanel.Instance.Show().onEnter = (str) =>
        {
            Net.TrySend(BE.New("talkto", str).A("to", from), Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
        };
    }
}

public class MailWarReport : MailBase
{
    int winner;
    Vector2Int pos;
    public MailWarReport(int playerID, int winner, Vector2Int pos, DateTime time)
    {
        this.from = playerID;
        this.pos = pos;
        this.time = time;
        this.winner = winner;
    }

    public override string Title
    {
        get
        {
            return Translator.Instance.Translate("war");
        }
    }

    /// <summary>
    /// The sender and island names stay empty when they are not loaded. The island is found only if
    /// the world panel has an icon at pos. Winner 0 uses the capture text; any other value uses the
    /// failed-capture text.
    /// </summary>
    public override string Text
    {
        get
        {
            var fromName = string.Empty;
            var islandName = string.Empty;
            var player = IslandPlayerManager.Instance.Get(from);
            var atkStr = Translator.Instance.Translate("captureuisland");
            var defStr = Translator.Instance.Translate("captureuislandfail");
            var posStr = Translator.Instance.Translate("location");
            if (player != null)
            {
                fromName = player.nickname;
            }
            var island = IslandWorldPanel.Instance.Get(pos);
            if (island != null)
            {
                islandName = island.name;
            }
            if (winner == 0)
            {
                return fromName + " " + atkStr + " " + islandName + " " + posStr + " " + pos + " " + time.ToString();
            }
            else
            {
                return fromName + " " + defStr + " " + islandName + " " + posStr + " " + pos + " " + time.ToString();
            }

        }
    }

    public override string SpriteIcon
    {
        get
        {
            // Winner 0 shows red; any other value shows green.
            if (winner == 0)
            {
                return "label_style_02_red";
            }
            else
                return "label_style_02_green";
        }
    }

    public override void OnClick()
    {

    }
}
