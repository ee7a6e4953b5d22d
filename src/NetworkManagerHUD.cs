using UnityEngine;
using Mirror;

/// <summary>
/// Sits beside the NetworkLobbyManager and gives the menu's buttons the host, connect and disconnect
/// calls.
/// </summary>
public class NetworkManagerHUD : MonoBehaviour
{
    private NetworkManager manager;

    void Awake()
    {
        manager = GetComponent<NetworkManager>();
    }

    public void StartHost()
    {
        manager.StartHost();
    }

    /*
     * Points the manager at the address, then starts a client to it
     */
    public void ClientConnect(string a_address)
    {
        manager.networkAddress = a_address;
        manager.StartClient();
    }

    /*
     * Stops the host, or the client where this is not the server
     */
    public void Disconnect()
    {
        if (NetworkServer.active)
        {
            manager.StopHost();
        }
        else
        {
            manager.StopClient();
        }
    }
}
