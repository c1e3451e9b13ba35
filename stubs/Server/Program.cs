// The stand-in game server (part): the command line `--http <port> --game <port> [--ban <devicekey>] [--agreement] [--version <build>]`; stdin `drop|kill|logout <player>`, `deck <52 cards>`, `lag <ms>`.
using System;
using System.Linq;
using System.Threading;

namespace StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new StandInServer { Log = Console.WriteLine, BotKnocks = true };
            int httpPort = 0, gamePort = 0;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--http": httpPort = int.Parse(args[++i]); break;
                    case "--game": gamePort = int.Parse(args[++i]); break;
                    case "--ban": server.BannedDevices.Add(args[++i]); break;
                    case "--agreement": server.AskAgreement = true; break;
                    case "--version": server.Version = int.Parse(args[++i]); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return;
                }
            }
            server.Start(httpPort, gamePort);
            Console.WriteLine("api: http://" + StandInServer.Host + ":" + server.HttpPort + "/api/ (__api_url__ " + server.ApiUrl + ")");
            Console.WriteLine("game: " + StandInServer.Host + ":" + server.GamePort);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (word.Length == 53 && word[0] == "deck")
                {
                    lock (server.Sync) server.NextDeck = word.Skip(1).Select(int.Parse).ToList();
                    continue;
                }
                long player;
                if (word.Length != 2 || !long.TryParse(word[1], out player)) continue;
                switch (word[0])
                {
                    case "drop": server.Drop(player); break;
                    case "kill": server.Kill(player); break;
                    case "logout": server.Logout(player); break;
                    case "lag": server.Lag = (int)player; break;
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
