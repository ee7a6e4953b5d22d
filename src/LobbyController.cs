using System.Collections;
using System.Collections.Generic;
using Dev;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mirror;

/// <summary>
/// One instance lives on each player object; the local player's copy drives the lobby UI and the
/// others only place their nameplates inside it.
/// </summary>
public class LobbyController : NetworkBehaviour
{
    [SerializeField] private GameObject lobbyUI = null;
    [SerializeField] private TextMeshProUGUI nameplate = null;
    [SerializeField] private GameObject startButton = null;

    [SerializeField] private GameObject mapSelector = null;

    /// <summary>
    /// Written only through CmdSetName on the server and copied to every client, where Update shows
    /// it on the nameplate each frame.
    /// </summary>
    [SyncVar] private string playerName;

    /*used to decide spawn faction and entity*/
    public static Faction chosenFaction = Faction.NULL;
    public static bool isMech = false;

    /*
     * The index of the last map
     * Used to offset the scene list for the additive scenes
     */
    private const int mapIndexStart = 6;

    /// <summary>
    /// Holds a scene index, not a dropdown index; it stays at mapIndexStart until a map is picked,
    /// so the first map is used by default.
    /// </summary>
    private int mapIndex = mapIndexStart;

    /// <summary>
    /// Only one of these four is true once a class is claimed; each Cmd sets its own flag and
    /// clears the other three.
    /// </summary>
    [SyncVar] private bool isHumanMech;                 //the class that has clicked Human Mech -> used to stop others from clicking
    [SyncVar] private bool isHumanDrill;                //the class that has clicked Human drill -> used to stop others from clicking
    [SyncVar] private bool isAlienMech;                 //the class that has clicked Alien mech -> used to stop others from clicking
    [SyncVar] private bool isAlienDrill;                //the class that has clicked Alien drill -> used to stop others from clicking

    [SerializeField] private Button[] mechButtons;                                      //reference to the bottom 2 buttons which are for choosing mechs
    [SerializeField] private Transform humanMechNameplateParent = null;                 //parent objects of each of the classes' UI element
    [SerializeField] private Transform humanDrillNameplateParent = null;                //^^^^
    [SerializeField] private Transform alienMechNameplateParent = null;                 //^^^^
    [SerializeField] private Transform alienDrillNameplateParent = null;                //^^^^

    /// <summary>
    /// Runs on every client for every player object, so both branches must work whether or not this
    /// object is the local player.
    /// </summary>
    private void OnEnable()                 //when the Lobby UI is enabled
    {
        if(hasAuthority)                    //as client
        {
            CmdSetName(PlayerPrefs.GetString(PlayerName.prefsKey, "New Player"));           //gets our name

            lobbyUI.SetActive(true);        //show lobby UI

            Console.Instance().LogText("Lobby controller activated");

            foreach(LobbyController lc in FindObjectsOfType<LobbyController>())     //place the players that were enabled before ours
            {
                if(lc != this && lc.enabled)
                {
                    lc.OnEnable();
                }
            }

            // Mech roles can never be claimed from a mobile device, but drill roles can.
            if(Application.isMobilePlatform)
            {
                foreach(Button b in mechButtons)        //disable mech buttons
                {
                    b.interactable = false;
                }
            }
            else
            {
                foreach(Button b in mechButtons)     //enable mech buttons
                {
                    b.interactable = true;
                }
            }

            // Only the host sees the map selector and start button from the outset; other clients
            // may get the start button later through LobbyUpdate.
            if(isServer)                                                        //as server
            {
                mapSelector.SetActive(true);                                    //show map selector

                startButton.SetActive(true);                                    //show start button
                
            }
        }
        else
        {
            // Nameplate parents are taken from the local player's controller, because that copy
            // owns the visible lobby UI; where our player has not spawned yet, our controller
            // places this nameplate once it is enabled.
            if(NetworkClient.connection.identity == null)
            {
                return;
            }

            LobbyController otherPlayer = NetworkClient.connection.identity.GetComponent<LobbyController>();        //get our lobby controller

            // Late joiners see existing claims through these synced flags, since the class RPCs
            // were sent before they connected.
            if(isHumanMech)                     //if we are the Human Mech
            {
                nameplate.rectTransform.SetParent(otherPlayer.humanMechNameplateParent);                //parent ourselves in the human mech class in the lobby
                // Reparenting can leave the canvas scale changed, so it is reset to 1 after each
                // move.
                nameplate.rectTransform.localScale = new Vector3(1, 1, 1);
            }

            if(isHumanDrill)                    //if we are the Human Drill
            {
                nameplate.rectTransform.SetParent(otherPlayer.humanDrillNameplateParent);               //parent ourselves in the human drill class in the lobby
                nameplate.rectTransform.localScale = new Vector3(1, 1, 1);
            }

            if(isAlienMech)                     //if we are the Alien Mech
            {
                nameplate.rectTransform.SetParent(otherPlayer.alienMechNameplateParent);                //parent ourselves in the alien mech class in the lobby
                nameplate.rectTransform.localScale = new Vector3(1, 1, 1);
            }

            if(isAlienDrill)                    //if we are the Alien Drill
            {
                nameplate.rectTransform.SetParent(otherPlayer.alienDrillNameplateParent);               //parent ourselves in the alien drill class in the lobby
                nameplate.rectTransform.localScale = new Vector3(1, 1, 1);
            }
        }
    }

    private void OnDisable()                //when the lobby UI is disabled
    {
        // Only the local player's controller owns the lobby UI, so only it hides the UI.
        if(hasAuthority)                    //as client
        {
            lobbyUI.SetActive(false);       //deactive lobby UI
        }
    }

    /*
     * a_value is the selected map index
     */
    public void OnSelectMap(int a_value)
    {
        // Turns a dropdown value into a build scene index, e.g. value 2 gives scene 8.
        mapIndex = mapIndexStart + a_value;
    }

    /*
     * Called when the start game button is pressed
     */
    public void OnStartGame()
    {
        // The seed and map are sent before the scene change so each client holds them when the
        // match scene loads.
        float seed = UnityEngine.Random.Range(0f, 10000f);                                  //picks new seed
        GetComponent<ResourceManager>().CmdSetSeed(seed);                                   //syncs the seed to everyone 
        GetComponent<ResourceManager>().CmdSetMap(mapIndex);

        // Works only where this controller is the server, since ServerChangeScene is a server-side
        // call.
        Manager.Instance().network.ServerChangeScene("MainScene");
    }

    /*
     * Loop updates the players nameplate in the lobby
     * The nameplates are parented under their respective drill/mech in the lobby
     */
    private void Update()
    {
        // Runs every frame so the nameplate picks up the synced name whenever it arrives.
        nameplate.text = playerName;                                        //sets nameplate
    }

    /*
     * OnClientConnect() or Awake() -> This causes mirror warnings
     * setName is used to set name and consequently append nameplate and classselect to UI
     */
    [Command]
    private void CmdSetName(string a_name)
    {
        playerName = a_name;
    }

    /*
     * The functions for human mech below
     * //////////////////////////////////////////////////////////////////////////////
     */
    public void OnClickHumanMech()
    {
        // The slot counts as free only while no nameplate is parented under it; drill slots are
        // not checked this way.
        if (humanMechNameplateParent.childCount == 0)
        {
            CmdSetHumanMech();                            //set human mech as taken
            isMech = true;
            chosenFaction = Faction.HUMAN;
        }
    }

    [Command]
    private void CmdSetHumanMech()
    {
        // The RPC is sent before the flags are set, so clients reparent straight from the RPC and
        // do not wait for the flags.
        RpcSetHumanMech();                                                           //send out called RPC
        isHumanMech = true;                                                          //set human mech as taken
        isHumanDrill = false;                                                        //set human drill as NOT taken
        isAlienMech = false;                                                         //set alien mech as NOT taken
        isAlienDrill = false;

        // Runs on the server, so this finds the host's own controller, and LobbyUpdate then checks
        // the host's UI.
        LobbyController lc = NetworkClient.connection.identity.GetComponent<LobbyController>();     //get the Lobby Controller

        StartCoroutine(lc.LobbyUpdate());                                                       //Check for start game
        
    }

    [ClientRpc]
    private void RpcSetHumanMech()                                                              //As the client
    {
        NetworkConnection player = NetworkClient.connection;                                    //get the local player
        // Every client moves this player's nameplate under the matching slot of its own local
        // lobby UI.
        nameplate.rectTransform.SetParent(player.identity.GetComponent<LobbyController>().humanMechNameplateParent);        //set their name under the Human Mech class
        nameplate.rectTransform.localScale = new Vector3(1, 1, 1);

    }



    /*
     * The functions for human drill below
     * //////////////////////////////////////////////////////////////////////////////
     */
    public void OnClickHumanDrill()
    {
        // No free-slot check here, so more than one player can pick the same drill role.
        CmdSetHumanDrill();                                   //set human drill as taken
        isMech = false;
        chosenFaction = Faction.HUMAN;
    }

    [Command]
    private void CmdSetHumanDrill()
    {
        RpcSetHumanDrill();                                                          //send out called RPC
        isHumanMech = false;                                                         //set human mech as NOT taken
        isHumanDrill = true;                                                         //set human drill as taken
        isAlienMech = false;                                                         //set alien mech as NOT taken
        isAlienDrill = false;

        LobbyController lc = NetworkClient.connection.identity.GetComponent<LobbyController>();     //get the Lobby Controller

        StartCoroutine(lc.LobbyUpdate());                                                       //Check for start game
    }

    [ClientRpc]
    private void RpcSetHumanDrill()                                                             //As the client
    {
        NetworkConnection player = NetworkClient.connection;                                    //get the local player
        nameplate.rectTransform.SetParent(player.identity.GetComponent<LobbyController>().humanDrillNameplateParent);        //set their name under the Human Drill class
        nameplate.rectTransform.localScale = new Vector3(1, 1, 1);

    }



    /*
     * The functions for alien mech below
     * //////////////////////////////////////////////////////////////////////////////
     */
    public void OnClickAlienMech()
    {
        // The mech slots are claimed first-come, checked against the local UI the same way as the
        // human mech.
        if (alienMechNameplateParent.childCount == 0)
        {
            CmdSetAlienMech();                               //set alien mech as taken
            isMech = true;
            chosenFaction = Faction.ALIEN;
        }
    }

     

    [Command]
    private void CmdSetAlienMech()
    {
        RpcSetAlienMech();                                                              //send out called RPC
        isHumanMech = false;                                                            //set human mech as NOT taken
        isHumanDrill = false;                                                           //set human drill as NOT taken
        isAlienMech = true;                                                             //set alien mech as taken
        isAlienDrill = false;

        LobbyController lc = NetworkClient.connection.identity.GetComponent<LobbyController>();     //get the Lobby Controller

        StartCoroutine(lc.LobbyUpdate());                                                       //Check for start game
    }

    [ClientRpc]
    private void RpcSetAlienMech()                                                              //As the client
    {
        NetworkConnection player = NetworkClient.connection;                                    //get the local player
        nameplate.rectTransform.SetParent(player.identity.GetComponent<LobbyController>().alienMechNameplateParent);        //set their name under the Alien Mech class
        nameplate.rectTransform.localScale = new Vector3(1, 1, 1);

    }



    /*
     * The functions for alien drill below
     * //////////////////////////////////////////////////////////////////////////////
     */

    public void OnClickAlienDrill()
    {
        CmdSetAlienDrill();                                  //set alien drill as taken
        isMech = false;
        chosenFaction = Faction.ALIEN;
    }

    [Command]
    private void CmdSetAlienDrill()
    {
        RpcSetAlienDrill();                                                             //send out called RPC
        isHumanMech = false;                                                            //set human mech as NOT taken
        isHumanDrill = false;                                                           //set human drill as NOT taken
        isAlienMech = false;                                                            //set alien mech as NOT taken
        isAlienDrill = true;

        LobbyController lc = NetworkClient.connection.identity.GetComponent<LobbyController>();     //get the Lobby Controller

        StartCoroutine(lc.LobbyUpdate());                                                       //Check for start game
    }

    [ClientRpc]
    private void RpcSetAlienDrill()                                                             //As the client
    {
        NetworkConnection player = NetworkClient.connection;                                    //get the local player
        nameplate.rectTransform.SetParent(player.identity.GetComponent<LobbyController>().alienDrillNameplateParent);        //set their name under the Alien Drill class
        nameplate.rectTransform.localScale = new Vector3(1, 1, 1);
    }


    /*
     * called 0.5 seconds after choosing class for the lag to sync to the start button to be visible
     */
    public IEnumerator LobbyUpdate()
    {
        // The delay lets the RPC reparenting land before child counts are read; a shorter wait can
        // miss the second nameplate.
        yield return new WaitForSeconds(0.5f);                    //wait half second

        // Skipped in the editor, where a single instance can never fill both mech slots.
        if (!Application.isEditor)                                                              //remove for debug in editor with 1 instance
        {
            // Both mech slots must each hold exactly one nameplate; the drill slots do not matter.
            if (alienMechNameplateParent.childCount == 1 && humanMechNameplateParent.childCount == 1)           //if we have a class selected
            {
                startButton.SetActive(true);                                                    //allow us to start game
            }
        }
    }

}
