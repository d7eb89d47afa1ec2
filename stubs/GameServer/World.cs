// Stand-in for the game's own server (not available): the island world in memory (players, islands, armies, island maps, mails, avatars) and the answer to each message the game sends.
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;

// world time: the wall clock, run Speed times faster when the setting GAME_SERVER_SPEED asks (tests of growth and caps)
static class Clock
{
    static readonly DateTime start = DateTime.UtcNow;
    public static double Speed = 1;
    public static DateTime Now { get { return start + TimeSpan.FromTicks((long)((DateTime.UtcNow - start).Ticks * Speed)); } }
}

class Player
{
    public int id, king, islandNum;
    public string nickname;
    public byte[] avatar = new byte[0];
    public List<KeyValuePair<string, byte[]>> ships = new List<KeyValuePair<string, byte[]>>();
    public List<BE> mails = new List<BE>(); // not yet delivered
    public Vector2Int? attacking;           // the island its army was sent against, until the war report
    // the bank: a new account's capacities are the ones Account.CreateDefaultFile gives
    public int gold = 1000, diamond = 50, batteryNum, shipCapacity = 1200, homeCapacity = 20000;

    // army points grow by islandShipPtsAddRate per island per second (at least one island's worth), oil by
    // twice its capacity a day, both capped, as ArmyBase computes them on the client
    int ptsBase;
    DateTime ptsTime = Clock.Now;
    float oilBase = ArmyBase.maxBattery;
    DateTime oilTime = Clock.Now;

    public int Pts
    {
        get
        {
            double grown = (Clock.Now - ptsTime).TotalSeconds * GSet.islandShipPtsAddRate * Math.Max(1, islandNum);
            return (int)Math.Min(ArmyBase.GetPtsCapacity(), ptsBase + grown);
        }
        set { ptsBase = Math.Clamp(value, 0, ArmyBase.GetPtsCapacity()); ptsTime = Clock.Now; }
    }

    public float Oil
    {
        get { return (float)Math.Min(ArmyBase.maxBattery, oilBase + (Clock.Now - oilTime).TotalSeconds * ArmyBase.maxBattery * 2 / 86400); }
        set { oilBase = Math.Clamp(value, 0, ArmyBase.maxBattery); oilTime = Clock.Now; }
    }
}

class Island
{
    public Vector2Int pos;
    public string name;
    public int owner;
    public List<int> army = new List<int>(); // the players whose army stands here
    public byte[] map;                       // compressed, as saveIslandMap sends it
    float cpBase;
    DateTime cpTime = Clock.Now;

    // set to the maximum when the island is taken, then falls by 0.5 a second (IslandBase's decay)
    public float CapturePoint
    {
        get { return (float)Math.Max(0, cpBase - (Clock.Now - cpTime).TotalSeconds * 0.5); }
        set { cpBase = Math.Min(value, GSet.capturePointMax); cpTime = Clock.Now; }
    }
}

class World
{
    const int Size = 10;          // the world grid: IslandWorldPanel.numX columns, as many rows
    const int ArmyMax = 5;        // ships in an army: IslandPlayMode.maxShipNum
    const int ShipMinPts = 600;   // the least a ship costs in IslandPlayMode
    const int SurrenderOil = 5, BetrayOil = 10; // what the surrender and betray buttons' tooltips say
    const int NameMax = 14;

    // IslandWorldPanel.IsNear: the six neighbours of a hex, by the parity of its column
    static readonly Vector2Int[] evenNear = { new Vector2Int(-1, 0), new Vector2Int(0, -1), new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(0, 1), new Vector2Int(-1, 1) };
    static readonly Vector2Int[] oddNear = { new Vector2Int(-1, -1), new Vector2Int(0, -1), new Vector2Int(1, -1), new Vector2Int(1, 0), new Vector2Int(0, 1), new Vector2Int(-1, 0) };

    // costType, costValue, awardType, awardValue, icon: the types are ShopPanel's sprite keys that the bank holds
    static readonly (string, int, string, int, string)[] shop = {
        ("diamondNum", 10, "goldNum", 1000, "shop_coins_01"),
        ("diamondNum", 50, "goldNum", 6000, "shop_coins_01"),
        ("goldNum", 500, "shipCapacity", 100, "shop_icon_kg02"),
        ("goldNum", 1000, "homeCubeCapacity", 2000, "shop_icon_kg01"),
    };

    class Client
    {
        public NetConnection conn;
        public Player player;
        public bool viewer;                        // has asked for the world map
        public List<BE> pending = new List<BE>();  // what came before register
    }

    readonly NetServer server;
    readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
    readonly List<Island> islands = new List<Island>();
    readonly List<Client> clients = new List<Client>();
    readonly Dictionary<string, Action<Client, Player, BE>> handlers;

    public World(NetServer server)
    {
        this.server = server;
        handlers = new Dictionary<string, Action<Client, Player, BE>> {
            { "register", Register }, { "editNickname", EditNickname }, { "editAvatar", EditAvatar }, { "getAvatar", GetAvatar },
            { "getWorld", GetWorld }, { "newIsland", NewIsland }, { "getIsland", GetIsland }, { "editIsland", EditIsland },
            { "saveIslandMap", SaveIslandMap }, { "setIslandName", SetIslandName }, { "getPlayersInfor", GetPlayersInfor },
            { "disscuss", Disscuss }, { "talkto", TalkTo }, { "addArmyShip", AddArmyShip }, { "removeArmyShip", RemoveArmyShip },
            { "moveArmy", MoveArmy }, { "reduceArmy", ReduceArmy }, { "warReport", WarReport }, { "getLeaderboard", GetLeaderboard },
            { "getKingdom", GetKingdom }, { "betrayKingdom", BetrayKingdom }, { "surrender", Surrender }, { "getShop", GetShop },
            { "buy", Buy }, { "syncMoney", SyncMoney },
        };
    }

    // ---- connections

    public void OnConnect(NetConnection conn)
    {
        var c = new Client { conn = conn };
        conn.Tag = c;
        clients.Add(c);
        Console.WriteLine("connected " + conn.RemoteEndPoint);
        Send(c, BE.New("getPlayerInfor"));
    }

    public void OnDisconnect(NetConnection conn)
    {
        var c = conn.Tag as Client;
        if (c == null || !clients.Remove(c)) return;
        Console.WriteLine("disconnected " + Who(c));
        BroadcastOnline();
    }

    public void Handle(NetConnection conn, BE be)
    {
        var c = (Client)conn.Tag;
        string name = be.NodeName;
        Console.WriteLine("<- " + name + " from " + Who(c));
        if (c.player == null && name != "register") { c.pending.Add(be); return; }
        Action<Client, Player, BE> h;
        if (!handlers.TryGetValue(name, out h)) { Send(c, BE.New("error", "unknown message " + name)); return; }
        try { h(c, c.player, be); }
        catch (Exception e) { Send(c, BE.New("error", name + ": " + e.Message)); }
    }

    static string Who(Client c) { return c.player != null ? c.player.nickname + "#" + c.player.id : "a new connection"; }

    void Send(Client c, BE be)
    {
        byte[] bytes = be.SaveBytes();
        NetOutgoingMessage om = server.CreateMessage();
        om.Write((byte)NetCommon.CustomMessageIDTypes.BE);
        om.Write((uint)bytes.Length);
        om.Write(bytes);
        server.SendMessage(om, c.conn, NetDeliveryMethod.ReliableOrdered);
        Console.WriteLine("-> " + be.NodeName + " to " + Who(c));
    }

    IEnumerable<Client> Online { get { return clients.Where(c => c.player != null); } }
    IEnumerable<Client> ClientsOf(Player p) { return clients.Where(c => c.player == p); }
    IEnumerable<Client> Viewers { get { return Online.Where(c => c.viewer); } }

    void SendTo(IEnumerable<Client> to, BE be) { foreach (var c in to.ToList()) Send(c, be); }
    void Pop(Client c, string key) { Send(c, BE.New("popmsg", key)); }
    void Say(Client c, string text) { Send(c, BE.New("message", text)); }

    void BroadcastOnline()
    {
        SendTo(Online, BE.New("worldState", Online.Select(c => c.player).Distinct().Count()));
    }

    // ---- the trees the game's handlers read

    // PlayerMsgHandler.ReadPlayer: the id as value; nickname, king, islandNum, armyPts, army (ship name: data), battery
    static BE PlayerTree(Player p)
    {
        BE be = BE.New("p", p.id).A("nickname", p.nickname).A("king", p.king).A("islandNum", p.islandNum).A("armyPts", p.Pts).A("army");
        foreach (var s in p.ships) be.A(s.Key, s.Value);
        return be.ToParent().A("battery", p.Oil);
    }

    BE PlayersInfor(IEnumerable<Player> list, string root = "playersInfor")
    {
        BE be = BE.New(root);
        foreach (Player p in list) be.A(PlayerTree(p));
        return be;
    }

    BE AllPlayers() { return PlayersInfor(players.Values); }

    // IslandMsgHandler.ReadIsland: name, pos, player, capturePoint, army (player ids)
    static BE IslandTree(BE be, Island i)
    {
        be.A("name", i.name).A("pos", i.pos).A("player", i.owner).A("capturePoint", i.CapturePoint).A("army");
        foreach (int id in i.army) be.A("p", id);
        return be.ToParent();
    }

    static BE Islands(IEnumerable<Island> list)
    {
        BE be = BE.New("Islands");
        foreach (Island i in list) IslandTree(be.A("island"), i).ToParent();
        return be;
    }

    static BE Bank(Player p)
    {
        return BE.New("bank").A("batteryNum", p.batteryNum).A("goldNum", p.gold).A("diamondNum", p.diamond)
            .A("shipCapacity", p.shipCapacity).A("homeCapacity", p.homeCapacity);
    }

    // changed islands go as Islands (adds or updates icons, never fails on a missing one), then every player
    // (refreshes the icons' colours and the selected island's panel, so every owner and king is known)
    void ShowWorld(params Island[] changed)
    {
        foreach (var c in Viewers.ToList())
        {
            if (changed.Length > 0) Send(c, Islands(changed));
            Send(c, AllPlayers());
        }
    }

    void ShowPlayers() { SendTo(Online, AllPlayers()); }

    // ---- world rules

    Island Find(Vector2Int pos) { return islands.FirstOrDefault(i => i.pos == pos); }
    Island ArmyIsland(Player p) { return islands.FirstOrDefault(i => i.army.Contains(p.id)); }
    int KingOf(int playerID) { return players[playerID].king; }

    static IEnumerable<Vector2Int> Near(Vector2Int h)
    {
        foreach (var d in h.x % 2 == 0 ? evenNear : oddNear)
        {
            var n = h + d;
            if (n.x >= 0 && n.z >= 0 && n.x < Size && n.z < Size) yield return n;
        }
    }

    // the first free hex next to the player's kingdom, else next to any island; the corner of an empty world
    Vector2Int? FreeHex(Player p)
    {
        if (islands.Count == 0) return new Vector2Int(0, 0);
        Vector2Int? any = null;
        for (int z = 0; z < Size; z++)
            for (int x = 0; x < Size; x++)
            {
                var h = new Vector2Int(x, z);
                if (Find(h) != null) continue;
                foreach (var n in Near(h))
                {
                    Island i = Find(n);
                    if (i == null) continue;
                    if (KingOf(i.owner) == p.king) return h;
                    if (any == null) any = h;
                }
            }
        return any;
    }

    void SetOwner(Island island, Player to)
    {
        Player from = players[island.owner];
        from.Pts = from.Pts; // settle the points grown at the old rate before the island count changes
        to.Pts = to.Pts;
        from.islandNum--;
        to.islandNum++;
        island.owner = to.id;
    }

    static bool ValidName(string name) { return !string.IsNullOrWhiteSpace(name) && name.Trim().Length <= NameMax; }

    // the id Steam gives this persona: the game's playerID is its Steam account id, which a real server learns from
    // Steam; this one maps the name as the Steam stand-in (stubs/Steamworks, Local.AccountOf) does
    static int SteamAccount(string name)
    {
        uint h = 2166136261;
        foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name)) h = (h ^ b) * 16777619;
        return (int)((h & 0x7FFFFFFF) | 1);
    }

    void Mail(Player to, BE entry)
    {
        to.mails.Add(entry);
        DeliverMail(to);
    }

    void DeliverMail(Player p)
    {
        var to = ClientsOf(p).ToList();
        if (to.Count == 0 || p.mails.Count == 0) return;
        BE be = BE.New("mail");
        foreach (BE m in p.mails) be.A(m);
        p.mails.Clear();
        SendTo(to, AllPlayers()); // the senders' names and avatars
        SendTo(to, be);
    }

    static BE TextMail(Player from, string text)
    {
        return BE.New("t", text).A("time", DateTime.UtcNow.ToBinary()).A("from", from.id);
    }

    // a king leaving his kingdom hands it to the member with the most islands
    void LeaveKingdom(Player p)
    {
        if (p.king != p.id) return;
        var members = players.Values.Where(m => m.king == p.id && m != p).ToList();
        if (members.Count == 0) return;
        Player heir = members.OrderByDescending(m => m.islandNum).First();
        foreach (Player m in members)
        {
            m.king = heir.id;
            Mail(m, TextMail(heir, "@newking_message"));
        }
    }

    // ---- account

    void Register(Client c, Player _, BE be)
    {
        string nick = null;
        be.Read(out nick);
        be.ReadSon("nickname", ref nick);
        if (nick != "" && string.IsNullOrWhiteSpace(nick)) { Pop(c, "invalidname"); return; } // "": no Steam name yet, editNickname gives it; Steam sets no length
        int id = SteamAccount(nick);
        Player p;
        // the register panel, on a connection that has a player: a name another player holds stays theirs, as editNickname says
        if (c.player != null && players.Values.Any(o => o != c.player && (o.id == id || o.nickname == nick.Trim()))) { Pop(c, "nicknameexists"); return; }
        if (!players.TryGetValue(id, out p))
        {
            p = new Player { id = id, king = id, nickname = nick.Trim() };
            players[id] = p;
        }
        byte[] avatar = null;
        if (be.ReadSon("avatar", ref avatar) && avatar != null) p.avatar = avatar;
        c.player = p;
        Send(c, PlayersInfor(new[] { p }));
        Send(c, Bank(p));
        DeliverMail(p);
        BroadcastOnline();
        var pending = c.pending;
        c.pending = new List<BE>();
        foreach (BE m in pending) Handle(c.conn, m);
    }

    void EditNickname(Client c, Player p, BE be)
    {
        string name;
        be.Read(out name);
        if (!ValidName(name)) { Pop(c, "invalidname"); return; }
        name = name.Trim();
        if (players.Values.Any(o => o != p && o.nickname == name)) { Pop(c, "nicknameexists"); return; }
        p.nickname = name;
        Send(c, PlayersInfor(new[] { p }));
        ShowWorld();
    }

    void EditAvatar(Client c, Player p, BE be)
    {
        byte[] avatar;
        be.Read(out avatar);
        p.avatar = avatar ?? new byte[0];
        Say(c, "avatar saved (" + p.avatar.Length + " bytes)");
    }

    void GetAvatar(Client c, Player p, BE be)
    {
        int id;
        be.Read(out id);
        Player o;
        if (!players.TryGetValue(id, out o)) { Pop(c, "playernotfound"); return; }
        Send(c, BE.New("avatar", o.avatar).A("playerID", o.id));
    }

    void GetPlayersInfor(Client c, Player p, BE be)
    {
        var list = new List<Player>();
        for (int i = 0, n = be.GetSonNum(); i < n; i++)
        {
            int id;
            be.GetSon(i).Read(out id);
            be.ToParent();
            Player o;
            if (players.TryGetValue(id, out o) && !list.Contains(o)) list.Add(o);
        }
        Send(c, PlayersInfor(list));
    }

    void SyncMoney(Client c, Player p, BE be)
    {
        be.ReadSon("battery", ref p.batteryNum);
        be.ReadSon("gold", ref p.gold);
        p.batteryNum = Math.Max(0, p.batteryNum);
        p.gold = Math.Max(0, p.gold);
        Send(c, Bank(p));
    }

    void GetShop(Client c, Player p, BE be)
    {
        BE s = BE.New("shop");
        foreach (var (cost, costValue, award, awardValue, icon) in shop)
            s.A("item").A("costType", cost).A("costValue", costValue).A("awardType", award).A("awardValue", awardValue).A("icon", icon).ToParent();
        Send(c, s);
    }

    static ref int BankField(Player p, string type)
    {
        switch (type)
        {
            case "goldNum": return ref p.gold;
            case "diamondNum": return ref p.diamond;
            case "shipCapacity": return ref p.shipCapacity;
            case "homeCubeCapacity": return ref p.homeCapacity;
            default: throw new ArgumentException("no bank field " + type);
        }
    }

    void Buy(Client c, Player p, BE be)
    {
        int index = -1;
        be.ReadSon("index", ref index);
        if (index < 0 || index >= shop.Length) { Send(c, BE.New("error", "no shop item " + index)); return; }
        var (cost, costValue, award, awardValue, _) = shop[index];
        ref int money = ref BankField(p, cost);
        if (money < costValue) { Pop(c, "notenoughgold"); return; }
        money -= costValue;
        BankField(p, award) += awardValue;
        Send(c, Bank(p));
        Pop(c, "buysuccess");
    }

    // ---- world map and islands

    void GetWorld(Client c, Player p, BE be)
    {
        c.viewer = true;
        Send(c, BE.New("worldState", Online.Select(o => o.player).Distinct().Count()));
        Send(c, AllPlayers());
        Send(c, Islands(islands));
    }

    void NewIsland(Client c, Player p, BE be)
    {
        if (p.islandNum > 0) { Pop(c, "alreadyhaveisland"); return; }
        Vector2Int? pos = FreeHex(p);
        if (pos == null) { Pop(c, "noroomfornewisland"); return; }
        var island = new Island { pos = pos.Value, name = p.nickname, owner = p.id };
        p.Pts = p.Pts;
        p.islandNum++;
        islands.Add(island);
        Island from = ArmyIsland(p);
        if (from == null) island.army.Add(p.id);
        ShowWorld(island);
    }

    // the island at the message's value (or its "pos" child); pops islandnotfound when there is none
    Island IslandAt(Client c, BE be, bool posChild = false)
    {
        Vector2Int pos = new Vector2Int();
        if (posChild) be.ReadSon("pos", ref pos);
        else be.Read(out pos);
        Island i = Find(pos);
        if (i == null) Pop(c, "islandnotfound");
        return i;
    }

    Island OwnIsland(Client c, Player p, BE be, bool posChild = false)
    {
        Island i = IslandAt(c, be, posChild);
        if (i != null && i.owner != p.id) { Pop(c, "notyourisland"); return null; }
        return i;
    }

    void GetIsland(Client c, Player p, BE be)
    {
        Island i = IslandAt(c, be);
        if (i == null) return;
        Send(c, AllPlayers());
        Send(c, IslandTree(BE.New("islandinfor"), i));
    }

    void EditIsland(Client c, Player p, BE be)
    {
        Island i = OwnIsland(c, p, be);
        if (i == null) return;
        BE e = BE.New("editIsland", i.pos);
        if (i.map != null) e.A("data", i.map);
        Send(c, e);
    }

    void SaveIslandMap(Client c, Player p, BE be)
    {
        Island i = OwnIsland(c, p, be);
        if (i == null) return;
        be.ReadSon("data", ref i.map);
        Say(c, "island map saved at " + i.pos + " (" + (i.map == null ? 0 : i.map.Length) + " bytes)");
    }

    void SetIslandName(Client c, Player p, BE be)
    {
        string name;
        be.Read(out name);
        if (!ValidName(name)) { Pop(c, "invalidname"); return; }
        Island i = OwnIsland(c, p, be, true);
        if (i == null) return;
        i.name = name.Trim();
        ShowWorld(i);
    }

    // ---- talk

    void Disscuss(Client c, Player p, BE be)
    {
        string text;
        be.Read(out text);
        SendTo(Online.Where(o => o != c), BE.New("disscuss", text)); // the sender shows its own line already
    }

    void TalkTo(Client c, Player p, BE be)
    {
        string text;
        be.Read(out text);
        int to = 0;
        be.ReadSon("to", ref to);
        Player o;
        if (!players.TryGetValue(to, out o)) { Pop(c, "playernotfound"); return; }
        Mail(o, TextMail(p, text));
        Say(c, "mail sent to " + o.nickname);
    }

    // ---- army and war

    void AddArmyShip(Client c, Player p, BE be)
    {
        byte[] data = null;
        string name = null;
        be.ReadSon("shipdata", ref data);
        be.ReadSon("shipname", ref name);
        if (data == null || string.IsNullOrEmpty(name)) { Send(c, BE.New("error", "addArmyShip without shipdata or shipname")); return; }
        if (p.ships.Count >= ArmyMax) { Pop(c, "armyfull"); return; }
        p.ships.Add(new KeyValuePair<string, byte[]>(name, data));
        SendTo(ClientsOf(p), PlayersInfor(new[] { p }));
    }

    void RemoveArmyShip(Client c, Player p, BE be)
    {
        int index;
        be.Read(out index);
        if (index < 0 || index >= p.ships.Count) { Pop(c, "noarmy"); return; }
        p.ships.RemoveAt(index);
        SendTo(ClientsOf(p), PlayersInfor(new[] { p }));
    }

    // to an island of one's kingdom the army moves; to another kingdom's it attacks: the island and its map go back
    void MoveArmy(Client c, Player p, BE be)
    {
        Island from = ArmyIsland(p);
        if (from == null) { Pop(c, "noarmy"); return; }
        Island to = IslandAt(c, be);
        if (to == null || to == from) return;
        if (!Near(from.pos).Contains(to.pos)) { Pop(c, "notneighbour"); return; }
        if (KingOf(to.owner) == p.king)
        {
            from.army.Remove(p.id);
            to.army.Add(p.id);
            ShowWorld(from, to);
            return;
        }
        if (p.ships.Count == 0) { Pop(c, "noarmy"); return; }
        if (p.Pts < ShipMinPts) { Pop(c, "notenougharmypts"); return; }
        p.attacking = to.pos;
        Send(c, AllPlayers()); // the defenders' ships and points
        BE a = IslandTree(BE.New("attackIsland"), to);
        if (to.map != null) a.A("data", to.map);
        Send(c, a);
    }

    void ReduceArmy(Client c, Player p, BE be)
    {
        int id, pts = 0;
        be.Read(out id);
        be.ReadSon("pts", ref pts);
        Player o;
        if (!players.TryGetValue(id, out o)) { Pop(c, "playernotfound"); return; }
        o.Pts = o.Pts - pts;
        SendTo(ClientsOf(o).Append(c).Distinct(), PlayersInfor(new[] { o }));
    }

    // winner 0: the invader won and takes the island (its army moves in, other kingdoms' armies go home)
    void WarReport(Client c, Player p, BE be)
    {
        Vector2Int pos;
        be.Read(out pos);
        int winner = 1;
        be.ReadSon("winner", ref winner);
        Island island = Find(pos);
        if (island == null || p.attacking != pos) { Say(c, "no attack of yours on " + pos); return; }
        p.attacking = null;
        Player defender = players[island.owner];
        bool won = winner == 0 && defender.king != p.king;
        var changed = new List<Island> { island };
        if (won)
        {
            SetOwner(island, p);
            island.CapturePoint = GSet.capturePointMax;
            foreach (int id in island.army.Where(id => KingOf(id) != p.king).ToList())
            {
                island.army.Remove(id);
                Island home = islands.FirstOrDefault(i => i.owner == id);
                if (home != null) { home.army.Add(id); changed.Add(home); }
            }
            Island from = ArmyIsland(p);
            if (from != null) { from.army.Remove(p.id); changed.Add(from); }
            island.army.Add(p.id);
        }
        BE report = BE.New("war").A("invader", p.id).A("time", DateTime.UtcNow.ToBinary()).A("pos", pos).A("winner", won ? 0 : 1);
        Mail(p, report);
        if (defender != p) Mail(defender, report);
        ShowWorld(changed.Distinct().ToArray());
    }

    // ---- kingdoms

    void GetLeaderboard(Client c, Player p, BE be)
    {
        Send(c, PlayersInfor(players.Values.OrderByDescending(o => o.islandNum).ThenBy(o => o.nickname).Take(50), "leaderBoard"));
    }

    void GetKingdom(Client c, Player p, BE be)
    {
        var members = players.Values.Where(o => o.king == p.king).OrderBy(o => o.id == p.king ? 0 : 1).ThenByDescending(o => o.islandNum);
        Send(c, PlayersInfor(members, "kingdomMember"));
    }

    void BetrayKingdom(Client c, Player p, BE be)
    {
        if (p.king == p.id) { Pop(c, "kingcantbetray"); return; }
        if (p.Oil < BetrayOil) { Pop(c, "notenoughoil"); return; }
        p.Oil -= BetrayOil;
        Player king = players[p.king];
        p.king = p.id;
        Mail(king, TextMail(p, "@betray_message"));
        ShowPlayers();
    }

    void Surrender(Client c, Player p, BE be)
    {
        int kingID;
        be.Read(out kingID);
        Player king;
        if (!players.TryGetValue(kingID, out king)) { Pop(c, "playernotfound"); return; }
        king = players[king.king];
        if (p.king == king.id) { Pop(c, "alreadyinkingdom"); return; }
        if (p.Oil < SurrenderOil) { Pop(c, "notenoughoil"); return; }
        p.Oil -= SurrenderOil;
        LeaveKingdom(p);
        p.king = king.id;
        Mail(king, TextMail(p, "@surrender_message"));
        ShowPlayers();
    }
}
