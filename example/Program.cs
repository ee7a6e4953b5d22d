// The host: starts the engine stand-in with the scenes of Scenes.cs and takes typed commands, one a
// line, until quit, the end of input or Application.Quit. What a command causes is printed after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Commands
{
    public static void Main()
    {
        Scenes.Start();
        string line;
        while (!Host.quitRequested && (line = System.Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Run(line);
        }
        if (Host.quitRequested) System.Console.WriteLine("Application quit");
    }

    /*
     * Runs one typed command; a mistake in it is printed, not thrown
     */
    public static void Run(string a_line)
    {
        string[] words = a_line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        try
        {
            Execute(words);
        }
        catch (Exception e)
        {
            if (e is TargetInvocationException) e = e.InnerException;
            System.Console.WriteLine(e.GetType().Name + ": " + e.Message);
        }
    }

    private static void Execute(string[] a_words)
    {
        string[] rest = a_words[1..];
        switch (a_words[0])
        {
            case "click":
                Click(rest[0], rest[1..]);
                break;
            case "text":
                InputField field = Named(rest[0]).GetComponent<InputField>();
                field.text = string.Join(" ", rest[1..]);
                field.onEndEdit?.Invoke();
                break;
            case "slider":
                Named(rest[0]).GetComponent<Slider>().value = Number(rest[1]);
                break;
            case "mouse":
                Input.mousePosition = new Vector3(Number(rest[0]), Number(rest[1]), 0);
                break;
            case "press":
                Input.Press();
                break;
            case "touch":
                Vector2[] touches = new Vector2[rest.Length / 2];
                for (int i = 0; i < touches.Length; i++) touches[i] = new Vector2(Number(rest[2 * i]), Number(rest[2 * i + 1]));
                Input.SetTouches(touches);
                break;
            case "input":
                object value = rest.Length >= 3 ? new Vector2(Number(rest[1]), Number(rest[2])) : rest.Length == 2 ? Number(rest[1]) : null;
                NetworkClient.connection.identity.GetComponent<PlayerInput>().Send(rest[0], value);
                break;
            case "mobile":
                Application.isMobilePlatform = bool.Parse(rest[0]);
                break;
            case "join":
                System.Console.WriteLine("Client " + NetworkManager.singleton.JoinClient() + " joined");
                break;
            case "remote":
                Remote(int.Parse(rest[0]), rest[1], rest[2..]);
                break;
            case "frames":
                for (int i = int.Parse(rest[0]); i > 0 && !Host.quitRequested; i--) Host.Step();
                break;
            case "show":
                Show(rest.Length > 0 ? rest[0] : null);
                break;
            case "scene":
                if (int.TryParse(rest[0], out int index)) UnityEngine.SceneManagement.SceneManager.LoadScene(index);
                else UnityEngine.SceneManagement.SceneManager.LoadScene(rest[0]);
                Host.Step();
                break;
            default:
                System.Console.WriteLine("Unknown command " + a_words[0]);
                break;
        }
    }

    private static float Number(string a_word) => float.Parse(a_word, CultureInfo.InvariantCulture);

    private static GameObject Named(string a_name)
    {
        GameObject found = null;
        foreach (GameObject go in Host.objects)
        {
            if (go.name == a_name && (found == null || go.activeInHierarchy && !found.activeInHierarchy)) found = go;
        }
        return found ?? throw new ArgumentException("no object named " + a_name);
    }

    private static (Type type, string method) Split(string a_typeAndMethod)
    {
        string[] parts = a_typeAndMethod.Split('.');
        Type type = typeof(Manager).Assembly.GetType(parts[0]) ?? throw new ArgumentException("no script " + parts[0]);
        return (type, parts[1]);
    }

    /*
     * A UI event: the public method on the enabled instance, the local player's where there are several
     */
    private static void Click(string a_typeAndMethod, string[] a_args)
    {
        (Type type, string name) = Split(a_typeAndMethod);
        Behaviour target = null;
        foreach (GameObject go in Host.objects)
        {
            if (go.GetComponent(type) is Behaviour b && b.enabled && go.activeInHierarchy && (target == null || b is NetworkBehaviour n && n.hasAuthority)) target = b;
        }
        if (target == null) throw new ArgumentException("no enabled " + type.Name);
        Invoke(target, type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public), a_args);
    }

    /*
     * Another client's command arrives at its player on the host
     */
    private static void Remote(int a_client, string a_typeAndMethod, string[] a_args)
    {
        (Type type, string name) = Split(a_typeAndMethod);
        Component target = NetworkServer.connections[a_client].identity.gameObject.GetComponent(type);
        Invoke(target, type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), a_args);
    }

    private static void Invoke(Component a_target, MethodInfo a_method, string[] a_words)
    {
        List<object> args = new List<object>();
        int w = 0;
        foreach (ParameterInfo p in a_method.GetParameters())
        {
            Type t = p.ParameterType;
            if (t == typeof(Vector2)) args.Add(new Vector2(Number(a_words[w++]), Number(a_words[w++])));
            else if (t.IsEnum) args.Add(Enum.Parse(t, a_words[w++]));
            else if (t == typeof(GameObject)) args.Add(Named(a_words[w++]));
            else if (t == typeof(string)) args.Add(a_words[w++]);
            else args.Add(Convert.ChangeType(a_words[w++], t, CultureInfo.InvariantCulture));
        }
        a_method.Invoke(a_target, args.ToArray());
    }

    /*
     * The screen: the active scene, then each active object with its position and what it shows
     */
    private static void Show(string a_name)
    {
        System.Console.WriteLine("scene " + Host.activeScene + " " + new UnityEngine.SceneManagement.Scene(Host.activeScene).name);
        foreach (GameObject go in Host.objects)
        {
            if (a_name == null ? go.transform.parent == null : go.name == a_name && go.activeInHierarchy) Show(go, "");
        }
    }

    private static void Show(GameObject a_object, string a_indent)
    {
        if (!a_object.activeSelf) return;
        Vector3 p = a_object.transform.position;
        string line = a_indent + a_object.name + string.Format(CultureInfo.InvariantCulture, " ({0:F2}, {1:F2})", p.x, p.y);
        Vector3 s = a_object.transform.localScale;
        if (s.x != 1 || s.y != 1) line += string.Format(CultureInfo.InvariantCulture, " scale=({0:F2}, {1:F2})", s.x, s.y);
        if (a_object.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI text) line += " text=\"" + text.text + "\"";
        if (a_object.GetComponent<InputField>() is InputField field) line += " input=\"" + field.text + "\"";
        if (a_object.GetComponent<Slider>() is Slider slider) line += " value=" + slider.value.ToString(CultureInfo.InvariantCulture);
        if (a_object.GetComponent<Button>() is Button button) line += button.interactable ? " button" : " button(disabled)";
        if (a_object.GetComponent<Image>() is Image image) line += " sprite=" + image.sprite?.name + " fill=" + image.fillAmount.ToString("F2", CultureInfo.InvariantCulture);
        if (a_object.GetComponent<Animator>() is Animator animator && animator.state != "") line += " anim=" + animator.state;
        System.Console.WriteLine(line);
        int children = a_object.transform.childCount;
        if (children > 20)
        {
            System.Console.WriteLine(a_indent + "  [" + children + " objects]");
            return;
        }
        for (int i = 0; i < children; i++) Show(a_object.transform.GetChild(i).gameObject, a_indent + "  ");
    }
}
