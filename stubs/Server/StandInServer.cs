// The stand-in game server (core): HTTP API and TCP game protocol on 127.0.0.1, its handler registries and state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using calrario.net;
using velleza;

namespace StandIn
{
    // An HTTP action: object Name(Player player, Dynamic args), the reply is sent as JSON, or as is when a string.
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ApiAttribute : Attribute
    {
        public readonly string Action;
        public ApiAttribute(string action) { Action = action; }
    }

    // A game packet handler: void Name(Client client, Dynamic msg). [Packet(0)] is the login packet;
    // [Packet(0, target)] a GET by target (a regex when it starts with ^); [Packet(1, t)] and [Packet(1, t, y)] updates.
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class PacketAttribute : Attribute
    {
        public readonly string Key;
        public PacketAttribute(int c) { Key = c.ToString(); }
        public PacketAttribute(int c, int t) { Key = c + "/" + t; }
        public PacketAttribute(int c, int t, string y) { Key = c + "/" + t + "/" + y; }
        public PacketAttribute(int c, string target) { Key = c + "/" + target; }
    }

    public partial class StandInServer
    {
        public const string Host = "127.0.0.1";

        public readonly object Sync = new object();
        public readonly Dictionary<string, Func<Player, Dynamic, object>> Actions = new Dictionary<string, Func<Player, Dynamic, object>>();
        public readonly Dictionary<string, Action<Client, Dynamic>> Packets = new Dictionary<string, Action<Client, Dynamic>>();
        public readonly List<KeyValuePair<Regex, Action<Client, Dynamic>>> GetPatterns = new List<KeyValuePair<Regex, Action<Client, Dynamic>>>();
        public readonly Dictionary<long, Player> Players = new Dictionary<long, Player>();
        public Action<string> Log;
        public int Lag;     // ms each game packet read waits before it is handled: a slow connection

        public int HttpPort { get; private set; }
        public int GamePort { get; private set; }
        public string ApiUrl { get { return "//" + Host + ":" + HttpPort; } }

        HttpListener http;
        TcpListener game;

        public StandInServer()
        {
            foreach (MethodInfo method in typeof(StandInServer).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (ApiAttribute api in method.GetCustomAttributes<ApiAttribute>())
                {
                    Actions[api.Action] = method.CreateDelegate<Func<Player, Dynamic, object>>(this);
                }
                foreach (PacketAttribute packet in method.GetCustomAttributes<PacketAttribute>())
                {
                    var handler = method.CreateDelegate<Action<Client, Dynamic>>(this);
                    if (packet.Key.StartsWith(GameNetwork.GET + "/^"))
                        GetPatterns.Add(new KeyValuePair<Regex, Action<Client, Dynamic>>(new Regex(packet.Key.Substring(2)), handler));
                    else
                        Packets[packet.Key] = handler;
                }
            }
        }

        public void Start(int httpPort = 0, int gamePort = 0)
        {
            for (int i = 0; i < Bots; i++) NewBot();
            game = new TcpListener(IPAddress.Loopback, gamePort);
            game.Start();
            GamePort = ((IPEndPoint)game.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();

            while (true)
            {
                HttpPort = httpPort != 0 ? httpPort : FreePort();
                http = new HttpListener();
                http.Prefixes.Add("http://" + Host + ":" + HttpPort + "/");
                try
                {
                    http.Start();
                    break;
                }
                catch (HttpListenerException) when (httpPort == 0)
                {
                }
            }
            Task.Run(Listen);
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        // days since 1970 (UTC)
        static long Today()
        {
            return Now() / 86400;
        }

        static Dynamic UpdatePacket(int t, string key, object value)
        {
            return new Dynamic { { "c", GameNetwork.UPDATE }, { "t", t }, { key, value } };
        }

        static Dynamic Success(bool success)
        {
            return new Dynamic { { "success", success } };
        }

        // HTTP: .../api/<action> under any path prefix; a prefix .../s/<session> names the player.

        async Task Listen()
        {
            while (http.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await http.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            int at = path.IndexOf("/api/", StringComparison.Ordinal);
            Func<Player, Dynamic, object> action = null;
            if (at >= 0)
            {
                Actions.TryGetValue(path.Substring(at + 5).Trim('/'), out action);
            }
            int status = action == null ? 404 : 200;
            object reply = null;
            if (action != null)
            {
                var args = new Dynamic();
                foreach (string key in context.Request.QueryString.AllKeys)
                {
                    if (key != null) args[key] = context.Request.QueryString[key];
                }
                lock (Sync)
                {
                    Log?.Invoke("http " + path + " " + Json.stringify(args));
                    try
                    {
                        reply = action(RequestPlayer(path.Substring(0, at), args), args);
                    }
                    catch (Exception e)
                    {
                        (Log ?? Console.Error.WriteLine)(e.ToString());
                        status = 500;
                    }
                }
            }
            byte[] body = Encoding.UTF8.GetBytes(reply as string ?? (reply == null ? "" : Json.stringify(reply)));
            context.Response.StatusCode = status;
            context.Response.ContentType = reply is string ? "text/plain; charset=utf-8" : "application/json";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        Player RequestPlayer(string prefix, Dynamic args)
        {
            string[] parts = prefix.Split('/');
            int s = Array.IndexOf(parts, "s");
            Player player;
            if (s >= 0 && s + 1 < parts.Length && Sessions.TryGetValue(parts[s + 1], out player))
            {
                return player;
            }
            return Players.GetValueOrDefault(args.ToLong("player"));
        }

        // TCP: one Client per connection; each frame it reads comes here.

        void Accept()
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = game.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                new Client(this, tcp).Start();
            }
        }

        internal void Receive(Client client, Dynamic msg)
        {
            lock (Sync)
            {
                Log?.Invoke("tcp " + (client.Player == null ? "-" : client.Player.Id.ToString()) + " " + Json.stringify(msg));
                try
                {
                    Handler(client, msg)?.Invoke(client, msg);
                }
                catch (Exception e)
                {
                    (Log ?? Console.Error.WriteLine)(e.ToString());
                }
            }
        }

        Action<Client, Dynamic> Handler(Client client, Dynamic msg)
        {
            int c = msg.ToInt("c");
            Action<Client, Dynamic> handler;
            if (client.Player == null)
            {
                return c == GameNetwork.GET ? Packets.GetValueOrDefault(c.ToString()) : null;
            }
            if (c == GameNetwork.GET)
            {
                string target = msg.ToString("target") ?? "";
                if (Packets.TryGetValue(c + "/" + target, out handler)) return handler;
                return GetPatterns.FirstOrDefault(p => p.Key.IsMatch(target)).Value;
            }
            if (c == GameNetwork.UPDATE && Packets.TryGetValue(c + "/" + msg.ToInt("t") + "/" + msg.ToString("y"), out handler))
            {
                return handler;
            }
            return Packets.GetValueOrDefault(c == GameNetwork.UPDATE ? c + "/" + msg.ToInt("t") : c.ToString());
        }

        internal void Closed(Client client)
        {
            lock (Sync)
            {
                Log?.Invoke("tcp " + (client.Player == null ? "-" : client.Player.Id.ToString()) + " closed");
                Player player = client.Player;
                if (player != null && player.Client == client)
                {
                    player.Client = null;
                    Offline(player);
                    SendLobbyTotals();
                }
            }
        }
    }
}
