using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A ship of a team, or a bot: its team, health, the ball or spike it carries and the weapons it
/// has picked up. Fields that end in Server are the server's; the others are this client's copies.
/// </summary>
public class PlayerController : NetworkBehaviour
{
    public int maxHealth = 100;
    [SyncVar]
    public int health;

    // Prefabs set in the Inspector.
    public GameObject bomb;
    public GameObject mirv;
    public GameObject ripper;
    public GameObject cosmeticBallPrefab;
    public GameObject cosmeticSpikePrefab;
    public GameObject mirvPayload;
    public GameObject shardBomb;
    public GameObject shard;
    public float projectileSpeed = 10f;
    public float repulseRadius = 5f;

    public string teamColor = "";
    [SyncVar]
    public string teamColorServer = "";
    [SyncVar]
    public string playerNameString = "";

    public bool respawnPending;
    public Vector3 targetNetworkPosition;
    public Vector2 targetNetworkVelocity;

    [SyncVar]
    public bool hasBallServer;
    public bool hasBall;
    public bool hasSpikeServer;
    public bool hasSpike;
    public bool plantingSpikeServer;
    public bool defusingSpikeServer;

    // Tags of the weapon pickups, oldest first.
    [NonSerialized]
    public List<string> inventory = new List<string>();

    private bool atPlantSite;
    private bool atDefuseSite;
    private GameObject cosmeticBall;
    private GameObject cosmeticSpike;

    public override void OnStartServer()
    {
        health = maxHealth;
        targetNetworkPosition = transform.position;
    }

    void Update()
    {
        // The server's position and velocity are what remote copies sync to.
        if (isServer)
        {
            targetNetworkPosition = transform.position;
            targetNetworkVelocity = GetComponent<Rigidbody2D>().velocity;
        }
        // The cosmetic ball and spike are carried with the player.
        if (cosmeticBall != null)
        {
            cosmeticBall.transform.position = transform.position;
        }
        if (cosmeticSpike != null)
        {
            cosmeticSpike.transform.position = transform.position;
        }

        if (!isLocalPlayer)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.E))
        {
            if (hasSpike && atPlantSite)
            {
                CmdPlantSpike();
            }
            else if (atDefuseSite)
            {
                CmdDefuseSpike();
            }
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            CmdFire();
        }
    }

    /// <summary>
    /// A player carrying the ball into a goal scores for the other team.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collider2D)
    {
        if (isServer && hasBallServer && (collider2D.CompareTag("GoalBlue") || collider2D.CompareTag("GoalRed")))
        {
            GameState gameState = GetGameState();
            gameState.ScoreGoal(collider2D.tag);
            gameState.ResetBallAndPlayersServer();
        }
    }

    public GameState GetGameState()
    {
        return FindObjectOfType<GameState>();
    }

    public GameController GetGameController()
    {
        return FindObjectOfType<GameController>();
    }

    [Command]
    public void CmdSetReady(bool ready)
    {
        GetGameState().SetReady(connectionToClient.connectionId, ready, teamColorServer);
    }

    [Command]
    public void CmdChangeTeams(string color)
    {
        teamColorServer = color;
        teamColor = color;
    }

    [Command]
    public void CmdEnterSpectatorMode(GameObject player)
    {
        GetGameController().RpcBroadcastEnterSpectatorMode(player);
    }

    [Command]
    public void CmdExitSpectatorMode(GameObject player)
    {
        GameController gameController = GetGameController();
        gameController.RpcBroadcastExitSpectatorMode(player, gameController.GetRandomSpawnPointForPlayerServer(player));
    }

    [Command]
    public void CmdResetPlayer(GameObject player)
    {
        player.GetComponent<PlayerController>().ResetPlayerServer();
    }

    public void ResetPlayer()
    {
        health = maxHealth;
    }

    /// <summary>
    /// The server's reset is the client's: health back to its maximum.
    /// </summary>
    [Server]
    public void ResetPlayerServer()
    {
        ResetPlayer();
    }

    /// <summary>
    /// At no health the player dies, once: a bot is deactivated and respawned by the server, any
    /// other player explodes on every client; both come back at a spawn point of their team.
    /// </summary>
    [Server]
    public void TakeDamage(int damage)
    {
        if (health <= 0)
        {
            return;
        }
        health -= damage;
        if (health > 0)
        {
            return;
        }
        GameController gameController = GetGameController();
        Vector3 spawnPoint = gameController.GetRandomSpawnPointForPlayerServer(gameObject);
        if (GetComponent<BotController>() != null)
        {
            gameObject.SetActive(false);
            gameController.InitiateServerBotRespawn(spawnPoint, gameObject);
        }
        else
        {
            gameController.RpcCreatePlayerExplosion(transform.position, transform.rotation, gameObject, spawnPoint);
        }
    }

    /// <summary>
    /// Only the owning client pushes its ship; the others see it through the sync.
    /// </summary>
    [ClientRpc]
    public void RpcKnockBackPlayer(Vector2 force)
    {
        if (isLocalPlayer)
        {
            GetComponent<Rigidbody2D>().velocity += force;
        }
    }

    [ClientRpc]
    public void RpcKnockBackBot(Vector2 force)
    {
        GetComponent<Rigidbody2D>().velocity += force;
    }

    public void InitialSyncRemotePlayer()
    {
        transform.position = targetNetworkPosition;
        GetComponent<Rigidbody2D>().velocity = targetNetworkVelocity;
    }

    /// <summary>
    /// The ball and the spike are carried, shown on every client; weapons go into the inventory.
    /// </summary>
    [Server]
    public void PickUp(GameObject item)
    {
        if (item.CompareTag("Ball"))
        {
            hasBallServer = true;
            RpcCreateCosmeticBall();
        }
        else if (item.CompareTag("Spike"))
        {
            hasSpikeServer = true;
            RpcCreateCosmeticSpike();
        }
        else
        {
            inventory.Add(item.tag);
        }
    }

    [ClientRpc]
    private void RpcCreateCosmeticBall()
    {
        hasBall = true;
        cosmeticBall = Instantiate(cosmeticBallPrefab, transform.position, transform.rotation);
    }

    [ClientRpc]
    private void RpcCreateCosmeticSpike()
    {
        hasSpike = true;
        cosmeticSpike = Instantiate(cosmeticSpikePrefab, transform.position, transform.rotation);
    }

    public void DestroyCosmeticBall()
    {
        hasBall = false;
        Destroy(cosmeticBall);
    }

    public void DestroyCosmeticSpike()
    {
        hasSpike = false;
        Destroy(cosmeticSpike);
    }

    /// <summary>
    /// The bomb is planted where the player stands; its DetonateByTime starts the spike timer.
    /// </summary>
    [Command]
    public void CmdPlantSpike()
    {
        if (!hasSpikeServer || plantingSpikeServer)
        {
            return;
        }
        plantingSpikeServer = true;
        hasSpikeServer = false;
        NetworkServer.Spawn(Instantiate(bomb, transform.position, Quaternion.identity));
        RpcDestroyCosmeticSpike();
    }

    [ClientRpc]
    private void RpcDestroyCosmeticSpike()
    {
        DestroyCosmeticSpike();
    }

    /// <summary>
    /// A Blue player at the planted bomb defuses it, and Blue wins the round.
    /// </summary>
    [Command]
    public void CmdDefuseSpike()
    {
        DetonateByTime plantedBomb = FindObjectOfType<DetonateByTime>();
        if (plantedBomb == null || defusingSpikeServer || teamColorServer != "Blue")
        {
            return;
        }
        defusingSpikeServer = true;
        NetworkServer.Destroy(plantedBomb.gameObject);
        GameState gameState = GetGameState();
        gameState.ScoreGoal("GoalRed");
        gameState.ResetBallAndPlayersServer();
    }

    /// <summary>
    /// Uses the oldest weapon picked up: a projectile fired ahead of the player, or the repulser.
    /// </summary>
    [Command]
    public void CmdFire()
    {
        if (inventory.Count == 0)
        {
            return;
        }
        string weapon = inventory[0];
        inventory.RemoveAt(0);
        if (weapon == "RepulserPickup")
        {
            RepulseProjectilesServer();
            return;
        }

        GameObject prefab = weapon == "MirvPickup" ? mirv : weapon == "ShardPickup" ? shardBomb : ripper;
        GameObject projectile = Instantiate(prefab, transform.position + transform.up, transform.rotation);
        projectile.GetComponent<Rigidbody2D>().velocity = transform.up * projectileSpeed;
        // Set before the spawn, so that the spawner goes out with it.
        SpawnMirvPayload mirvPayloadSpawner = projectile.GetComponent<SpawnMirvPayload>();
        if (mirvPayloadSpawner != null)
        {
            mirvPayloadSpawner.spawnedBy = netId;
        }
        SpawnShardPayload shardPayloadSpawner = projectile.GetComponent<SpawnShardPayload>();
        if (shardPayloadSpawner != null)
        {
            shardPayloadSpawner.spawnedBy = netId;
        }
        projectile.GetComponent<IgnoreCollisionWithSpawner>().spawnedBy = netId;
        NetworkServer.Spawn(projectile);
    }

    /// <summary>
    /// Turns back the projectiles of other players within repulseRadius, here and on every client.
    /// </summary>
    [Server]
    private void RepulseProjectilesServer()
    {
        List<NetworkInstanceId> projectileIds = new List<NetworkInstanceId>();
        List<Vector2> velocities = new List<Vector2>();
        foreach (IgnoreCollisionWithSpawner projectile in FindObjectsOfType<IgnoreCollisionWithSpawner>())
        {
            if (projectile.spawnedBy != netId && Vector3.Distance(projectile.transform.position, transform.position) <= repulseRadius)
            {
                Rigidbody2D body = projectile.GetComponent<Rigidbody2D>();
                body.velocity = -body.velocity;
                projectileIds.Add(projectile.netId);
                velocities.Add(body.velocity);
            }
        }
        GetGameController().RpcRepulseBackProjectiles(projectileIds.ToArray(), velocities.ToArray());
    }

    public void SetAtPlantSite(bool value)
    {
        atPlantSite = value;
    }

    public void SetAtDefuseSite(bool value)
    {
        atDefuseSite = value;
    }

    /// <summary>
    /// A fan of three payloads, each at the MIRV's speed in its own direction.
    /// </summary>
    [ClientRpc]
    public void RpcCreateMirvPayloads(Vector3 position, Quaternion rotation, Vector2 velocity)
    {
        float[] angles = { -20, 0, 20 };
        foreach (float angle in angles)
        {
            Quaternion turn = Quaternion.Euler(0, 0, angle);
            GameObject payload = Instantiate(mirvPayload, position, turn * rotation);
            payload.GetComponent<Rigidbody2D>().velocity = turn * velocity;
            payload.GetComponent<IgnoreCollisionWithSpawner>().spawnedBy = netId;
        }
    }

    /// <summary>
    /// The eight shards that SpawnShardPayload creates on the server for bots.
    /// </summary>
    [ClientRpc]
    public void RpcCreateShardPayload(Vector3 position, Quaternion rotation)
    {
        float shardSpeed = shardBomb.GetComponent<SpawnShardPayload>().shotSpeed / 2;
        float[] angles = { -135, -90, -45, 0, 45, 90, 135, 180 };
        foreach (float angle in angles)
        {
            Quaternion shardRotation = Quaternion.Euler(0, 0, angle) * rotation;
            GameObject payload = Instantiate(shard, position + shardRotation * new Vector3(0, 0.75f, 0), shardRotation);
            payload.GetComponent<Rigidbody2D>().velocity = shardRotation * new Vector3(0, shardSpeed, 0);
            payload.GetComponent<IgnoreCollisionWithSpawner>().spawnedBy = netId;
        }
    }
}
