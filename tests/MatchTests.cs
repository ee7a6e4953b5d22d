/*
 * Plays whole matches from hosting onward with scripted Play commands and checks the map, the ore
 * field, the drill's movement, boosting, ore pickup and knockback. Tests that need a drill share
 * hostDrill, which hosts, picks human drill and starts the game. OreField replays that start with
 * a fixed seed and records the ore laid out. Drill and Body read back the host's drill object and
 * a rigid body for assertions, and several tests freeze the body so that only the test moves it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class MatchTests
{
    private static readonly string[] hostDrill = { "click MainMenu.OnHostButton", "frames 10", "click LobbyController.OnClickHumanDrill", "click LobbyController.OnStartGame" };

    private static GameObject Drill() => Play.Find("DrillObject", Play.Player());

    private static Rigidbody2D Body(GameObject a_object) => a_object.GetComponent<Rigidbody2D>();

    /// <summary>
    /// Starts a new match each call and fixes the seed to 1234 with a remote command. It records
    /// the tag and position of each child of Resources in child order, so two calls can be compared
    /// item by item.
    /// </summary>
    private static List<(string tag, Vector3 position)> OreField()
    {
        Play.Start(hostDrill);
        Play.Run("remote 0 ResourceManager.CmdSetSeed 1234", "frames 2");
        List<(string, Vector3)> ores = new List<(string, Vector3)>();
        Transform parent = Play.Find("Resources").transform;
        for (int i = 0; i < parent.childCount; i++) ores.Add((parent.GetChild(i).tag, parent.GetChild(i).position));
        return ores;
    }

    [Fact]
    public void StartSendsTheSeedAndMapThenEachClassSpawnsOnTheMap()
    {
        Play.Start("click MainMenu.OnHostButton", "frames 10", "click LobbyController.OnClickHumanDrill", "click LobbyController.OnSelectMap 2", "click LobbyController.OnStartGame");
        ResourceManager resources = Play.Player().GetComponent<ResourceManager>();
        Assert.Equal(8, Play.Field<int>(resources, "mapIndex"));
        Assert.InRange(Play.Field<float>(resources, "noiseSeed"), 0.0001f, 10000f);

        Play.Run("frames 1");
        Assert.Equal(5, Host.activeScene);
        Play.Run("frames 5");
        Assert.NotNull(Play.Find("Map3"));
        Assert.True(Play.Player().GetComponent<DrillController>().enabled);
        Assert.False(Play.Player().GetComponent<LobbyController>().enabled);
        Assert.False(Play.Player().GetComponent<MechController>().enabled);
        Assert.Null(Play.Player().GetComponent<PlayerInput>().defaultActionMap);
    }

    [Fact]
    public void TheSameSeedLaysOutTheSameFieldOfAllFourKindsInsideTheBounds()
    {
        List<(string tag, Vector3 position)> field = OreField();
        // List equality is ordered, so the same seed must produce the same ore in the same order
        // and at the same positions.
        Assert.Equal(field, OreField());

        Dictionary<string, int> counts = new Dictionary<string, int> { ["Copper"] = 0, ["Iron"] = 0, ["Gold"] = 0, ["Diamond"] = 0 };
        HashSet<Vector3> cells = new HashSet<Vector3>();
        foreach ((string tag, Vector3 position) in field)
        {
            // A tag outside the four kinds makes this indexer throw, which fails the test.
            counts[tag]++;
            // HashSet.Add returns false on an exact repeat, so no two ores may share a position.
            Assert.True(cells.Add(position));
            Assert.InRange(position.x, -24.9f, 25.1f);
            Assert.InRange(position.y, -20f, -0.3f);
        }
        Assert.All(counts.Values, count => Assert.True(count > 0));
    }

    [Fact]
    public void AMechPlacesNoOreAndAMapIndexOutsideTheBuildListIsRefused()
    {
        Play.Start("click MainMenu.OnHostButton", "frames 10", "click LobbyController.OnClickHumanMech", "click LobbyController.OnStartGame", "frames 6");
        Assert.NotNull(Play.Find("Map1"));
        Assert.Null(Play.Find("Resources"));

        ResourceManager resources = Play.Player().GetComponent<ResourceManager>();
        // A map index of 9 through the command, and -1 and 99 through SetMap, must all leave
        // mapIndex at the 6 this match set.
        Play.Run("remote 0 ResourceManager.CmdSetMap 9", "remote 0 ResourceManager.SetMap -1", "remote 0 ResourceManager.SetMap 99");
        Assert.Equal(6, Play.Field<int>(resources, "mapIndex"));
    }

    [Fact]
    public void TheDrillSteersDrivesUndergroundFallsAboveWrapsAndBoostsOnAFullBar()
    {
        Play.Start(hostDrill);
        Play.Run("frames 6", "mouse 400 100", "frames 1");
        GameObject drill = Drill();
        Vector3 camera = Camera.main.transform.position;
        // One frame after the mouse moves, the camera must not yet sit exactly 5 units behind the
        // drill.
        Assert.True(Vector3.Distance(camera, drill.transform.position + new Vector3(0, 0, -5)) > 0.05f);

        drill.transform.position = new Vector3(0, -5, 0);
        Play.Run("frames 100");
        // With the mouse at screen y 100, 100 frames turn the drill to point down (up.y below
        // -0.9); it then sinks more than a unit in 20 frames.
        Assert.True(drill.transform.up.y < -0.9f);
        float y = drill.transform.position.y;
        Play.Run("frames 20");
        Assert.True(drill.transform.position.y < y - 1);

        drill.transform.position = new Vector3(0, 0.5f, 0);
        Body(drill).velocity = Vector2.zero;
        Play.Run("mouse 400 599", "frames 5");
        // At y 0.5 the drill is above ground and must be falling within 5 frames.
        Assert.True(drill.transform.position.y < 0.5f && Body(drill).velocity.y < 0);

        drill.transform.position = new Vector3(25.5f, -5, 0);
        Play.Run("frames 1");
        // Placed past the right edge at x 25.5, the drill must reappear between -25 and -24 after
        // one frame.
        Assert.InRange(drill.transform.position.x, -25f, -24f);

        float speed = Body(drill).velocity.magnitude;
        Play.Run("press", "frames 2");
        // The first press adds more than 5 to the speed and empties the bar below 0.1. A second
        // press with the bar empty cannot lift the speed from zero to 1.
        Assert.True(Body(drill).velocity.magnitude > speed + 5);
        Assert.True(Play.Find("BoostBar").GetComponent<Image>().fillAmount < 0.1f);
        Body(drill).velocity = Vector2.zero;
        Play.Run("press", "frames 2");
        Assert.True(Body(drill).velocity.magnitude < 1);

        // the camera eases onto the held drill, then locks to it
        Body(drill).constraints = RigidbodyConstraints2D.FreezeAll;
        Play.Run("frames 60");
        drill.transform.position += new Vector3(1, 0, 0);
        Play.Run("frames 1");
        Assert.Equal(drill.transform.position + new Vector3(0, 0, -5), Camera.main.transform.position);
    }

    [Fact]
    public void OnAMobilePlatformATouchSteersAndASecondTouchBoosts()
    {
        Play.Start(hostDrill);
        // The mouse is put at the opposite screen edge from the touch, so a downward heading shows
        // that the touch, not the mouse, steers on mobile.
        Play.Run("frames 6", "mobile true", "mouse 400 599", "touch 400 100", "frames 40");
        GameObject drill = Drill();
        Assert.True(drill.transform.up.y < -0.9f);

        float speed = Body(drill).velocity.magnitude;
        // Two touches at once must boost like a press does.
        Play.Run("touch 400 100 600 300", "frames 2");
        Assert.True(Body(drill).velocity.magnitude > speed + 5);
    }

    [Fact]
    public void DrivingOverOreCountsItOnceShowsTheCountsAndRemovesIt()
    {
        Play.Start(hostDrill);
        Play.Run("remote 0 ResourceManager.CmdSetSeed 1234", "frames 6");
        Transform ore = null;
        // Keeps the last object tagged Gold; seed 1234 is the one the field test shows lays out
        // every kind.
        foreach (GameObject go in Host.objects)
        {
            if (go.tag == "Gold") ore = go.transform;
        }
        GameObject drill = Drill();
        // Frozen so the drill stays on the ore for the three frames.
        Body(drill).constraints = RigidbodyConstraints2D.FreezeAll;
        drill.transform.position = ore.position;
        Inventory inventory = Play.Player().GetComponent<Inventory>();
        int gold = inventory.GetGold();
        Play.Run("frames 3");
        Assert.Equal(gold + 1, inventory.GetGold());
        Assert.Equal((gold + 1).ToString(), Play.Find("GoldText").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(inventory.GetCopper().ToString(), Play.Find("CopperText").GetComponent<TextMeshProUGUI>().text);
        // The picked-up ore must have been removed.
        Assert.True(ore == null);

        // the drill may have met ore where it spawned
        int copper = inventory.GetCopper(), iron = inventory.GetIron();
        inventory.AddCopper(0);
        inventory.AddIron(-2 - iron);
        Assert.Equal(copper, inventory.GetCopper());
        Assert.Equal(-2, inventory.GetIron());
    }

    [Fact]
    public void DrivingIntoAnEnemyDrillKnocksItBack()
    {
        Play.Start(hostDrill);
        // A second client joins in drill mode as the alien side, and the mouse is moved to the
        // right of the screen.
        Play.Run("join", "remote 1 NetworkPlayer.CmdDrillMode", "frames 6", "remote 1 DrillController.CmdAlienSetup", "mouse 800 300");
        GameObject drill = Drill();
        GameObject enemy = Play.Find("DrillObject", Play.Player(1));
        Play.Player().GetComponent<DrillController>().SetHeading(new Vector2(1, 0));
        // The drill is held still heading right with the enemy 0.4 units to its right and at rest.
        // One frame must push the enemy right faster than 0.5.
        Body(drill).constraints = RigidbodyConstraints2D.FreezeAll;
        drill.transform.position = new Vector3(0, -5, 0);
        enemy.transform.position = new Vector3(0.4f, -5, 0);
        Body(enemy).velocity = Vector2.zero;
        Play.Run("frames 1");
        Assert.True(Body(enemy).velocity.x > 0.5f);
    }
}
