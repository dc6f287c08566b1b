using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Checks the version of each client that connects, gives it the ship it chose, and draws the
/// spectating label.
/// </summary>
public class CustomNetworkManager : NetworkManager
{
    public const short VersionCheckMsgType = MsgType.Highest + 1;

    public static CustomNetworkManager instance;

    // Ship prefabs, by the index that a client sends in its ShipSelectionMessage.
    public GameObject[] shipPrefabs;
    // This client's ship.
    public int selectedShip;
    public string spectatingText = "";

    void Start()
    {
        instance = this;
    }

    public override void OnStartServer()
    {
        NetworkServer.RegisterHandler(VersionCheckMsgType, OnServerVersionCheck);
    }

    /// <summary>
    /// The client sends its version, then asks for its player with the index of its ship.
    /// </summary>
    public override void OnClientConnect(NetworkConnection conn)
    {
        conn.Send(VersionCheckMsgType, new VersionCheckMessage { version = GameVersion.VERSION });
        ClientScene.AddPlayer(conn, 0, new ShipSelectionMessage { shipSelection = selectedShip });
    }

    private void OnServerVersionCheck(NetworkMessage netMsg)
    {
        VersionCheckMessage message = netMsg.ReadMessage<VersionCheckMessage>();
        if (message.version != GameVersion.VERSION)
        {
            Debug.LogWarning($"Connection {netMsg.conn.connectionId} refused: client version {message.version}, server version {GameVersion.VERSION}.");
            netMsg.conn.Disconnect();
        }
    }

    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
    {
        ShipSelectionMessage message = new ShipSelectionMessage();
        message.Deserialize(extraMessageReader);

        GameObject player = Instantiate(shipPrefabs[message.shipSelection], Vector3.zero, Quaternion.identity);
        player.name = "Player" + conn.connectionId;
        PlayerController playerController = player.GetComponent<PlayerController>();
        playerController.playerNameString = player.name;
        GameController gameController = playerController.GetGameController();
        player.transform.position = gameController.GetRandomSpawnPointForPlayerServer(player);

        NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        gameController.TargetSyncExistingPlayersForNewPlayer(conn);
    }

    void OnGUI()
    {
        if (spectatingText != "")
        {
            GUIStyle style = new GUIStyle();
            style.fontSize = 20;
            style.normal.textColor = Color.white;
            GUI.Label(new Rect(10, 40, 400, 30), spectatingText, style);
        }
    }
}
