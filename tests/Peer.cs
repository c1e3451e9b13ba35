using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using calrario.net;
using StandIn;
using Velleza.Net;
using velleza;
using Xunit;

namespace GinRummyExtra.Tests
{
	// a second player: a guest login over HTTP, then its own game connection speaking the Codec frames
	public sealed class Peer : IDisposable
	{
		public readonly long Id;
		public readonly string Name, Session;
		readonly TcpClient tcp;
		readonly Codec encoder = new Codec();
		readonly List<Dynamic> received = new List<Dynamic>();

		public Peer(string device)
		{
			using (var http = new HttpClient())
			{
				var login = (Dynamic)Json.parse(http.GetStringAsync("http://" + StandInServer.Host + ":" + App.Server.HttpPort + "/api/auth/mobile?logintype=Guest&mbname=Peer&devicekey=" + device).Result);
				Id = login.ToLong("pid");
				Session = login.ToString("psid");
				Name = App.OnServer(() => App.Server.Players[Id].Name);
				tcp = new TcpClient(StandInServer.Host, App.Server.GamePort);
				Send(new Dynamic { { "c", GameNetwork.GET }, { "player", Id }, { "session", login.ToString("psid") }, { "mk", device }, { "list", -1 }, { "extra", null }, { "device", 1 } });
			}
			new Thread(Read) { IsBackground = true }.Start();
			Send(new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_EVENT }, { "y", NetEvent.LoginSuccess } });
			Assert.True(SpinWait.SpinUntil(() => App.Online(Id) && App.OnServer(() => App.Server.Players[Id].Lobby != null), 5000), "the peer did not log in");
		}

		public void Send(Dynamic packet)
		{
			lock (encoder)
			{
				ByteArray frame = encoder.encode(packet);
				tcp.GetStream().Write(frame.Buffer, 0, frame.Length);
			}
		}

		void Read()
		{
			var decoder = new Codec();
			var head = new byte[2];
			try
			{
				while (true)
				{
					tcp.GetStream().ReadExactly(head);
					var body = new byte[head[0] << 8 | head[1]];
					tcp.GetStream().ReadExactly(body);
					if (decoder.decode(new ByteArray(body)) is Dynamic packet) lock (received) received.Add(packet);
				}
			}
			catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is System.IO.EndOfStreamException) { }
		}

		// an HTTP action as this player's client calls it (under its serviceHost)
		public string Http(string action, string query)
		{
			using (var http = new HttpClient())
				return http.GetStringAsync("http://" + StandInServer.Host + ":" + App.Server.HttpPort + "/s/" + Session + "/api/" + action + "?" + query).Result;
		}

		public bool Got(Func<Dynamic, bool> match)
		{
			lock (received) return received.Any(match);
		}

		public void Friendship(long target, int op) => Send(new Dynamic { { "c", SocialNetwork.CMD_UPDATEFRIENDSHIP }, { "op", op }, { "target", target } });

		// the table packets (c=1 t=2) this player got that have the key
		public List<Dynamic> Table(string key)
		{
			lock (received) return received.Where(p => p.ToInt("c") == GameNetwork.UPDATE && p.ToInt("t") == GameNetwork.TARGET_TABLE && p.ContainsKey(key)).ToList();
		}

		public Dynamic WaitFor(Func<Dynamic, bool> match)
		{
			Dynamic found = null;
			Assert.True(SpinWait.SpinUntil(() => { lock (received) return (found = received.FirstOrDefault(match)) != null; }, 5000), "the peer got nothing of the kind");
			return found;
		}

		public void Dispose()
		{
			tcp.Close();
			Assert.True(SpinWait.SpinUntil(() => !App.Online(Id), 5000), "the peer stayed online");
		}
	}
}
