/*
 * A leaderboard variant for the local kingdom. RefreshKing puts the first entry's king nickname
 * into the title, leaving the title unchanged when there are no entries and the name blank when
 * the king is unknown.
 */
using UnityEngine;

public class KingdomPanel : LeaderBoard
{
    public static KingdomPanel Instance
    {
        get;
        private set;
    }
    public dfLabel title;
    public dfControl betrayButton;
    public void RefreshKing()
    {
        if (infors.Count > 0)
        {
            IslandPlayer king = IslandPlayerManager.Instance.Get(infors[0].king);
            title.Text = Translator.Instance.Translate("kingdomof") + (king != null ? king.nickname : string.Empty) + Translator.Instance.Translate("kingdomofend");
        }
    }
    // Use this for initialization
    void Start ()
    {
        Instance = this;
        betrayButton.Tooltip += " -10[sprite UI_main_oil]";
        betrayButton.Click += (x, y) =>
        {
            PopPanel.Show(Translator.Instance.Translate("betray"),
            () =>
            {
                Net.TrySend(BE.New("betrayKingdom"), Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
                this.Close();
            });
        };
    }

    public override void Open()
    {
        base.Open();
        // The king, whose player ID equals the kingdom ID, gets no betray button.
        betrayButton.IsVisible= Account.Instance.playerID != Account.Instance.kingID;
    }
}
