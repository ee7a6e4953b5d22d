// The one helper: a fresh host for each test, driven by the example's typed commands.
using System.IO;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    /*
     * A fresh program at the main menu, then the commands; returns what they printed
     */
    public static string Start(params string[] a_commands)
    {
        LobbyController.isMech = false;
        LobbyController.chosenFaction = Faction.NULL;
        Scenes.Start();
        return Run(a_commands);
    }

    public static string Run(params string[] a_commands)
    {
        TextWriter console = System.Console.Out;
        StringWriter output = new StringWriter();
        System.Console.SetOut(output);
        try
        {
            foreach (string command in a_commands) Commands.Run(command);
        }
        finally
        {
            System.Console.SetOut(console);
        }
        return output.ToString();
    }

    public static GameObject Find(string a_name, GameObject a_under = null)
    {
        foreach (GameObject go in Host.objects)
        {
            if (go.name == a_name && (a_under == null || go.transform.root == a_under.transform)) return go;
        }
        return null;
    }

    public static GameObject Player(int a_client = 0) => NetworkServer.connections[a_client].identity.gameObject;

    public static T Field<T>(object a_target, string a_name) => (T)Scenes.Field(a_target, a_name).GetValue(a_target);
}
