// Stand-in for the game's own server (not available): the loop on 127.0.0.1 that reads the game's framed BE messages and hands them to World.
using System;
using Lidgren.Network;

static class Program
{
    static void Main(string[] args)
    {
        int port = 7427;
        if (args.Length > 0) port = int.Parse(args[0]);
        else if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out int p)) port = p;

        double speed;
        if (double.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_SPEED"), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out speed) && speed > 0) Clock.Speed = speed;

        var server = new NetServer(new NetPeerConfiguration("BlockShips") { Port = port });
        server.Start();
        Console.WriteLine("game server listening on 127.0.0.1:" + server.Port);
        var world = new World(server);
        while (true)
        {
            NetIncomingMessage im = server.WaitMessage(1000);
            if (im == null) continue;
            try
            {
                if (im.MessageType == NetIncomingMessageType.StatusChanged)
                {
                    var status = (NetConnectionStatus)im.ReadByte();
                    if (status == NetConnectionStatus.Connected) world.OnConnect(im.SenderConnection);
                    else if (status == NetConnectionStatus.Disconnected) world.OnDisconnect(im.SenderConnection);
                }
                else if (im.ReadByte() == (byte)NetCommon.CustomMessageIDTypes.BE)
                {
                    uint len = im.ReadUInt32();
                    world.Handle(im.SenderConnection, new BE(im.ReadBytes((int)len)));
                }
                else Console.WriteLine("ignored a message that is not a BE tree");
            }
            catch (Exception e) { Console.WriteLine("bad message: " + e.Message); }
        }
    }
}
