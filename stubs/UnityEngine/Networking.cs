// Stand-in for the Unity engine's UNet networking, which cannot be had here: one process in which
// the server and this machine's client run together, with only the members that the game's
// scripts and its host call. Rpc, Command and TargetRpc methods run where they are called.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SyncVarAttribute : Attribute
    {
    }

    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public NetworkInstanceId(uint value)
        {
            Value = value;
        }

        public uint Value { get; }

        /// <summary>
        /// Zero: the object has not been spawned.
        /// </summary>
        public bool IsEmpty()
        {
            return Value == 0;
        }

        public bool Equals(NetworkInstanceId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);
        public override int GetHashCode() => (int)Value;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
        public override string ToString() => Value.ToString();
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        public NetworkInstanceId netId { get; internal set; }
        public bool isServer => NetworkServer.active && !netId.IsEmpty();
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity identity => GetComponent<NetworkIdentity>();

        public bool isServer => identity.isServer;
        public bool isLocalPlayer => identity.isLocalPlayer;
        public NetworkInstanceId netId => identity.netId;
        public NetworkConnection connectionToClient => identity.connectionToClient;

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }
    }

    public class NetworkStartPosition : MonoBehaviour
    {
    }

    public class MsgType
    {
        public const short Highest = 47;
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkConnection
    {
        public NetworkConnection(int connectionId)
        {
            this.connectionId = connectionId;
        }

        public int connectionId { get; }
        public List<GameObject> playerControllers { get; } = new List<GameObject>();
        public bool isConnected { get; private set; } = true;

        /// <summary>
        /// Sends the message to the server: it is written, then read back by the handler that the
        /// server registered for msgType. Nothing is delivered once disconnected.
        /// </summary>
        public bool Send(short msgType, MessageBase msg)
        {
            if (!isConnected)
            {
                return false;
            }
            NetworkWriter writer = new NetworkWriter();
            msg.Serialize(writer);
            if (NetworkServer.handlers.TryGetValue(msgType, out NetworkMessageDelegate handler))
            {
                handler(new NetworkMessage { msgType = msgType, conn = this, reader = new NetworkReader(writer.ToArray()) });
            }
            return true;
        }

        /// <summary>
        /// The connection leaves the server's list and its players are destroyed.
        /// </summary>
        public void Disconnect()
        {
            if (!isConnected)
            {
                return;
            }
            isConnected = false;
            NetworkServer.RemoveConnection(this);
            foreach (GameObject player in playerControllers)
            {
                NetworkServer.Destroy(player);
            }
            playerControllers.Clear();
        }
    }

    public static class NetworkServer
    {
        // Slot 0 is the connection of this machine's client, null until it connects.
        private static readonly List<NetworkConnection> connectionList = new List<NetworkConnection> { null };
        private static readonly Dictionary<NetworkInstanceId, GameObject> objects = new Dictionary<NetworkInstanceId, GameObject>();
        internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static uint lastNetId;

        public static bool active { get; internal set; }

        /// <summary>
        /// Indexed by connection id; a disconnected connection leaves a null slot.
        /// </summary>
        public static ReadOnlyCollection<NetworkConnection> connections => connectionList.AsReadOnly();

        /// <summary>
        /// Gives the object a netId, then calls OnStartServer and OnStartClient on its behaviours.
        /// </summary>
        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            identity.netId = new NetworkInstanceId(++lastNetId);
            objects[identity.netId] = obj;
            List<NetworkBehaviour> behaviours = obj.components.OfType<NetworkBehaviour>().ToList();
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                behaviour.OnStartServer();
            }
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                behaviour.OnStartClient();
            }
        }

        public static void Destroy(GameObject obj)
        {
            Object.Destroy(obj);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            objects.TryGetValue(netId, out GameObject obj);
            return obj;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        /// <summary>
        /// The player is spawned as the connection's own; it is the local player when the
        /// connection is this machine's client's.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            identity.connectionToClient = conn;
            identity.isLocalPlayer = NetworkManager.singleton.client != null && NetworkManager.singleton.client.connection == conn;
            conn.playerControllers.Add(player);
            Spawn(player);
            return true;
        }

        internal static NetworkConnection AddConnection(bool local)
        {
            NetworkConnection conn = new NetworkConnection(local ? 0 : connectionList.Count);
            if (local)
            {
                connectionList[0] = conn;
            }
            else
            {
                connectionList.Add(conn);
            }
            return conn;
        }

        internal static void RemoveConnection(NetworkConnection conn)
        {
            connectionList[conn.connectionId] = null;
        }

        internal static void RemoveObject(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null)
            {
                objects.Remove(identity.netId);
            }
        }

        internal static void Reset()
        {
            active = false;
            connectionList.Clear();
            connectionList.Add(null);
            objects.Clear();
            handlers.Clear();
            lastNetId = 0;
        }
    }

    public static class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            return NetworkServer.FindLocalObject(netId);
        }

        /// <summary>
        /// Asks the server for a player: the extra message is written and read back by the
        /// network manager's OnServerAddPlayer.
        /// </summary>
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
            if (!readyConn.isConnected)
            {
                return false;
            }
            NetworkWriter writer = new NetworkWriter();
            extraMessage.Serialize(writer);
            NetworkManager.singleton.OnServerAddPlayer(readyConn, playerControllerId, new NetworkReader(writer.ToArray()));
            return true;
        }
    }

    public class NetworkClient
    {
        /// <summary>
        /// True once this machine's client has connected.
        /// </summary>
        public static bool active { get; internal set; }

        public NetworkConnection connection { get; internal set; }
        public bool isConnected => connection != null && connection.isConnected;

        /// <summary>
        /// The server runs in the same process, so a round trip takes no time.
        /// </summary>
        public int GetRTT()
        {
            return 0;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }

        public NetworkClient client { get; private set; }

        /// <summary>
        /// Spawns the scene's networked objects, then calls OnStartServer.
        /// </summary>
        public bool StartServer()
        {
            singleton = this;
            NetworkServer.active = true;
            foreach (GameObject obj in Host.objects.ToList())
            {
                if (obj.GetComponent<NetworkIdentity>() != null)
                {
                    NetworkServer.Spawn(obj);
                }
            }
            OnStartServer();
            return true;
        }

        /// <summary>
        /// This machine's client connects to the server in the same process, then OnClientConnect
        /// runs.
        /// </summary>
        public NetworkClient StartClient()
        {
            client = new NetworkClient { connection = NetworkServer.AddConnection(true) };
            NetworkClient.active = true;
            OnClientConnect(client.connection);
            return client;
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
        {
        }
    }
}
