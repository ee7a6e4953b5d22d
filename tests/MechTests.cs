/*
 * Drives the game through Play's typed commands and checks the human mech end to end: spawning,
 * walking, jumping with a cooldown, fuel boosting, charged attacks with knockback, the drill's
 * upgrade requests and payments, completed upgrades, and the end of a round. Each test starts a
 * fresh host through Play.Start, runs commands as the host player or, after "join", as client 1,
 * then reads positions, velocities, bar scales, UI text and private fields. The helpers below look
 * objects up only under a player's root, so a name shared by several players still resolves to the
 * right one.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class MechTests
{
    /// <summary>
    /// Hosts from the main menu, picks the human mech in the lobby and starts the game, with frame
    /// waits so each step can take effect before the next.
    /// </summary>
    private static readonly string[] hostMech = { "click MainMenu.OnHostButton", "frames 10", "click LobbyController.OnClickHumanMech", "click LobbyController.OnStartGame", "frames 40" };

    /// <summary>
    /// Connection 0 is the host's own player, and 1 is the client added by a "join" command; the
    /// mech is found by name under that player's root.
    /// </summary>
    private static GameObject Mech(int a_client = 0) => Play.Find("MechObject", Play.Player(a_client));

    private static Rigidbody2D Body(GameObject a_object) => a_object.GetComponent<Rigidbody2D>();

    /// <summary>
    /// Bars show their fill through local scale, so axis 0 reads x, as the upgrade bars do, and any
    /// other value reads y, as the fuel bar does.
    /// </summary>
    private static float Bar(string a_name, int a_axis = 1)
    {
        Vector3 scale = Play.Find(a_name, Play.Player()).transform.localScale;
        return a_axis == 0 ? scale.x : scale.y;
    }

    private static void Land(GameObject a_mech, float a_x)
    {
        // A height of 2.5 is the resting height the first test asserts at spawn, and zeroing
        // velocity makes the mech start from rest on the ground.
        a_mech.transform.position = new Vector3(a_x, 2.5f, 0);
        Body(a_mech).velocity = Vector2.zero;
    }

    [Fact]
    public void TheMechSpawnsAtItsSpawnWalksJumpsFromTheGroundAndBoostsOnFuel()
    {
        Play.Start(hostMech);
        Play.Run("frames 20");
        GameObject mech = Mech();
        Assert.True(Play.Player().GetComponent<MechController>().enabled);
        Assert.False(Play.Player().GetComponent<DrillController>().enabled);
        Assert.Equal("Player", Play.Player().GetComponent<PlayerInput>().defaultActionMap);
        Assert.Equal(-3f, mech.transform.position.x, 2);
        Assert.Equal(2.5f, mech.transform.position.y, 2);

        // Twenty-five frames of rightward input must carry the mech more than one unit from its
        // spawn at -3, while its height stays on the ground.
        Play.Run("input Move 1 0", "frames 25", "input Move 0 0");
        Assert.True(mech.transform.position.x > -2);
        Assert.Equal(2.5f, mech.transform.position.y, 2);

        Play.Run("input Jump 1", "frames 1");
        Assert.True(Body(mech).velocity.y > 5);

        // back on the ground within the cooldown: no jump
        Land(mech, 0);
        // Jump is released before it is pressed again, so the second press is a fresh one and only
        // the cooldown can stop it.
        Play.Run("input Jump 0", "frames 1", "input Jump 1", "frames 1");
        Assert.True(Body(mech).velocity.y < 5);

        // After thirty frames the cooldown has passed, and the same fresh press lifts the mech
        // again.
        Play.Run("input Jump 0", "frames 30", "input Jump 1", "frames 1");
        Assert.True(Body(mech).velocity.y > 5);

        // Holding jump for five frames in the air burns fuel, which the bar's y scale shows
        // dropping below 0.95.
        Play.Run("input Jump 0", "frames 30", "input Jump 1", "frames 5");
        Assert.True(Bar("FuelBar") < 0.95f);
        // A hundred frames with jump released refill the fuel to exactly 1, and the mech settles
        // back at the ground height.
        Play.Run("input Jump 0", "frames 100");
        Assert.Equal(1f, Bar("FuelBar"));
        Assert.Equal(2.5f, mech.transform.position.y, 2);
    }

    [Fact]
    public void AChargedAttackStrikesLightOrHeavyAndKnocksAnEnemyMechBack()
    {
        Play.Start(hostMech);
        // Client 1 switches to mech mode and, two frames later, sets itself up as an alien, which
        // gives the host an enemy mech.
        Play.Run("join", "remote 1 NetworkPlayer.CmdMechMode", "frames 2", "remote 1 MechController.CmdAlienSetup");
        GameObject mech = Mech(), enemy = Mech(1);
        Land(mech, 0);
        // The enemy stands 0.8 to the right, so a hit pushes it toward positive x.
        Land(enemy, 0.8f);
        Animator animator = Play.Find("HumanMechSprite", Play.Player()).GetComponent<Animator>();
        ParticleSystem charge = Play.Find("ChargeParticles", Play.Player()).GetComponent<ParticleSystem>();

        Play.Run("input Attack 1 0", "frames 10");
        Assert.True(charge.isPlaying);
        Assert.True(Play.Find("AttackDirection", Play.Player()).activeSelf);
        // A ten-frame charge released gives the light attack and stops the charge particles.
        Play.Run("input Attack 0 0", "frames 1");
        Assert.Equal("LightAttack", animator.state);
        Assert.False(charge.isPlaying);

        // Twelve frames later the hit has landed: the enemy's knockback multiplier has risen, it
        // moves right, and its health bar is not yet empty.
        Play.Run("frames 12");
        MechController target = Play.Player(1).GetComponent<MechController>();
        Assert.Equal(1.08f, Play.Field<float>(target, "knockbackMultiplier"), 3);
        Assert.True(Body(enemy).velocity.x > 0.5f);
        Assert.True(Play.Find("HealthBar", Play.Player(1)).transform.localScale.y > 0);

        // within the cooldown the stick charges nothing
        Play.Run("input Attack 1 0", "frames 5");
        Assert.False(charge.isPlaying);

        // Waiting thirty frames clears the cooldown, and a thirty-frame charge then releases as
        // the heavy attack instead of the light one.
        Play.Run("input Attack 0 0", "frames 30", "input Attack 1 0", "frames 30", "input Attack 0 0", "frames 1");
        Assert.Equal("HeavyAttack", animator.state);
    }

    [Fact]
    public void ARequestReachesTheTeamsDrillWhichPaysOnceItsInventoryCoversIt()
    {
        Play.Start("click MainMenu.OnHostButton", "frames 10", "click LobbyController.OnClickHumanDrill", "click LobbyController.OnStartGame", "frames 6", "join");
        GameObject drill = Play.Find("DrillObject", Play.Player());
        // Freezing the drill high above the ground keeps physics from moving it while the requests
        // are checked.
        drill.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
        drill.transform.position = new Vector3(0, 5, 0);
        Inventory inventory = Play.Player().GetComponent<Inventory>();
        // Adding the negative of each count empties the inventory, whatever it held at spawn.
        inventory.AddCopper(-inventory.GetCopper());
        inventory.AddIron(-inventory.GetIron());
        TextMeshProUGUI copper = Play.Find("CopperText").GetComponent<TextMeshProUGUI>(), iron = Play.Find("IronText").GetComponent<TextMeshProUGUI>();

        // A request naming the alien faction leaves the copper text without its "have / need"
        // form, so the human drill ignores it.
        Play.Run("remote 1 MechController.CmdRequestUpgrade ATTACK 0 ALIEN");
        Assert.DoesNotContain("/", copper.text);
        // The copper text shows "have / need": 0 held against 1 needed for attack level 0.
        Play.Run("remote 1 MechController.CmdRequestUpgrade ATTACK 0 HUMAN");
        Assert.Equal("0 / 1", copper.text);

        inventory.AddIron(5);
        Play.Run("remote 1 MechController.CmdRequestUpgrade ATTACK 0 HUMAN");
        Assert.Equal("0 / 0", iron.text);
        Play.Run("remote 1 MechController.CmdRequestUpgrade SPEED 1 HUMAN");
        Assert.Equal("0 / 2", copper.text);
        Assert.Equal("5 / 1", iron.text);

        // With two copper the defence request is paid: copper drops from 2 to 1, iron stays 5, and
        // both texts return to plain counts.
        inventory.AddCopper(2);
        Play.Run("remote 1 MechController.CmdRequestUpgrade DEFENCE 0 HUMAN");
        Assert.Equal("1", copper.text);
        Assert.Equal("5", iron.text);
    }

    [Fact]
    public void ACompletedUpgradeRaisesItsKindAndFillsItsBarUntilTheLastLevel()
    {
        Play.Start(hostMech);
        Play.Run("join");
        MechController mech = Play.Player().GetComponent<MechController>();
        GameObject working = Play.Find("WorkingUpgrade", Play.Player());

        // An alien completion leaves the human mech at 4, and the human attack completion below
        // lifts it to 5.
        Play.Run("remote 1 DrillController.CmdUpgradeCompleted ATTACK 0 ALIEN");
        Assert.Equal(4f, Play.Field<float>(mech, "maxAttackPower"));
        Play.Run("remote 1 DrillController.CmdUpgradeCompleted ATTACK 0 HUMAN", "remote 1 DrillController.CmdUpgradeCompleted SPEED 0 HUMAN",
                 "remote 1 DrillController.CmdUpgradeCompleted DEFENCE 0 HUMAN");
        Assert.Equal(5f, Play.Field<float>(mech, "maxAttackPower"));
        Assert.Equal(4.5f, Play.Field<float>(mech, "attackPowerBuildSpeed"));
        Assert.Equal(4.5f, Play.Field<float>(mech, "maxSpeed"));
        Assert.Equal(0.8f, Play.Field<float>(mech, "knockbackMultiplier"), 3);
        // One level gives each bar an x scale of a third, so three levels fill a bar.
        Assert.Equal(1 / 3f, Bar("AttackBar", 0), 3);
        Assert.Equal(1 / 3f, Bar("SpeedBar", 0), 3);
        Assert.Equal(1 / 3f, Bar("DefenceBar", 0), 3);

        Play.Run("remote 1 DrillController.CmdUpgradeCompleted ATTACK 1 HUMAN", "remote 1 DrillController.CmdUpgradeCompleted ATTACK 2 HUMAN");
        Assert.Equal(1f, Bar("AttackBar", 0));
        // Once attack is at its last level, a further request shows no working upgrade, while a
        // speed request still shows it under the upgrade panel.
        Play.Run("input RequestAttackUpgrade");
        Assert.False(working.activeSelf);
        Play.Run("input RequestSpeedUpgrade");
        Assert.True(working.activeSelf);
        Assert.Equal("UpgradePanel", working.transform.parent.name);
    }

    [Fact]
    public void AFallenMechEndsTheRoundOnceAndAllReturnToTheMenu()
    {
        Play.Start(hostMech);
        // Placing the mech below the ground for one frame counts as a fall, so the aliens win and
        // the mech explodes.
        Mech().transform.position = new Vector3(0, -0.5f, 0);
        Play.Run("frames 1");
        TextMeshProUGUI winner = Play.Find("WinnerText").GetComponent<TextMeshProUGUI>();
        Assert.Equal("Aliens Win", winner.text);
        Assert.Equal("Fade_In", winner.GetComponent<Animator>().state);
        Assert.True(Play.Find("ExplosionParticles", Play.Player()).GetComponent<ParticleSystem>().isPlaying);
        // A second round end naming the other side changes nothing, so a round ends only once.
        Manager.Instance().RoundEnded(Faction.HUMAN);
        Assert.Equal("Aliens Win", winner.text);

        Play.Run("frames 145");
        Assert.Equal("Fade_In", winner.GetComponent<Animator>().state);
        Play.Run("frames 10");
        Assert.Equal("Fade_Out", winner.GetComponent<Animator>().state);
        Play.Run("frames 50");
        // After the fade the menu scene is loaded again with one manager and one lobby manager,
        // and no network player remains.
        Assert.Equal(0, Host.activeScene);
        Assert.Single(Host.objects, go => go.GetComponent<Manager>() != null);
        Assert.Single(Host.objects, go => go.GetComponent<NetworkLobbyManager>() != null);
        Assert.Null(Play.Find("MyNetworkPlayer"));

        // Hosting again must reach the lobby, which shows the return left nothing behind to block
        // it.
        Play.Run("click MainMenu.OnHostButton", "frames 10");
        Assert.True(Play.Find("LobbyUI", Play.Player()).activeInHierarchy);
    }
}
