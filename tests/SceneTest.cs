using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The stand-in's scene and clock are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds a mode's scene as the example does, and plays the host's part on it.
/// </summary>
public abstract class SceneTest
{
    protected GameScene scene;
    protected UIManager ui => scene.uiManager;
    protected static GameState State => Object.FindObjectOfType<GameState>();
    protected static GameController Controller => Object.FindObjectOfType<GameController>();

    protected void Build(string mode)
    {
        scene = new GameScene(mode);
        scene.Start();
    }

    protected static GameObject Find(string name)
    {
        return GameObject.Find(name);
    }

    protected static int Count(string name)
    {
        return Object.FindObjectsOfType<Transform>().Count(t => t.gameObject.name == name);
    }

    /// <summary>
    /// Another client connects with that ship and takes that team.
    /// </summary>
    protected PlayerController Connect(string team, int ship = 0)
    {
        PlayerController player = Find("Player" + scene.ConnectClient(ship, GameVersion.VERSION).connectionId).GetComponent<PlayerController>();
        player.CmdChangeTeams(team);
        return player;
    }

    /// <summary>
    /// Other clients of these teams connect, then all get ready.
    /// </summary>
    protected PlayerController[] StartMatch(params string[] teams)
    {
        PlayerController[] players = teams.Select(team => Connect(team)).ToArray();
        foreach (PlayerController player in players)
        {
            player.CmdSetReady(true);
        }
        return players;
    }

    /// <summary>
    /// This machine's client joins that team and gets ready through its buttons.
    /// </summary>
    protected PlayerController JoinAndReady(string team)
    {
        scene.Join(0);
        (team == "Blue" ? ui.joinBlueButton : ui.joinRedButton).onClick.Invoke();
        ui.readyButton.onClick.Invoke();
        return Find("Player0").GetComponent<PlayerController>();
    }

    /// <summary>
    /// What GameController.Start does with the names after -bots.
    /// </summary>
    protected static void SpawnBots(params string[] names)
    {
        typeof(GameController).GetMethod("SpawnInitialServerBots", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(Controller, new object[] { names.ToList() });
    }

    protected static void Press(KeyCode key)
    {
        Host.HoldKey(key, Host.frameTime);
    }
}
