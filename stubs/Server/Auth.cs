// The stand-in game server (part): login over HTTP (auth/mobile, the privacy agreement) and on the game connection.
using System;
using System.Collections.Generic;
using calrario.model;
using calrario.net;
using velleza;
using Velleza.Net;

namespace StandIn
{
    public partial class StandInServer
    {
        public readonly Dictionary<string, Player> DeviceKeys = new Dictionary<string, Player>();
        public readonly Dictionary<string, Player> FacebookUsers = new Dictionary<string, Player>();
        public readonly Dictionary<string, Player> Sessions = new Dictionary<string, Player>();
        public readonly HashSet<string> BannedDevices = new HashSet<string>();
        public long StartMoney = 10000;
        public int Version;             // the latest client build; 0 = the build the client says it is
        public bool AskAgreement;       // new players have yet to accept the privacy agreement
        public int RateFirstDayScore = 3;
        public int RateScore = 5;
        long nextPlayerId = 1;

        public Player NewPlayer(string name)
        {
            var player = new Player { Id = nextPlayerId++, Money = StartMoney, Registered = Now(), Agreed = !AskAgreement };
            player.Name = name + player.Id;
            Players[player.Id] = player;
            return player;
        }

        static Dynamic Refusal(int code, string msg)
        {
            return new Dynamic { { "success", false }, { "code", code }, { "msg", msg } };
        }

        [Api("auth/mobile")]
        object AuthMobile(Player session, Dynamic args)
        {
            LoginType type;
            Enum.TryParse(args.ToString("logintype"), true, out type);
            string device = args.ToString("devicekey");
            string storedDevice = args.ToString("sdevicekey");
            string token = args.ToString("fbtoken");
            string fbUser = token?.Split('.')[0];   // the Facebook user the token names
            Player player = null;
            if (type == LoginType.Facebook)
            {
                // a reconnect logs in again without a token, under the session's serviceHost
                if (!string.IsNullOrEmpty(token)) FacebookUsers.TryGetValue(fbUser, out player);
                else if ((player = session) == null) return Refusal((int)LoginError.InvalidFbToken, "no facebook token");
            }
            else if (type == LoginType.AppleSignIn)
            {
                return Refusal((int)LoginError.InvalidAppleLogin, "no apple sign-in here");
            }
            else if (!DeviceKeys.TryGetValue(device ?? "", out player) && storedDevice != null)
            {
                DeviceKeys.TryGetValue(storedDevice, out player);
            }
            if (BannedDevices.Contains(device ?? "") || BannedDevices.Contains(storedDevice ?? ""))
            {
                return Refusal((int)LoginError.Banned, "banned");
            }
            bool isNew = player == null;
            if (isNew)
            {
                player = NewPlayer(args.ToString("mbname"));
                if (type == LoginType.Facebook) FacebookUsers[fbUser] = player;
            }
            if (type != LoginType.Facebook)
            {
                DeviceKeys[device ?? ""] = player;
            }
            player.DeviceKey = device;
            player.Session = Guid.NewGuid().ToString("N");
            Sessions[player.Session] = player;
            return new Dynamic {
                { "success", true },
                { "code", 0 },
                { "pid", player.Id },
                { "psid", player.Session },
                { "mbkey", device },
                { "serviceHost", ApiUrl + "/s/" + player.Session },
                { "gameHost", Host },
                { "gamePort", GamePort.ToString() },
                { "gamePortAlternatives", GamePort.ToString() },
                { "isNew", isNew },
                { "version", Version != 0 ? Version : args.ToInt("clientversion") },
                { "privacy", player.Agreed ? 1 : 0 },
            };
        }

        [Api("showAgreement")]
        object ShowAgreement(Player player, Dynamic args)
        {
            return player != null && player.Agreed ? "-1" :
                "<PrivacyModule Name=\"Agreement\" Snap=\"Center\" Depth=\"100\" OnAgreementSuccess=\"{call(^AuthModule,'StartNetwork');call(^Agreement,'RemoveSelf')}\">" +
                "<Label Face=\"regular\" Size=\"32\" Color=\"#ffffff\" Position=\"0,-60\" Text=\"By playing you accept the Terms of Service and the Privacy Policy.\"/>" +
                "<Label Name=\"Accept\" Face=\"regular\" Size=\"40\" Color=\"#ffffff\" Position=\"0,40\" Text=\"Accept\"><ButtonBehaviour Click=\"{call($,'AcceptAgreement')}\"/></Label>" +
                "</PrivacyModule>";
        }

        [Api("acceptAgreement")]
        object AcceptAgreement(Player player, Dynamic args)
        {
            if (player != null) player.Agreed = true;
            return Success(player != null);
        }

        // the game connection: the first packet {c:0, player, session, mk, ...} logs in

        static Dynamic Packet(int c)
        {
            return new Dynamic { { "c", c } };
        }

        public static Dynamic PlayerPacket(Player player, string reason)
        {
            return new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_PLAYER }, { "player", player.Update() }, { "reason", reason } };
        }

        public void SendPlayer(Player player, string reason)
        {
            player.Client?.Send(PlayerPacket(player, reason));
        }

        void Credit(Player player, long money, string reason)
        {
            player.Money += money;
            SendPlayer(player, reason);
        }

        static void Kill(Client client)
        {
            client.Send(Packet(BaseNetwork.CMD_KILL));
            client.Close();
        }

        [Packet(GameNetwork.GET)]
        void Login(Client client, Dynamic msg)
        {
            Player player = Players.GetValueOrDefault(msg.ToLong("player"));
            if (player == null || player.Session != msg.ToString("session"))
            {
                Kill(client);
                return;
            }
            if (player.Client != null) Kill(player.Client);
            client.Player = player;
            player.Client = client;
            player.LastLogin = Now();
            client.Send(PlayerPacket(player, "login"));
        }

        [Packet(GameNetwork.UPDATE, GameNetwork.TARGET_EVENT, NetEvent.LoginSuccess)]
        void LoginSuccess(Client client, Dynamic msg)
        {
            client.Send(new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_EVENT }, { "TYPE", NetEvent.LoginSuccess }, { "RFDS", RateFirstDayScore }, { "RSDS", RateScore } });
            SendRewards(client);
            Lobby lobby = client.Player.Lobby = DefaultLobby(client.Player);
            SendLobbyList(client);
            JoinLobby(client, lobby);
        }

        [Packet(BaseNetwork.CMD_PING)]
        void Ping(Client client, Dynamic msg)
        {
            client.Send(Packet(BaseNetwork.CMD_PING));
        }

        [Packet(BaseNetwork.CMD_KILL)]
        void KillRequest(Client client, Dynamic msg)
        {
            Kill(client);
        }

        [Packet(GameNetwork.LOGOUT)]
        void CloseRequest(Client client, Dynamic msg)
        {
            client.Close();
        }

        // what the server does to a player's connection (for tests and later parts)

        public void Send(long playerId, Dynamic packet)
        {
            lock (Sync) Players.GetValueOrDefault(playerId)?.Client?.Send(packet);
        }

        public void Kill(long playerId)
        {
            Send(playerId, Packet(BaseNetwork.CMD_KILL));
            Drop(playerId);
        }

        public void Logout(long playerId)
        {
            Send(playerId, Packet(GameNetwork.LOGOUT));
        }

        public void Drop(long playerId)
        {
            lock (Sync) Players.GetValueOrDefault(playerId)?.Client?.Close();
        }
    }
}
