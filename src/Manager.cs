using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Dev;
using TMPro;
using UnityEngine.UI;
using Mirror;

/// <summary>
/// A single instance carried across scenes handles match start, spawning and the end of the round.
/// </summary>
public class Manager : MonoBehaviour
{
    /*********************************************	 Singleton	 *********************************************/
    private static Manager instance = null;

    /*
     * return instance if it is still in memory
     */
    public static Manager Instance()
    {
        return instance;
    }

    public NetworkLobbyManager network;

    [SerializeField] private TextMeshProUGUI winnerText = null;

    private bool roundEnded = false;

    /*
     * Called during initialisation and sets up the singleton if it does not exist yet
     */
    void Awake()
    {
        // The first Manager survives scene loads, and any copy loaded with a later scene destroys
        // itself.
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    /*******************************************************************************************************************/

    /*
     * Called when a level is loaded
     */
    void OnLevelWasLoaded(int level)
    {
        // Build indices are fixed: 3 is the mobile game scene, 4 the touch input scene and 5 the
        // scene where the match starts.
        if (level == 3 && Application.isMobilePlatform)         //if MobileGame scene loaded
        {
            SceneManager.LoadScene(4);          //load universal TouchInput scene
        }

        if(level == 5)
        {
            StartGame();
        }
    }

    private void StartGame()
    {
        // Reset on each match start so RoundEnded can run again in the next round.
        roundEnded = false;

        if(LobbyController.isMech)              //if class is a mech
        {
            StartCoroutine(SpawnMechPlayer());          
        }
        else                    //else it is a drill
        {
            StartCoroutine(SpawnDrillPlayer());
        }

     
        StartCoroutine(SpawnResources());
    }

    private IEnumerator SpawnDrillPlayer()
    {
        // Waiting one frame lets the network player object finish spawning before the Command is
        // sent to it.
        yield return new WaitForEndOfFrame();                       //skip a frame (to allow mirror spawning to work in off order)
        Console.Instance().LogText("Spawning drill");
        NetworkClient.connection.identity.gameObject.GetComponent<NetworkPlayer>().CmdDrillMode();              //spawn our drill
    }

    private IEnumerator SpawnMechPlayer()
    {
        yield return new WaitForEndOfFrame();                       //skip a frame (to allow mirror spawning to work in off order)
        Console.Instance().LogText("Spawning mech");
        NetworkClient.connection.identity.gameObject.GetComponent<NetworkPlayer>().CmdMechMode();                   //spawn our mech
    }

    private IEnumerator SpawnResources()
    {
        yield return new WaitForEndOfFrame();                           //makes the drill spawn much much faster!

        NetworkClient.connection.identity.gameObject.GetComponent<ResourceManager>().Spawn();       //spawn all the resources
    }

    public void RoundEnded(Faction a_winningFaction)
    {
        // Only the first call counts, so winner text and the return to the lobby start just once
        // per round.
        if(roundEnded)
        {
            return;
        }

        roundEnded = true;
        
        if(a_winningFaction == Faction.ALIEN)
        {
            winnerText.text = "Aliens Win";
        }
        else
        {
            winnerText.text = "Humans Win";
        }

        winnerText.GetComponent<Animator>().Play("Fade_In");

        StartCoroutine(ReturnToLobby());
    }

    private IEnumerator ReturnToLobby()
    {
        yield return new WaitForSeconds(3);
        winnerText.GetComponent<Animator>().Play("Fade_Out");
        yield return new WaitForSeconds(1);
        // Disconnecting after the fade-out brings everyone back to the lobby.
        network.GetComponent<NetworkManagerHUD>().Disconnect();
    }
}
