// Stand-in for Unity's legacy networking (Network, NetworkView, NetworkPlayer, MasterServer).
// This first form holds the peer state of a game that is not connected: RPCs to All run here,
// and a server with no clients has no connections.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RPCMode
    {
        Server = 0,
        Others = 1,
        OthersBuffered = 5,
        All = 2,
        AllBuffered = 6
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

    public enum NetworkStateSynchronization
    {
        Off,
        ReliableDeltaCompressed,
        Unreliable
    }

    public struct NetworkPlayer
    {
        internal int index;
        internal string address;
        internal int portValue;

        internal NetworkPlayer(int index, string address, int port)
        {
            this.index = index;
            this.address = address;
            portValue = port;
        }

        public string ipAddress { get { return address ?? "127.0.0.1"; } }
        public int port { get { return portValue; } }
        public string guid { get { return index.ToString(); } }
        public string externalIP { get { return ipAddress; } }
        public int externalPort { get { return portValue; } }

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
        public override bool Equals(object o) { return o is NetworkPlayer p && p.index == index; }
        public override int GetHashCode() { return index; }
        public override string ToString() { return index.ToString(); }
    }

    public struct NetworkViewID
    {
        internal int id;

        public static NetworkViewID unassigned { get { return new NetworkViewID(); } }

        public override string ToString() { return "AllocatedID: " + id; }
    }

    public struct NetworkMessageInfo
    {
        public double timestamp;
        public NetworkPlayer sender;
        public NetworkView networkView;
    }

    public class NetworkView : Behaviour
    {
        public NetworkViewID viewID;
        public Component observed;
        public NetworkStateSynchronization stateSynchronization;
        public int group;

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer))
                Deliver(name, args);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (target == Network.player)
                Deliver(name, args);
        }

        /// <summary>Calls the RPC method by name on this view's object.</summary>
        internal void Deliver(string name, object[] args)
        {
            foreach (Component c in gameObject.GetComponents<MonoBehaviour>())
            {
                foreach (System.Reflection.MethodInfo m in c.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                {
                    if (m.Name != name)
                        continue;
                    System.Reflection.ParameterInfo[] ps = m.GetParameters();
                    object[] call = new object[ps.Length];
                    for (int i = 0; i < ps.Length; i++)
                        call[i] = i < args.Length ? args[i] : new NetworkMessageInfo { sender = Network.player, networkView = this };
                    m.Invoke(c, call);
                    return;
                }
            }
            Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + gameObject.name + "'");
        }
    }

    public static class Network
    {
        private static NetworkPeerType peer = NetworkPeerType.Disconnected;

        public static bool isMessageQueueRunning = true;
        public static string natFacilitatorIP = "127.0.0.1";
        public static int natFacilitatorPort = 50005;
        public static int sendRate = 15;

        public static bool isServer { get { return peer == NetworkPeerType.Server; } }
        public static bool isClient { get { return peer == NetworkPeerType.Client; } }
        public static NetworkPeerType peerType { get { return peer; } }
        public static NetworkPlayer player { get { return new NetworkPlayer(0, "127.0.0.1", 0); } }
        public static NetworkPlayer[] connections { get { return new NetworkPlayer[0]; } }

        public static bool HavePublicAddress()
        {
            return false;
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            peer = NetworkPeerType.Server;
            foreach (GameObject go in Engine.Objects())
                go.SendMessage("OnServerInitialized", SendMessageOptions.DontRequireReceiver);
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(HostData host)
        {
            return NetworkConnectionError.ConnectionFailed;
        }

        public static NetworkConnectionError Connect(string ip, int port)
        {
            return NetworkConnectionError.ConnectionFailed;
        }

        public static void Disconnect()
        {
            Disconnect(200);
        }

        public static void Disconnect(int timeout)
        {
            peer = NetworkPeerType.Disconnected;
        }

        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
        }
    }

    public sealed class HostData
    {
        public bool useNat;
        public string gameType;
        public string gameName;
        public int connectedPlayers;
        public int playerLimit;
        public string[] ip;
        public int port;
        public bool passwordProtected;
        public string comment;
        public string guid;
    }

    public static class MasterServer
    {
        private static readonly List<HostData> hosts = new List<HostData>();

        public static string ipAddress = "127.0.0.1";
        public static int port = 23466;
        public static bool dedicatedServer;

        public static void RegisterHost(string gameTypeName, string gameName)
        {
            RegisterHost(gameTypeName, gameName, "");
        }

        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
        }

        public static void UnregisterHost()
        {
        }

        public static void RequestHostList(string gameTypeName)
        {
            hosts.Clear();
        }

        public static HostData[] PollHostList()
        {
            return hosts.ToArray();
        }

        public static void ClearHostList()
        {
            hosts.Clear();
        }
    }
}
