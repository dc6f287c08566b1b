/*
 * Builds one of two game modes as a graph of GameObjects in two stages: first prefab templates for
 * projectiles, the bomb, the cosmetic carried items and the ships, then the placed scene objects,
 * which are the game controller, a mode-specific game state, the network manager, the UI,
 * boundaries, spawn points, an obstacle and pickups. Each ship's PlayerController is given the
 * same shared projectile and cosmetic prefabs. The constructor keeps networkManager and uiManager
 * for later use. Program calls Start once after construction, before any Join or ConnectClient,
 * and then drives the scene through those two fields.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The scene of a mode, built in code as a Unity scene file would hold it, with blank placeholder
/// objects for the art. Prefabs are templates that take no part in the scene until instantiated.
/// </summary>
public class GameScene
{
    public readonly CustomNetworkManager networkManager;
    public readonly UIManager uiManager;

    /// <summary>
    /// Clears the stand-in's scene and builds "FractureBall" or "CosmicStrike".
    /// </summary>
    public GameScene(string mode)
    {
        // The mode is checked before Host.Clear, so a bad name throws without touching whatever
        // scene is already built.
        if (mode != "FractureBall" && mode != "CosmicStrike")
        {
            throw new ArgumentException("the mode is FractureBall or CosmicStrike");
        }
        Host.Clear();

        // Prefabs
        GameObject shard = Projectile("Shard");
        shard.AddComponent<DestroyByContact>().damage = 10;
        GameObject mirvPayload = Projectile("MirvPayload");
        mirvPayload.AddComponent<DestroyByContact>().damage = 15;
        GameObject mirv = Projectile("Mirv");
        // Unlike the shard, payload and ripper, the MIRV gets no DestroyByContact. It gets
        // SpawnMirvPayload and ReflectByContact instead.
        mirv.AddComponent<SpawnMirvPayload>().delay = 1f;
        mirv.AddComponent<ReflectByContact>();
        GameObject shardBomb = Projectile("ShardBomb");
        // PlayerController.RpcCreateShardPayload reads shotSpeed from this prefab's
        // SpawnShardPayload, so that component has to stay on shardBomb.
        shardBomb.AddComponent<SpawnShardPayload>().damage = 20;
        GameObject ripper = Projectile("Ripper");
        ripper.AddComponent<DestroyByContact>().damage = 25;
        ripper.AddComponent<FixedRotator>().rotationSpeed = 720f;

        // The planted bomb is a trigger tagged Spike. CmdPlantSpike instantiates it where the
        // player stands, and CmdDefuseSpike finds it through its DetonateByTime component.
        GameObject bomb = Trigger(Host.Prefab("Bomb"), "Spike");
        DetonateByTime detonateByTime = bomb.AddComponent<DetonateByTime>();
        detonateByTime.lifetime = 45f;
        detonateByTime.impactRadius = 2f;
        detonateByTime.impactForce = 10f;
        detonateByTime.damage = 40;
        bomb.AddComponent<EnableDefuseByContactWithPlayer>();

        // The carried ball is tagged Ball but not networked, so that ResetBallAndPlayersServer
        // finds it with the player who carries it and destroys it locally.
        GameObject cosmeticBall = Host.Prefab("CosmeticBall");
        cosmeticBall.tag = "Ball";
        GameObject cosmeticSpike = Host.Prefab("CosmeticSpike");

        // The Player tag matters because DestroyByContact only damages objects with that tag. The
        // Rigidbody2D is what PlayerController reads and changes for velocity sync and knock-back.
        PlayerController Ship(GameObject ship, int maxHealth, float projectileSpeed)
        {
            ship.tag = "Player";
            ship.AddComponent<Rigidbody2D>();
            ship.AddComponent<Collider2D>();
            PlayerController playerController = ship.AddComponent<PlayerController>();
            playerController.maxHealth = maxHealth;
            playerController.projectileSpeed = projectileSpeed;
            playerController.bomb = bomb;
            playerController.mirv = mirv;
            playerController.ripper = ripper;
            playerController.cosmeticBallPrefab = cosmeticBall;
            playerController.cosmeticSpikePrefab = cosmeticSpike;
            playerController.mirvPayload = mirvPayload;
            playerController.shardBomb = shardBomb;
            playerController.shard = shard;
            return playerController;
        }
        // Health and projectile speed per ship: striker 100 and 12, tank 150 and 8, bot 100 and
        // 10. The BotController added to the bot makes TakeDamage deactivate it and respawn it on
        // the server instead of exploding it.
        GameObject striker = Ship(Host.Prefab("Striker"), 100, 12f).gameObject;
        GameObject tank = Ship(Host.Prefab("Tank"), 150, 8f).gameObject;
        GameObject bot = Ship(Host.Prefab("Bot"), 100, 10f).gameObject;
        bot.AddComponent<BotController>();

        // Scene
        GameObject gameControllerObject = Place("GameController", 0, 0);
        gameControllerObject.tag = "GameController";
        GameController gameController = gameControllerObject.AddComponent<GameController>();
        gameController.respawnDelay = 3f;
        gameController.pickupRespawnDelay = 10f;
        gameController.cameraScrollSpeed = 20f;
        gameController.botPrefab = bot;
        gameController.explosion = Expander(Host.Prefab("Explosion"));
        gameController.playerExplosion = Expander(Host.Prefab("PlayerExplosion"));
        // The controller's pickup prefabs are built the same way as the placed pickups below.
        // Ball, MIRV and repulser pickups react to overlap, while spike, shard and ripper pickups
        // react to contact.
        gameController.ball = Pickup<PickupByOverlapWithPlayer>(Host.Prefab("Ball"), "Ball");
        gameController.spike = Pickup<PickupByContactWithPlayer>(Host.Prefab("Spike"), "Spike");
        gameController.mirvPickup = Pickup<PickupByOverlapWithPlayer>(Host.Prefab("MirvPickup"), "MirvPickup");
        gameController.repulserPickup = Pickup<PickupByOverlapWithPlayer>(Host.Prefab("RepulserPickup"), "RepulserPickup");
        gameController.shardPickup = Pickup<PickupByContactWithPlayer>(Host.Prefab("ShardPickup"), "ShardPickup");
        gameController.ripperPickup = Pickup<PickupByContactWithPlayer>(Host.Prefab("RipperPickup"), "RipperPickup");

        // Only one GameState subclass is placed, so PlayerController.GetGameState, which uses
        // FindObjectOfType<GameState>, has a single candidate.
        if (mode == "FractureBall")
        {
            Place("GameState", 0, 0).AddComponent<GameStateFractureBall>();
        }
        else
        {
            Place("GameState", 0, 0).AddComponent<GameStateCosmicStrike>();
        }

        GameObject networkManagerObject = Place("NetworkManager", 0, 0);
        networkManager = networkManagerObject.AddComponent<CustomNetworkManager>();
        // The array index is the ship number that Join and ConnectClient send: 0 is the striker
        // and 1 is the tank. OnServerAddPlayer indexes this array directly, so any other number
        // falls outside it.
        networkManager.shipPrefabs = new[] { striker, tank };
        networkManagerObject.AddComponent<PingLogger>();

        // The listeners wired below are what Program's click command triggers, through
        // onClick.Invoke.
        uiManager = Place("UI", 0, 0).AddComponent<UIManager>();
        uiManager.readyButton = Place("ReadyButton", 0, 0).AddComponent<Button>();
        uiManager.readyButtonText = Place("ReadyButtonText", 0, 0).AddComponent<Text>();
        uiManager.readyButtonText.text = "Ready";
        uiManager.joinBlueButton = Place("JoinBlueButton", 0, 0).AddComponent<Button>();
        uiManager.joinRedButton = Place("JoinRedButton", 0, 0).AddComponent<Button>();
        uiManager.gameStateText = Place("GameStateText", 0, 0).AddComponent<Text>();
        uiManager.scoreText = Place("ScoreText", 0, 0).AddComponent<Text>();
        uiManager.victoryText = Place("VictoryText", 0, 0).AddComponent<Text>();
        uiManager.readyButton.onClick.AddListener(uiManager.OnReadyButtonClicked);
        uiManager.joinBlueButton.onClick.AddListener(uiManager.OnJoinBlueButtonClicked);
        uiManager.joinRedButton.onClick.AddListener(uiManager.OnJoinRedButtonClicked);

        // The boundaries enclose x from -150 to 150 and y from -50 to 50.
        Place("LeftBoundary", -150, 0);
        Place("RightBoundary", 150, 0);
        Place("TopBoundary", 0, 50);
        Place("BottomBoundary", 0, -50);
        // There are two spawn points per team, mirrored across x = 0, each tagged with its team
        // name.
        SpawnPoint("BlueSpawn1", -100, 10, "Blue");
        SpawnPoint("BlueSpawn2", -100, -10, "Blue");
        SpawnPoint("RedSpawn1", 100, 10, "Red");
        SpawnPoint("RedSpawn2", 100, -10, "Red");

        GameObject obstacle = Place("Obstacle", 0, 30);
        obstacle.tag = "Obstacle";
        obstacle.AddComponent<Collider2D>();
        obstacle.AddComponent<RandomRotator>().rotationSpeed = 30f;

        // One weapon pickup is placed in each quadrant, at (±40, ±20).
        Pickup<PickupByOverlapWithPlayer>(Place("MirvPickup", -40, 20), "MirvPickup");
        Pickup<PickupByOverlapWithPlayer>(Place("RepulserPickup", 40, 20), "RepulserPickup");
        Pickup<PickupByContactWithPlayer>(Place("ShardPickup", -40, -20), "ShardPickup");
        Pickup<PickupByContactWithPlayer>(Place("RipperPickup", 40, -20), "RipperPickup");

        if (mode == "FractureBall")
        {
            // The goals sit at x = ±140, inside the boundaries. PlayerController.OnTriggerEnter2D
            // scores when a player holding the ball enters a trigger tagged GoalBlue or GoalRed.
            Pickup<PickupByOverlapWithPlayer>(Place("Ball", 0, 0), "Ball");
            Trigger(Place("GoalBlue", -140, 0), "GoalBlue");
            Trigger(Place("GoalRed", 140, 0), "GoalRed");
        }
        else
        {
            // Where DelayedSpawnSpikeServer brings the spike back.
            Pickup<PickupByContactWithPlayer>(Place("Spike", 120, 0), "Spike");
            // The plant site is tagged Untagged so that no tag check in the shown code treats it
            // as a goal or pickup. Its behaviour comes from EnablePlantByContactWithPlayer.
            Trigger(Place("PlantSite", -60, 0), "Untagged").AddComponent<EnablePlantByContactWithPlayer>();
        }
    }

    /// <summary>
    /// The server runs before the first frame, then one frame runs.
    /// </summary>
    public void Start()
    {
        networkManager.StartServer();
        Host.Frame();
    }

    /// <summary>
    /// This machine's client connects with that ship; its player is Player0.
    /// </summary>
    public void Join(int ship)
    {
        // OnClientConnect reads selectedShip when the client connects, so it is set before
        // StartClient.
        networkManager.selectedShip = ship;
        networkManager.StartClient();
    }

    /// <summary>
    /// Another client connects and sends what its network manager sends: its version, then its
    /// ship. Its player is named Player and the connection id.
    /// </summary>
    public NetworkConnection ConnectClient(int ship, string version)
    {
        // This follows the same order as CustomNetworkManager.OnClientConnect, sending the version
        // before the player request. A version that differs from GameVersion.VERSION makes
        // OnServerVersionCheck log a warning and disconnect.
        NetworkConnection conn = Host.ConnectClient();
        conn.Send(CustomNetworkManager.VersionCheckMsgType, new VersionCheckMessage { version = version });
        ClientScene.AddPlayer(conn, 0, new ShipSelectionMessage { shipSelection = ship });
        return conn;
    }

    private static GameObject Place(string name, float x, float y)
    {
        GameObject obj = new GameObject(name);
        obj.transform.position = new Vector3(x, y, 0);
        return obj;
    }

    private static GameObject Trigger(GameObject obj, string tag)
    {
        obj.tag = tag;
        obj.AddComponent<Collider2D>().isTrigger = true;
        return obj;
    }

    /// <summary>
    /// Adds the pickup behaviour on top of a tagged trigger collider.
    /// </summary>
    private static GameObject Pickup<T>(GameObject obj, string tag) where T : NetworkBehaviour
    {
        Trigger(obj, tag).AddComponent<T>();
        return obj;
    }

    /// <summary>
    /// IgnoreCollisionWithSpawner's spawnedBy is filled in later, by CmdFire or the payload Rpcs.
    /// RepulseProjectilesServer finds projectiles through this same component.
    /// </summary>
    private static GameObject Projectile(string name)
    {
        GameObject projectile = Host.Prefab(name);
        projectile.AddComponent<Rigidbody2D>();
        projectile.AddComponent<Collider2D>();
        projectile.AddComponent<IgnoreCollisionWithSpawner>().duration = 0.5f;
        return projectile;
    }

    private static GameObject Expander(GameObject explosion)
    {
        explosion.AddComponent<FixedExpander>().expansionSpeed = 2f;
        return explosion;
    }

    /// <summary>
    /// The tag is the team name, Blue or Red. NetworkStartPosition marks the object as a spawn
    /// position.
    /// </summary>
    private static void SpawnPoint(string name, float x, float y, string team)
    {
        GameObject spawnPoint = Place(name, x, y);
        spawnPoint.tag = team;
        spawnPoint.AddComponent<NetworkStartPosition>();
    }
}
