/*
 * Switches a networked player between lobby, drill and mech control by enabling one controller
 * component at a time. The owning client asks the server for a mode through a command, and the
 * server writes the synchronized mode. The hook on each client then waits for the end of the
 * frame, turns every controller off, and turns on only the one that matches the mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class NetworkPlayer : NetworkBehaviour
{
    private LobbyController lobbyController;
    private DrillController drillController;
    private MechController mechController;
    private UnityEngine.InputSystem.PlayerInput playerInput;

    private enum Mode { NULL, LOBBY, DRILL, MECH };
    [SyncVar(hook = nameof(ModeChangedHook))] private Mode mode;

    void Start()
    {
        DontDestroyOnLoad(this.gameObject);
        lobbyController = GetComponent<LobbyController>();
        drillController = GetComponent<DrillController>();
        mechController = GetComponent<MechController>();
        playerInput = GetComponent<UnityEngine.InputSystem.PlayerInput>();

        lobbyController.enabled = false;
        drillController.enabled = false;
        mechController.enabled = false;

        // Only the client that owns this object renames it and requests lobby mode. Other copies
        // keep every controller disabled until a mode change reaches them.
        if (hasAuthority)
        {
            transform.name = "MyNetworkPlayer";
            CmdLobbyMode();
        }
    }

    [Command]
    public void CmdLobbyMode()
    {
        mode = Mode.LOBBY;
    }

    [Command]
    public void CmdDrillMode()
    {
        mode = Mode.DRILL;
    }

    [Command]
    public void CmdMechMode()
    {
        mode = Mode.MECH;
    }

    void ModeChangedHook(Mode a_oldMode, Mode a_newMode)
    {
        StartCoroutine(OnModeChanged());
    }

    IEnumerator OnModeChanged()
    {
        yield return new WaitForEndOfFrame();
        lobbyController.enabled = false;
        drillController.enabled = false;
        mechController.enabled = false;
        // The action map is cleared for every mode, so mech mode is the only one that sets it, to
        // "Player".
        playerInput.defaultActionMap = null;

        if (mode == Mode.LOBBY) lobbyController.enabled = true;
        if (mode == Mode.DRILL) drillController.enabled = true;
        if (mode == Mode.MECH) 
        {
            mechController.enabled = true;
            playerInput.defaultActionMap = "Player";
        }
    }
}
