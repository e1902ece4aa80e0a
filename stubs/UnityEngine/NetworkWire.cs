// Stand-in for the transport under Unity's legacy networking (its own UDP protocol): one loopback
// TCP connection per client, carrying length-prefixed binary frames. A background thread per
// connection reads the frames and hands them to Network's inbox, which the main thread empties.
//
// Frame: int32 length (little-endian), then the body:
//   byte kind (Welcome, Refuse, Bye, Rpc), int32 value (Welcome: the index the server gives the
//   client; Refuse: a NetworkConnectionError), int32 mode (an RPCMode, or -1 for one player),
//   int32 target (that player's index), int32 view id, string name, int32 count, then each
//   argument as a type byte and its value (the types the scripts' RPCs take):
//   'i' int32, 'b' bool, 's' string, 'n' null, 'p' NetworkPlayer (index).
// Strings are BinaryWriter's (7-bit length prefix, UTF-8).
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine
{
    internal enum WireKind : byte
    {
        Welcome,
        Refuse,
        Bye,
        Rpc
    }

    internal sealed class WireMessage
    {
        internal WireKind kind;
        internal int value;
        internal int mode = -1;
        internal int target;
        internal int view;
        internal string name = "";
        internal object[] args = new object[0];

        internal byte[] Encode()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)kind);
            w.Write(value);
            w.Write(mode);
            w.Write(target);
            w.Write(view);
            w.Write(name);
            w.Write(args.Length);
            foreach (object a in args)
                WriteArg(w, a);
            return ms.ToArray();
        }

        internal static WireMessage Decode(byte[] body)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(body));
            WireMessage m = new WireMessage
            {
                kind = (WireKind)r.ReadByte(),
                value = r.ReadInt32(),
                mode = r.ReadInt32(),
                target = r.ReadInt32(),
                view = r.ReadInt32(),
                name = r.ReadString()
            };
            m.args = new object[r.ReadInt32()];
            for (int i = 0; i < m.args.Length; i++)
                m.args[i] = ReadArg(r);
            return m;
        }

        private static void WriteArg(BinaryWriter w, object a)
        {
            switch (a)
            {
                case null: w.Write((byte)'n'); break;
                case int i: w.Write((byte)'i'); w.Write(i); break;
                case bool b: w.Write((byte)'b'); w.Write(b); break;
                case string s: w.Write((byte)'s'); w.Write(s); break;
                case NetworkPlayer p: w.Write((byte)'p'); w.Write(p.index); break;
                default: throw new ArgumentException("RPC argument of type " + a.GetType().Name + " can't be sent");
            }
        }

        private static object ReadArg(BinaryReader r)
        {
            switch ((char)r.ReadByte())
            {
                case 'i': return r.ReadInt32();
                case 'b': return r.ReadBoolean();
                case 's': return r.ReadString();
                case 'p': return new NetworkPlayer(r.ReadInt32());
                default: return null;
            }
        }
    }

    /// <summary>One TCP connection to another peer.</summary>
    internal sealed class Link
    {
        private readonly TcpClient tcp;
        private readonly object sendLock = new object();
        internal NetworkPlayer player;
        internal volatile bool closed;

        internal Link(TcpClient tcp)
        {
            this.tcp = tcp;
            tcp.NoDelay = true;
        }

        internal void Send(byte[] body)
        {
            lock (sendLock)
            {
                try
                {
                    NetworkStream s = tcp.GetStream();
                    s.Write(BitConverter.GetBytes(body.Length));
                    s.Write(body);
                }
                catch (Exception)
                {
                    // A broken connection is reported by the reading thread.
                }
            }
        }

        /// <summary>Starts the reading thread: received and lost are called on it.</summary>
        internal void Read(Action<Link, WireMessage> received, Action<Link> lost)
        {
            Thread t = new Thread(() =>
            {
                try
                {
                    BinaryReader r = new BinaryReader(tcp.GetStream());
                    while (true)
                    {
                        int length = r.ReadInt32();
                        WireMessage m = WireMessage.Decode(r.ReadBytes(length));
                        if (!closed)
                            received(this, m);
                    }
                }
                catch (Exception)
                {
                    // End of stream or a broken connection.
                }
                tcp.Close();
                if (!closed)
                    lost(this);
            });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>Stops sending; the reading thread closes the socket when the other end
        /// has closed too, so nothing sent before is cut off.</summary>
        internal void Close()
        {
            closed = true;
            try
            {
                tcp.Client.Shutdown(SocketShutdown.Send);
            }
            catch (Exception)
            {
            }
        }
    }
}
