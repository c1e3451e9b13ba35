// The stand-in game server (part): one game connection, reading and writing its frames (u16 big-endian length + one Codec value).
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using calrario.net;
using velleza;

namespace StandIn
{
    public class Client
    {
        readonly StandInServer server;
        readonly TcpClient tcp;
        readonly NetworkStream stream;
        readonly Codec encoder = new Codec();
        readonly Codec decoder = new Codec();
        public Player Player;

        internal Client(StandInServer server, TcpClient tcp)
        {
            this.server = server;
            this.tcp = tcp;
            tcp.NoDelay = true;
            stream = tcp.GetStream();
        }

        internal void Start()
        {
            new Thread(Read) { IsBackground = true }.Start();
        }

        public void Send(Dynamic packet)
        {
            lock (encoder)
            {
                ByteArray frame = encoder.encode(packet);
                try
                {
                    stream.Write(frame.Buffer, 0, frame.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
                ByteArray.Release(frame);
            }
        }

        // ends what the server sends; the connection is let go once the other side has closed it too
        public void Close()
        {
            try
            {
                tcp.Client.Shutdown(SocketShutdown.Send);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }

        void Read()
        {
            var head = new byte[2];
            try
            {
                while (true)
                {
                    stream.ReadExactly(head);
                    var body = new byte[head[0] << 8 | head[1]];
                    stream.ReadExactly(body);
                    if (server.Lag > 0) Thread.Sleep(server.Lag);
                    if (decoder.decode(new ByteArray(body)) is Dynamic packet) server.Receive(this, packet);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            tcp.Close();
            server.Closed(this);
        }
    }
}
