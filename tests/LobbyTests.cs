/*
 * Drives the main menu and lobby with scripted Play commands, then reads back network state, lobby
 * UI and slot placement. The commands are clicks, typed text, extra joiners, remote commands run
 * as a given client, and frame counts. Each test opens with Play.Start, and later steps in the
 * same test go through Play.Run. Nameplate and Slot find the objects the assertions inspect, under
 * a given player or under the one Play.Player() returns with no index.
 */
using System.Reflection;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Reads LobbyController's private field by its name through Play.Field, so renaming that field
    /// breaks every nameplate check here.
    /// </summary>
    private static TextMeshProUGUI Nameplate(int a_client) => Play.Field<TextMeshProUGUI>(Play.Player(a_client).GetComponent<LobbyController>(), "nameplate");

    private static Transform Slot(string a_slot) => Play.Find(a_slot, Play.Player()).transform;

    [Fact]
    public void ConnectTakesTheDefaultOrTypedAddressAndStartsAClient()
    {
        Play.Start("click MainMenu.OnPlayButton", "frames 20");
        Assert.Equal("localhost", Play.Find("AddressBox").GetComponent<InputField>().text);

        // Typing an address and connecting only starts a client: the typed address reaches the
        // NetworkManager and no server connections exist.
        string log = Play.Run("text AddressBox lan-server", "click MainMenu.OnConnectButton");
        Assert.Equal("lan-server", NetworkManager.singleton.networkAddress);
        Assert.True(NetworkClient.active);
        Assert.Contains("Client started for lan-server", log);
        Assert.Empty(NetworkServer.connections);
    }

    [Fact]
    public void HostingEntersLobbyModeWithTheLobbyUIForTheHost()
    {
        Play.Start("click MainMenu.OnHostButton", "frames 10");
        GameObject player = Play.Player();
        Assert.True(player.GetComponent<LobbyController>().enabled);
        Assert.False(player.GetComponent<DrillController>().enabled);
        Assert.False(player.GetComponent<MechController>().enabled);
        Assert.True(Play.Find("LobbyUI", player).activeInHierarchy);
        Assert.Equal("New Player", Nameplate(0).text);
        Assert.True(Play.Find("MapSelector", player).activeInHierarchy);
        Assert.True(Play.Find("StartButton", player).activeInHierarchy);
        Assert.True(Play.Find("HumanMechButton", player).GetComponent<Button>().interactable);

        // A second Play.Start that types a name before hosting must show that name instead of the
        // default "New Player".
        Play.Start("text NameBox Ann", "click MainMenu.OnHostButton", "frames 10");
        Assert.Equal("Ann", Nameplate(0).text);
    }

    [Fact]
    public void OnAMobilePlatformTheMechButtonsAreOffAndTouchInputLoads()
    {
        Play.Start("mobile true", "click MainMenu.OnHostButton", "frames 10");
        Assert.Equal(4, Host.activeScene);
        Assert.True(Play.Find("LobbyUI", Play.Player()).activeInHierarchy);
        Assert.False(Play.Find("HumanMechButton", Play.Player()).GetComponent<Button>().interactable);
        Assert.False(Play.Find("AlienMechButton", Play.Player()).GetComponent<Button>().interactable);
    }

    [Fact]
    public void AMechSlotIsClaimedOnceWhileDrillSlotsTakeAnyone()
    {
        // Bob (client 1) claims the human mech slot before the host clicks it, so the host's later
        // click must leave Bob as the slot's only child and the host not a mech.
        Play.Start("click MainMenu.OnHostButton", "frames 10", "join", "remote 1 NetworkPlayer.CmdLobbyMode", "remote 1 LobbyController.CmdSetName Bob",
                   "frames 5", "remote 1 LobbyController.CmdSetHumanMech", "click LobbyController.OnClickHumanMech");
        Transform bob = Nameplate(1).transform;
        Assert.Equal(Slot("HumanMechSlot"), bob.parent);
        Assert.Equal(1, Slot("HumanMechSlot").childCount);
        Assert.False(LobbyController.isMech);

        // Both then pick human drill, and that slot holds both nameplates; Bob's keeps its text
        // when it moves.
        Play.Run("click LobbyController.OnClickHumanDrill", "remote 1 LobbyController.CmdSetHumanDrill", "frames 1");
        Assert.Equal(2, Slot("HumanDrillSlot").childCount);
        Assert.Equal("Bob", bob.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(Faction.HUMAN, LobbyController.chosenFaction);
    }

    [Fact]
    public void ALaterCopyIsPlacedByTheSyncedFlags()
    {
        Play.Start("click MainMenu.OnHostButton", "frames 10", "join", "remote 1 LobbyController.CmdSetAlienMech", "frames 1");
        TextMeshProUGUI bob = Nameplate(1);
        // as a client that joins now sees it: the nameplate still in its own lobby UI, then the controller enabled
        bob.transform.SetParent(Play.Find("LobbyUI", Play.Player(1)).transform);
        Play.Run("remote 1 NetworkPlayer.CmdLobbyMode", "frames 2");
        Assert.Equal(Slot("AlienMechSlot"), bob.transform.parent);

        // that copy enabled before the joiner's own player exists, then the joiner's controller enabled
        bob.transform.SetParent(Play.Find("LobbyUI", Play.Player(1)).transform);
        LobbyController own = Play.Player().GetComponent<LobbyController>(), other = Play.Player(1).GetComponent<LobbyController>();
        // Clearing the client connection's identity through reflection makes client 1's controller
        // re-enable as if the joiner had no player yet. The identity is then restored and the
        // host's own controller re-enabled; the nameplate must still end in the alien mech slot.
        PropertyInfo identity = typeof(NetworkConnection).GetProperty("identity");
        object ownIdentity = identity.GetValue(NetworkClient.connection);
        identity.SetValue(NetworkClient.connection, null);
        other.enabled = false;
        other.enabled = true;
        identity.SetValue(NetworkClient.connection, ownIdentity);
        own.enabled = false;
        own.enabled = true;
        Assert.Equal(Slot("AlienMechSlot"), bob.transform.parent);
    }

    [Fact]
    public void TheStartButtonShowsHalfASecondAfterBothMechSlotsHoldOne()
    {
        Play.Start("click MainMenu.OnHostButton", "frames 10", "join", "remote 1 NetworkPlayer.CmdLobbyMode", "frames 2");
        GameObject start = Play.Find("StartButton", Play.Player());
        // Hiding the button first means any later showing comes from the lobby's own check.
        start.SetActive(false);
        Play.Run("click LobbyController.OnClickHumanMech", "frames 30");
        Assert.False(start.activeSelf);

        // Still hidden 20 frames after the second mech slot fills and shown by frame 26, so the
        // delay falls between those two counts.
        Play.Run("remote 1 LobbyController.CmdSetAlienMech", "frames 20");
        Assert.False(start.activeSelf);
        Play.Run("frames 6");
        Assert.True(start.activeSelf);
    }
}
