/*
 * Reads the host's event script from standard input, skips blank lines and lines starting with #,
 * echoes each remaining line with "> " and dispatches it by its first word in Run. An exception
 * from any command is printed as "cannot run: ..." and the loop continues, so one bad line does
 * not end the script. The "as" command calls a public PlayerController method by reflection, with
 * arguments parsed to each parameter's type. The "show" and "screen" commands print object fields
 * and UI state.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds a mode's scene, starts the server, runs one frame, then plays the
/// host's events read from standard input, one a line (see README.md).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // With the invariant culture, float.Parse and the printed vectors use "." as the decimal
        // point whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Exit code 2 means bad usage. Arguments after the mode are not checked here; the -bots
        // list is read from the process command line by CommandLineHandler.GetBotNamesList.
        if (args.Length == 0 || (args[0] != "FractureBall" && args[0] != "CosmicStrike"))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- FractureBall|CosmicStrike [-bots NAME,NAME...] < script");
            return 2;
        }
        GameScene scene = new GameScene(args[0]);
        scene.Start();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                // RemoveEmptyEntries lets repeated spaces pass, and words[0] always exists because
                // blank lines were already skipped.
                Run(scene, line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e)
            {
                // MethodInfo.Invoke wraps an exception thrown by the called method in
                // TargetInvocationException, so the inner exception's message is the one shown.
                Console.WriteLine("cannot run: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            }
        }
        return 0;
    }

    private static void Run(GameScene scene, string[] words)
    {
        string command = words[0];
        int count = words.Length - 1;
        if (command == "join" && count == 1)
        {
            if (NetworkClient.active)
            {
                throw new InvalidOperationException("this machine's client is already connected");
            }
            scene.Join(int.Parse(words[1]));
        }
        else if (command == "connect" && (count == 1 || count == 2))
        {
            // The version defaults to the server's own. For example, "connect 1 old" sends "old"
            // and gets refused. The printed id is what "as" accepts as its first argument.
            NetworkConnection conn = scene.ConnectClient(int.Parse(words[1]), count == 2 ? words[2] : GameVersion.VERSION);
            Console.WriteLine($"connection {conn.connectionId}");
        }
        else if (command == "as" && count >= 2)
        {
            // Example: "as 1 CmdChangeTeams Blue" finds connection 1's player, finds
            // CmdChangeTeams with one parameter (count - 2 = 1) and passes "Blue" converted to
            // string.
            PlayerController player = FindPlayer(words[1]);
            MethodInfo method = typeof(PlayerController).GetMethod(words[2]);
            if (method == null || method.GetParameters().Length != count - 2)
            {
                throw new ArgumentException($"PlayerController has no {words[2]} with {count - 2} arguments");
            }
            object[] arguments = method.GetParameters().Select((p, i) => Parse(words[3 + i], p.ParameterType)).ToArray();
            method.Invoke(player, arguments);
        }
        else if (command == "click" && count == 1)
        {
            UIManager ui = scene.uiManager;
            Button button = words[1] == "Ready" ? ui.readyButton : words[1] == "JoinBlue" ? ui.joinBlueButton : words[1] == "JoinRed" ? ui.joinRedButton : null;
            if (button == null)
            {
                throw new ArgumentException("the buttons are Ready, JoinBlue and JoinRed");
            }
            // A hidden button is refused, just as it could not be clicked on screen.
            if (!button.gameObject.activeSelf)
            {
                throw new InvalidOperationException($"the {words[1]} button is hidden");
            }
            button.onClick.Invoke();
        }
        else if (command == "key" && count == 1)
        {
            // "key" holds the key for one frame time, while "hold" takes a duration in seconds.
            Host.HoldKey(Enum.Parse<KeyCode>(words[1]), Host.frameTime);
        }
        else if (command == "hold" && count == 2)
        {
            Host.HoldKey(Enum.Parse<KeyCode>(words[1]), float.Parse(words[2]));
        }
        else if (command == "wait" && count == 1)
        {
            Host.Run(float.Parse(words[1]));
        }
        else if (command == "move" && count == 3)
        {
            Find(words[1]).transform.position = new Vector3(float.Parse(words[2]), float.Parse(words[3]), 0);
        }
        else if ((command == "touch" || command == "part") && count == 2)
        {
            GameObject a = Find(words[1]);
            GameObject b = Find(words[2]);
            // Both Touch and Part return null on success, or otherwise a reason that is printed.
            string refused = command == "touch" ? Host.Touch(a, b) : Host.Part(a, b);
            if (refused != null)
            {
                Console.WriteLine("no contact: " + refused);
            }
        }
        else if (command == "show" && count == 1)
        {
            // Unlike the other commands, show also finds an inactive object, such as a spectator.
            Show(Host.Objects.LastOrDefault(o => o.name == words[1]) ?? throw new ArgumentException($"no object named {words[1]}"));
        }
        else if (command == "screen" && count == 0)
        {
            Screen(scene.uiManager);
        }
        else
        {
            throw new ArgumentException("unknown command or wrong number of arguments (see README.md)");
        }
    }

    /// <summary>
    /// GameObject.Find only returns active objects, which is why "show" searches Host.Objects
    /// instead.
    /// </summary>
    private static GameObject Find(string name)
    {
        GameObject obj = GameObject.Find(name);
        if (obj == null)
        {
            throw new ArgumentException($"no active object named {name}");
        }
        return obj;
    }

    /// <summary>
    /// The player of a connection id, or the PlayerController of the object of that name.
    /// </summary>
    private static PlayerController FindPlayer(string who)
    {
        // A numeric word is always taken as a connection id, never as an object name. The index is
        // range-checked before use, and a null slot or a connection without a player is reported
        // as having no player.
        if (int.TryParse(who, out int connectionId))
        {
            NetworkConnection conn = connectionId >= 0 && connectionId < NetworkServer.connections.Count ? NetworkServer.connections[connectionId] : null;
            if (conn == null || conn.playerControllers.Count == 0)
            {
                throw new ArgumentException($"connection {connectionId} has no player");
            }
            return conn.playerControllers[0].GetComponent<PlayerController>();
        }
        PlayerController player = Find(who).GetComponent<PlayerController>();
        if (player == null)
        {
            throw new ArgumentException($"{who} has no PlayerController");
        }
        return player;
    }

    private static object Parse(string text, Type type)
    {
        // GameObject parameters are looked up by active object name. Anything else goes through
        // Convert.ChangeType, so int, float, bool and string work, but a Vector2 parameter throws.
        return type == typeof(GameObject) ? Find(text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    private static void Show(GameObject obj)
    {
        Transform t = obj.transform;
        Console.WriteLine($"{obj.name}: active {obj.activeSelf}, tag {obj.tag}, position {t.position}, rotation {t.rotation.eulerAngles}, scale {t.localScale}");
        // GetComponentsInChildren includes the object's own components. Transforms are skipped
        // because the header line already prints position, rotation and scale.
        foreach (Component component in t.GetComponentsInChildren<Component>())
        {
            if (component is Transform)
            {
                continue;
            }
            Type type = component.GetType();
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => $"{f.Name} {Format(f.GetValue(component))}");
            // Only value-type properties declared on the component's own class are listed, which
            // keeps out inherited properties.
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.PropertyType.IsValueType)
                .Select(p => $"{p.Name} {Format(p.GetValue(component))}");
            Console.WriteLine($"  {type.Name}: {string.Join(", ", fields.Concat(properties))}");
        }
    }

    private static string Format(object value)
    {
        switch (value)
        {
            case null:
                return "null";
            case UnityEngine.Object obj:
                // A destroyed Unity object compares equal to null through Unity's overloaded ==,
                // so it prints "null". A component prints its GameObject's name.
                return obj == null ? "null" : obj is Component component ? component.gameObject.name : obj.name;
            case string text:
                return "\"" + text + "\"";
            // The string case comes first because a string is also IEnumerable and would otherwise
            // print as a list of characters.
            case IEnumerable items:
                return "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]";
            default:
                return value.ToString();
        }
    }

    private static void Screen(UIManager ui)
    {
        Console.WriteLine($"  game state: {ui.gameStateText.text}");
        Console.WriteLine($"  score: {ui.scoreText.text}");
        Console.WriteLine($"  victory: {ui.victoryText.text}");
        // Hidden buttons become null and are filtered out of the printed list.
        string[] buttons =
        {
            ui.readyButton.gameObject.activeSelf ? $"Ready ({ui.readyButtonText.text})" : null,
            ui.joinBlueButton.gameObject.activeSelf ? "JoinBlue" : null,
            ui.joinRedButton.gameObject.activeSelf ? "JoinRed" : null
        };
        Console.WriteLine($"  buttons: {string.Join(", ", buttons.Where(b => b != null))}");
        foreach (string label in Host.Labels)
        {
            Console.WriteLine($"  label: {label}");
        }
    }
}
