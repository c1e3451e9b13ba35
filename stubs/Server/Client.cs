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
            object packet;
            while (ReadFrame(out packet))
            {
                if (packet is Dynamic) server.Receive(this, (Dynamic)packet);
            }
            tcp.Close();
            server.Closed(this);
        }

        bool ReadFrame(out object packet)
        {
            packet = null;
            byte[] head = ReadBytes(2);
            byte[] body = head == null ? null : ReadBytes((head[0] << 8) | head[1]);
            if (body == null) return false;
            packet = decoder.decode(new ByteArray(body));
            return true;
        }

        byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            try
            {
                stream.ReadExactly(bytes, 0, count);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                return null;
            }
            return bytes;
        }
    }
}
