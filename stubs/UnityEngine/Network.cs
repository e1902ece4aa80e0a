// Stand-in for Unity's legacy networking (Network, NetworkView, NetworkPlayer, MasterServer) over
// loopback TCP (NetworkWire.cs). The server listens on 127.0.0.1:port and is player 0; each
// client gets the next index from the server when it connects. RPCs from a client go to the
// server, which runs them and/or relays them. Sockets are read on background threads; all that
// they bring in (callbacks, RPCs, master server answers) waits in one inbox that Network.Pump
// empties on the main thread at the start of Engine.Frame, unless isMessageQueueRunning is false.
//
// View ids: a NetworkView's id is a hash of its GameObject's path in the hierarchy (names from the
// root down, plus "#k" for the k-th NetworkView on one object, k > 0), fixed the first time it is
// used. The same scene built on two peers, and a view that a script adds at run time (Map), so
// get the same id everywhere. An RPC for an id that no live view has yet (its scene is still
// loading) waits up to 60 frames before it is dropped.
//
// MasterServer talks to the master server of stubs/Servers: HTTP+JSON at
// http://{ipAddress}:{port}/master/register|unregister|list, one request after the other.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum RPCMode
    {
        Server = 0,
        Others = 1,
        All = 2
    }

    public enum NetworkPeerType
    {
        Disconnected,
        Server,
        Client,
        Connecting
    }

    public enum NetworkConnectionError
    {
        InternalDirectConnectFailed = -5,
        EmptyConnectTarget = -4,
        IncorrectParameters = -3,
        CreateSocketOrThreadFailure = -2,
        AlreadyConnectedToAnotherServer = -1,
        NoError = 0,
        ConnectionFailed = 15,
        TooManyConnectedPlayers = 18,
        RSAPublicKeyMismatch = 21,
        ConnectionBanned = 22,
        InvalidPassword = 23,
        NATTargetNotConnected = 69,
        NATTargetConnectionLost = 71,
        NATPunchthroughFailed = 73
    }

    public enum NetworkDisconnection
    {
        LostConnection = 20,
        Disconnected = 19
    }

    public enum MasterServerEvent
    {
        RegistrationFailedGameName,
        RegistrationFailedGameType,
        RegistrationFailedNoServer,
        RegistrationSucceeded,
        HostListReceived
    }

    public struct NetworkPlayer
    {
        internal int index;

        internal NetworkPlayer(int index)
        {
            this.index = index;
        }

        /// <summary>
        /// Always loopback here, unlike Unity, which gives the address the player connected from.
        /// </summary>
        public string ipAddress { get { return "127.0.0.1"; } }

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
        public override bool Equals(object o) { return o is NetworkPlayer p && p.index == index; }
        public override int GetHashCode() { return index; }
        public override string ToString() { return index.ToString(); }
    }

    public class NetworkView : Behaviour
    {
        [NonSerialized]
        private int pathId;

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            Network.Send(this, name, (int)mode, 0, args);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            Network.Send(this, name, -1, target.index, args);
        }

        /// <summary>The view's id: from its hierarchy path, the first time it is asked for.</summary>
        internal int Id()
        {
            if (pathId != 0)
                return pathId;
            string path = gameObject.name;
            for (Transform t = transform.parent; t != null; t = t.parent)
                path = t.gameObject.name + "/" + path;
            int k = Array.IndexOf(gameObject.GetComponents<NetworkView>(), this);
            if (k > 0)
                path += "#" + k;
            uint hash = 2166136261;
            foreach (char c in path)
                hash = (hash ^ c) * 16777619;
            pathId = (int)(hash & 0x7FFFFFFF) | 1;
            return pathId;
        }
    }

    public static class Network
    {
        private const int HoldFrames = 60;

        private static readonly ConcurrentQueue<System.Action> inbox = new ConcurrentQueue<System.Action>();
        private static readonly List<Link> clients = new List<Link>();
        private static readonly List<KeyValuePair<WireMessage, int>> held = new List<KeyValuePair<WireMessage, int>>();
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> rpcMethods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        private static NetworkPeerType peer = NetworkPeerType.Disconnected;
        private static TcpListener listener;
        private static Link server;
        private static int session, myIndex, nextIndex, maxConnections, listenPort;

        public static bool isMessageQueueRunning = true;
        public static string natFacilitatorIP = "127.0.0.1";
        public static int natFacilitatorPort = 50005;

        public static bool isServer { get { return peer == NetworkPeerType.Server; } }
        public static bool isClient { get { return peer == NetworkPeerType.Client; } }
        internal static int Port { get { return listenPort; } }
        internal static int MaxConnections { get { return maxConnections; } }

        public static NetworkPlayer player
        {
            get { return new NetworkPlayer(myIndex); }
        }

        /// <summary>On the server its clients; on a client the server.</summary>
        public static NetworkPlayer[] connections
        {
            get
            {
                if (isClient && server != null)
                    return new[] { server.player };
                return isServer ? clients.ConvertAll(l => l.player).ToArray() : new NetworkPlayer[0];
            }
        }

        public static bool HavePublicAddress()
        {
            // Always false in this stub, whereas Unity checks whether the machine has a public
            // address.
            return false;
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (peer != NetworkPeerType.Disconnected)
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            // Binds only to loopback and ignores useNat, unlike Unity, which listens on all
            // interfaces and can use NAT punchthrough, so this server cannot be reached from
            // another machine.
            TcpListener own = new TcpListener(IPAddress.Loopback, listenPort);
            try
            {
                own.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError("Failed to initialize network interface. Is the listen port already in use? " + e.Message);
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            int s = ++session;
            listener = own;
            peer = NetworkPeerType.Server;
            myIndex = 0;
            nextIndex = 1;
            maxConnections = connections;
            Network.listenPort = listenPort;
            Thread accept = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Link link = new Link(own.AcceptTcpClient());
                        inbox.Enqueue(() => Accepted(own, link));
                        link.Read(Received, Lost);
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            });
            accept.IsBackground = true;
            accept.Start();
            Post(s, () => Broadcast("OnServerInitialized", null));
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(HostData host)
        {
            if (host == null || host.ip == null || host.ip.Length == 0)
                return NetworkConnectionError.EmptyConnectTarget;
            return Connect(host.ip[0], host.port);
        }

        /// <summary>Starts connecting; OnConnectedToServer or OnFailedToConnect tells how it went.</summary>
        public static NetworkConnectionError Connect(string ip, int port)
        {
            if (peer != NetworkPeerType.Disconnected)
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            if (string.IsNullOrEmpty(ip))
                return NetworkConnectionError.EmptyConnectTarget;
            int s = ++session;
            peer = NetworkPeerType.Connecting;
            TcpClient tcp = new TcpClient(AddressFamily.InterNetwork);
            tcp.ConnectAsync(ip, port).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    tcp.Dispose();
                    Post(s, () => Failed(NetworkConnectionError.ConnectionFailed));
                    return;
                }
                Link link = new Link(tcp);
                inbox.Enqueue(() =>
                {
                    if (s == session)
                        server = link;
                    else
                        link.Close();
                });
                link.Read(Received, Lost);
            });
            return NetworkConnectionError.NoError;
        }

        /// <summary>Says goodbye to every peer and tells this peer's scripts at once, while
        /// isServer or isClient still says what it was.</summary>
        public static void Disconnect()
        {
            if (peer == NetworkPeerType.Disconnected)
                return;
            NetworkPeerType was = peer;
            int s = ++session;
            byte[] bye = new WireMessage { kind = WireKind.Bye }.Encode();
            foreach (Link l in clients)
            {
                l.Send(bye);
                l.Close();
            }
            if (server != null)
            {
                server.Send(bye);
                server.Close();
            }
            clients.Clear();
            server = null;
            if (listener != null)
                listener.Stop();
            listener = null;
            held.Clear();
            if (was == NetworkPeerType.Server)
                MasterServer.UnregisterHost();
            if (was != NetworkPeerType.Connecting)
                Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
            if (s == session)
            {
                peer = NetworkPeerType.Disconnected;
                myIndex = 0;
            }
        }

        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            if (isClient && target.index == 0)
            {
                Disconnect();
                return;
            }
            Link link = isServer ? clients.Find(l => l.player.index == target.index) : null;
            if (link == null)
                return;
            if (sendDisconnectionNotification)
                link.Send(new WireMessage { kind = WireKind.Bye }.Encode());
            clients.Remove(link);
            link.Close();
            Post(session, () => Broadcast("OnPlayerDisconnected", link.player));
            MasterServer.Refresh();
        }

        /// <summary>Runs what the network brought in since the last frame, on the main thread.</summary>
        internal static void Pump()
        {
            if (!isMessageQueueRunning)
                return;
            foreach (KeyValuePair<WireMessage, int> h in held.ToArray())
            {
                NetworkView view = Find(h.Key.view);
                if (view == null && Time.frameCount - h.Value < HoldFrames)
                    continue;
                if (!held.Remove(h))
                    continue;
                if (view != null)
                    Invoke(view, h.Key);
                else
                    Debug.LogError("View ID " + h.Key.view + " not found during lookup; RPC '" + h.Key.name + "' dropped");
            }
            System.Action action;
            for (int n = inbox.Count; n > 0 && isMessageQueueRunning && inbox.TryDequeue(out action); n--)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Post(System.Action action)
        {
            inbox.Enqueue(action);
        }

        /// <summary>Posts an action that is dropped if the peer has since connected or
        /// disconnected anew.</summary>
        private static void Post(int s, System.Action action)
        {
            inbox.Enqueue(() =>
            {
                if (s == session)
                    action();
            });
        }

        /// <summary>Sends a network callback to every enabled script in the scene.</summary>
        internal static void Broadcast(string message, object arg)
        {
            foreach (GameObject go in Engine.Objects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour mb && mb.enabled)
                            Messages.Invoke(mb, message, arg);
        }

        private static void Failed(NetworkConnectionError error)
        {
            peer = NetworkPeerType.Disconnected;
            server = null;
            myIndex = 0;
            Broadcast("OnFailedToConnect", error);
        }

        private static void Received(Link link, WireMessage m)
        {
            inbox.Enqueue(() =>
            {
                if (link.closed)
                    return;
                switch (m.kind)
                {
                    case WireKind.Welcome:
                        if (link != server)
                            return;
                        myIndex = m.value;
                        link.player = new NetworkPlayer(0);
                        peer = NetworkPeerType.Client;
                        Broadcast("OnConnectedToServer", null);
                        break;
                    case WireKind.Refuse:
                        if (link != server)
                            return;
                        link.Close();
                        ++session;
                        Failed((NetworkConnectionError)m.value);
                        break;
                    case WireKind.Bye:
                        Drop(link, NetworkDisconnection.Disconnected);
                        break;
                    case WireKind.Rpc:
                        Route(link, m);
                        break;
                }
            });
        }

        private static void Lost(Link link)
        {
            inbox.Enqueue(() => Drop(link, NetworkDisconnection.LostConnection));
        }

        private static void Drop(Link link, NetworkDisconnection how)
        {
            if (link.closed)
                return;
            link.Close();
            if (clients.Remove(link))
            {
                Broadcast("OnPlayerDisconnected", link.player);
                MasterServer.Refresh();
            }
            else if (link == server)
            {
                bool connected = isClient;
                ++session;
                server = null;
                peer = NetworkPeerType.Disconnected;
                myIndex = 0;
                held.Clear();
                if (connected)
                    Broadcast("OnDisconnectedFromServer", how);
                else
                    Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
            }
        }

        private static void Accepted(TcpListener own, Link link)
        {
            if (own != listener)
            {
                link.Close();
                return;
            }
            if (clients.Count >= maxConnections)
            {
                link.Send(new WireMessage { kind = WireKind.Refuse, value = (int)NetworkConnectionError.TooManyConnectedPlayers }.Encode());
                link.Close();
                return;
            }
            link.player = new NetworkPlayer(nextIndex++);
            clients.Add(link);
            link.Send(new WireMessage { kind = WireKind.Welcome, value = link.player.index }.Encode());
            Broadcast("OnPlayerConnected", link.player);
            MasterServer.Refresh();
        }

        /// <summary>NetworkView.RPC: sends to the peers the mode or target names, and runs it here
        /// at once if this peer is among them.</summary>
        internal static void Send(NetworkView view, string name, int mode, int target, object[] args)
        {
            WireMessage m = new WireMessage { kind = WireKind.Rpc, mode = mode, target = target, view = view.Id(), name = name, args = args ?? new object[0] };
            byte[] body = m.Encode();
            bool here;
            if (mode < 0)
            {
                here = target == myIndex;
                if (!here && isServer)
                    clients.Find(l => l.player.index == target)?.Send(body);
                else if (!here && isClient)
                    server?.Send(body);
            }
            else
            {
                RPCMode rm = (RPCMode)mode;
                here = rm == RPCMode.All || (rm == RPCMode.Server && isServer);
                if (isServer && rm != RPCMode.Server)
                {
                    foreach (Link l in clients)
                        l.Send(body);
                }
                else if (isClient)
                {
                    server?.Send(body);
                }
            }
            if (here)
                Invoke(view, WireMessage.Decode(body));
        }

        /// <summary>An RPC from a peer: a client runs what the server sends it; the server relays
        /// it to the other clients (unless it is for the server alone) and runs it, as the
        /// server is among a client's others.</summary>
        private static void Route(Link from, WireMessage m)
        {
            if (!isServer)
            {
                Deliver(m);
                return;
            }
            byte[] body = m.Encode();
            if (m.mode < 0)
            {
                if (m.target == 0)
                    Deliver(m);
                else
                    clients.Find(l => l.player.index == m.target)?.Send(body);
                return;
            }
            if ((RPCMode)m.mode != RPCMode.Server)
                foreach (Link l in clients)
                    if (l != from)
                        l.Send(body);
            Deliver(m);
        }

        private static void Deliver(WireMessage m)
        {
            NetworkView view = held.Exists(h => h.Key.view == m.view) ? null : Find(m.view);
            if (view != null)
                Invoke(view, m);
            else
                held.Add(new KeyValuePair<WireMessage, int>(m, Time.frameCount));
        }

        private static NetworkView Find(int id)
        {
            foreach (GameObject go in Engine.Objects())
                foreach (Component c in go.components)
                    if (c is NetworkView v && !v.destroyed && v.Id() == id)
                        return v;
            return null;
        }

        /// <summary>Calls the RPC method by name on each script of the view's object that has it.</summary>
        private static void Invoke(NetworkView view, WireMessage m)
        {
            bool found = false;
            foreach (MonoBehaviour mb in view.gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = RpcMethod(mb.GetType(), m.name);
                if (method == null)
                    continue;
                found = true;
                int n = method.GetParameters().Length;
                // The count must match exactly here, whereas Unity also accepts a method with one
                // extra trailing NetworkMessageInfo parameter and fills it in; this check refuses
                // such a method.
                if (n != m.args.Length)
                {
                    Debug.LogError("RPC '" + m.name + "' takes " + n + " arguments, " + m.args.Length + " were sent");
                    continue;
                }
                try
                {
                    if (method.Invoke(mb, m.args) is IEnumerator routine)
                        mb.StartCoroutine(routine);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
            if (!found)
                Debug.LogError("RPC call failed because the function '" + m.name + "' does not exist in any script attached to'" + view.gameObject.name + "'");
        }

        private static MethodInfo RpcMethod(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo method;
            if (rpcMethods.TryGetValue(key, out method))
                return method;
            // Unity calls only methods marked [RPC], but any method with this name qualifies here.
            // The walk goes from the script's type up to MonoBehaviour and stops at the first type
            // that has a match. Within that type, the first match is taken, and a later one
            // replaces it only if it carries [RPC]. The result is cached per type and name, and a
            // miss is cached as null.
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && (method == null || mi.GetCustomAttribute<RPC>() != null))
                        method = mi;
            rpcMethods[key] = method;
            return method;
        }
    }

    public sealed class HostData
    {
        public string gameName;
        public int connectedPlayers;
        public int playerLimit;
        public string[] ip;
        public int port;
        public string guid;
    }

    /// <summary>The client of the master server: requests run one after the other in the
    /// background, and their outcome reaches the scripts through Network's inbox.</summary>
    public static class MasterServer
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static HostData[] hosts = new HostData[0];
        private static Task chain = Task.CompletedTask;
        private static Dictionary<string, string> registration;

        public static string ipAddress = "127.0.0.1";
        public static int port = 23466;

        static MasterServer()
        {
            // A room must not outlive its game: unregister when the process ends.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                Dictionary<string, string> r = registration;
                if (r != null)
                {
                    try
                    {
                        http.PostAsync(Url("unregister"), new FormUrlEncodedContent(new Dictionary<string, string> { { "guid", r["guid"] } })).Wait(1000);
                    }
                    catch (Exception)
                    {
                    }
                }
            };
        }

        public static void RegisterHost(string gameTypeName, string gameName)
        {
            if (!Network.isServer)
            {
                Network.Post(() => Network.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationFailedNoServer));
                return;
            }
            // The registered address is always loopback, so hosts listed by this master server can
            // only be joined from the same machine, unlike Unity, where the master server takes
            // the address from the registering connection.
            registration = new Dictionary<string, string>
            {
                { "gameType", gameTypeName }, { "gameName", gameName ?? "" },
                { "ip", "127.0.0.1" }, { "port", Network.Port.ToString() }, { "guid", "127.0.0.1:" + Network.Port }
            };
            Register(true);
        }

        /// <summary>Registers again with the current counts, when the server's connections change.</summary>
        internal static void Refresh()
        {
            if (registration != null && Network.isServer)
                Register(false);
        }

        private static void Register(bool first)
        {
            Dictionary<string, string> form = new Dictionary<string, string>(registration);
            // The server's own player counts too.
            form["connectedPlayers"] = (Network.connections.Length + 1).ToString();
            form["playerLimit"] = (Network.MaxConnections + 1).ToString();
            Request("register", form, first, first ? body => Network.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded) : (Action<string>)null);
        }

        public static void UnregisterHost()
        {
            if (registration == null)
                return;
            Request("unregister", new Dictionary<string, string> { { "guid", registration["guid"] } }, false, null);
            registration = null;
        }

        public static void RequestHostList(string gameTypeName)
        {
            Request("list?gameType=" + Uri.EscapeDataString(gameTypeName ?? ""), null, true, body =>
            {
                hosts = ParseHosts(body);
                Network.Broadcast("OnMasterServerEvent", MasterServerEvent.HostListReceived);
            });
        }

        public static HostData[] PollHostList()
        {
            return (HostData[])hosts.Clone();
        }

        public static void ClearHostList()
        {
            hosts = new HostData[0];
        }

        private static string Url(string path)
        {
            return "http://" + ipAddress + ":" + port + "/master/" + path;
        }

        /// <summary>A GET (form null) or POST queued behind the earlier requests. done gets the
        /// answer on the main thread; a failure is reported to the scripts if report is set.</summary>
        private static void Request(string path, Dictionary<string, string> form, bool report, Action<string> done)
        {
            string url = Url(path);
            chain = chain.ContinueWith(async previous =>
            {
                string body;
                try
                {
                    HttpResponseMessage r = form == null ? await http.GetAsync(url) : await http.PostAsync(url, new FormUrlEncodedContent(form));
                    body = await r.Content.ReadAsStringAsync();
                    r.EnsureSuccessStatusCode();
                }
                catch (Exception e)
                {
                    string message = e.Message;
                    Network.Post(() =>
                    {
                        Debug.LogWarning("Master server request " + url + " failed: " + message);
                        if (report)
                            Network.Broadcast("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed);
                    });
                    return;
                }
                if (done != null)
                    Network.Post(() => done(body));
            }).Unwrap();
        }

        private static HostData[] ParseHosts(string json)
        {
            List<HostData> list = new List<HostData>();
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                foreach (JsonElement h in doc.RootElement.GetProperty("hosts").EnumerateArray())
                {
                    list.Add(new HostData
                    {
                        gameName = h.GetProperty("gameName").GetString(),
                        ip = new[] { h.GetProperty("ip").GetString() },
                        port = h.GetProperty("port").GetInt32(),
                        connectedPlayers = h.GetProperty("connectedPlayers").GetInt32(),
                        playerLimit = h.GetProperty("playerLimit").GetInt32(),
                        guid = h.GetProperty("guid").GetString()
                    });
                }
            }
            return list.ToArray();
        }
    }
}
