using System;
using System.Net.Sockets;

namespace velleza.net
{
	public class TCPSocket
	{
		public Action onConnect;
		public Action onDisconnect;
		public Func<ByteArray, object> decodePacket;
		public Action<Dynamic> onPacket;

		TcpClient _client;
		ByteArray _input = new ByteArray();

		public void connect(string host, int port)
		{
			close();
			var client = _client = new TcpClient();
			new System.Threading.Thread(() => {
				try {
					client.Connect(host, port);
					var stream = client.GetStream();
					Velleza.Threading.RunOnGameThread(() => { if (client == _client) onConnect?.Invoke(); });
					var chunk = new byte[4096];
					for (int n; (n = stream.Read(chunk, 0, chunk.Length)) > 0; ) {
						var data = new byte[n];
						Array.Copy(chunk, data, n);
						Velleza.Threading.RunOnGameThread(() => { if (client == _client) receive(data); });
					}
				} catch (Exception) {
				}
				Velleza.Threading.RunOnGameThread(() => {
					if (client == _client) {
						close();
						onDisconnect?.Invoke();
					}
				});
			}) { IsBackground = true }.Start();
		}

		void receive(byte[] data)
		{
			_input.WriteBytes(data);
			object packet;
			while ((packet = decodePacket(_input)) != null) {
				onPacket?.Invoke(packet as Dynamic);
			}
			var rest = new ByteArray(_input.Available);
			rest.WriteBytes(_input);
			_input = rest;
		}

		public void write(ByteArray bytes)
		{
			try {
				_client.GetStream().Write(bytes.Buffer, 0, bytes.Length);
			} catch (Exception) {
			}
			ByteArray.Release(bytes);
		}

		public void close()
		{
			if (_client != null) {
				_client.Close();
				_client = null;
			}
		}
	}
}
