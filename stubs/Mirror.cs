// Stand-in for the Mirror networking library. One process is the host, server and only local client
// at once, so Commands, ClientRpcs and TargetRpcs run in place as the plain calls they are on a host.
// Other clients join as connections whose players the host spawns; their Commands are delivered by
// the host. No sockets or network behind it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    public class NetworkConnection
    {
        public NetworkConnection(int a_connectionId) { connectionId = a_connectionId; }

        public int connectionId { get; }
        public NetworkIdentity identity { get; internal set; }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public NetworkConnection connectionToClient { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        /*
         * True where this object belongs to the local client's connection
         */
        public bool hasAuthority
        {
            get
            {
                NetworkIdentity identity = GetComponent<NetworkIdentity>();
                return identity != null && NetworkClient.connection != null && identity.connectionToClient == NetworkClient.connection;
            }
        }

        public bool isServer => NetworkServer.active;
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static NetworkConnection connection { get; internal set; }
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }

        /*
         * Every connection with its player, the host's own first
         */
        public static readonly List<NetworkConnection> connections = new List<NetworkConnection>();

        private static readonly Dictionary<(NetworkBehaviour, FieldInfo), object> s_synced = new Dictionary<(NetworkBehaviour, FieldInfo), object>();

        /*
         * The network tick: a SyncVar whose value changed since the last tick (or its default, after spawning) calls its hook
         */
        internal static void Tick()
        {
            foreach (NetworkConnection c in connections.ToArray())
            {
                if (c.identity == null) continue;
                foreach (Component component in c.identity.gameObject.m_components.ToArray())
                {
                    if (component is NetworkBehaviour b) TickSyncVars(b);
                }
            }
        }

        private static void TickSyncVars(NetworkBehaviour a_behaviour)
        {
            foreach (FieldInfo f in a_behaviour.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                SyncVarAttribute sync = f.GetCustomAttribute<SyncVarAttribute>();
                if (sync == null || sync.hook == null) continue;
                object value = f.GetValue(a_behaviour);
                if (!s_synced.TryGetValue((a_behaviour, f), out object old)) old = f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null;
                if (Equals(old, value)) continue;
                s_synced[(a_behaviour, f)] = value;
                a_behaviour.GetType().GetMethod(sync.hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(a_behaviour, new[] { old, value });
            }
        }

        internal static void Clear()
        {
            active = false;
            NetworkClient.active = false;
            NetworkClient.connection = null;
            connections.Clear();
            s_synced.Clear();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; private set; }

        public GameObject playerPrefab;
        public string networkAddress = "localhost";
        public string onlineScene = "";
        public string offlineScene = "";

        /*
         * One manager survives scene loads; a second one loaded with a scene destroys itself
         */
        private void Awake()
        {
            if (singleton != null && singleton != this)
            {
                Destroy(gameObject);
                return;
            }
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public void StartHost()
        {
            NetworkServer.active = true;
            NetworkClient.active = true;
            NetworkClient.connection = new NetworkConnection(0);
            NetworkServer.connections.Add(NetworkClient.connection);
            if (string.IsNullOrEmpty(onlineScene))
            {
                AddPlayer(NetworkClient.connection);
                return;
            }
            SceneManager.sceneLoaded += OnOnlineSceneLoaded;
            SceneManager.LoadScene(onlineScene);
        }

        private void OnOnlineSceneLoaded(Scene a_scene, LoadSceneMode a_mode)
        {
            SceneManager.sceneLoaded -= OnOnlineSceneLoaded;
            if (NetworkClient.connection != null) AddPlayer(NetworkClient.connection);
        }

        /*
         * There is no server of this process to answer, so no player is spawned
         */
        public void StartClient()
        {
            NetworkClient.active = true;
            Debug.Log("Client started for " + networkAddress + ": no server of this process answers it, so no player is spawned");
        }

        public void StopHost()
        {
            foreach (NetworkConnection c in NetworkServer.connections)
            {
                if (c.identity != null) Destroy(c.identity.gameObject);
            }
            NetworkServer.Clear();
            if (!string.IsNullOrEmpty(offlineScene)) SceneManager.LoadScene(offlineScene);
        }

        public void StopClient()
        {
            NetworkClient.active = false;
            NetworkClient.connection = null;
            if (!string.IsNullOrEmpty(offlineScene)) SceneManager.LoadScene(offlineScene);
        }

        public void ServerChangeScene(string a_newSceneName) => SceneManager.LoadScene(a_newSceneName);

        /*
         * Another client joins: a new connection and its spawned player, without authority here
         */
        public int JoinClient()
        {
            NetworkConnection c = new NetworkConnection(NetworkServer.connections.Count);
            NetworkServer.connections.Add(c);
            AddPlayer(c);
            return c.connectionId;
        }

        private void AddPlayer(NetworkConnection a_connection)
        {
            Host.Defer(() =>
            {
                NetworkIdentity identity = Instantiate(playerPrefab).GetComponent<NetworkIdentity>();
                identity.connectionToClient = a_connection;
                a_connection.identity = identity;
            });
        }
    }

    public class NetworkLobbyManager : NetworkManager { }
}
