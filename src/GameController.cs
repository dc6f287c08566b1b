/*
 * Runs match logic shared by server and clients: team-aware spawn points, explosion damage and
 * knockback, timed respawns of players, bots, the ball, the spike and pickups, and a local
 * spectator camera. Start caches spawn points and the four boundary objects that
 * ScrollCameraPosition clamps against, and on the server spawns bots from the command-line list.
 * Server-side methods pick spawn positions and start timers, while ClientRpc methods hide players,
 * play effects and run DelayedSpawnPlayer on each client. Spectator state lives in
 * spectatorPlayerControllerLocal, followTarget and isFollowing, which Update reads every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
public partial class GameController : NetworkBehaviour
{
    /// <summary>
    /// Every NetworkStartPosition in the scene, used for players with no team and for bots.
    /// </summary>
    private NetworkStartPosition[] spawnPoints;
    /// <summary>
    /// Filled in Start from objects tagged Blue, in the order FindGameObjectsWithTag returns them.
    /// </summary>
    private NetworkStartPosition[] spawnPointsBlue;
    private NetworkStartPosition[] spawnPointsRed;
    /// <summary>
    /// Set while the local player is spectating, and Update ignores all input while it is null.
    /// </summary>
    public PlayerController spectatorPlayerControllerLocal;
    /// <summary>
    /// The player the spectator camera is pinned to, advanced by SelectNextPlayerToFollow.
    /// </summary>
    private PlayerController followTarget;
    private bool isFollowing;
    /// <summary>
    /// Units per second the spectator moves per held arrow key.
    /// </summary>
    public float cameraScrollSpeed;
    /// <summary>
    /// Seconds between death or spectator exit and reappearance, also used for ball and spike
    /// respawns.
    /// </summary>
    public float respawnDelay;
    /// <summary>
    /// Seconds before a collected pickup is spawned again.
    /// </summary>
    public float pickupRespawnDelay;
    /// <summary>
    /// Return leaves spectating, Space starts following or moves to the next player, Escape returns
    /// to the free camera, and otherwise held arrows scroll.
    /// </summary>
    void Update()
    {
        if (spectatorPlayerControllerLocal != null)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                GameState gameState = spectatorPlayerControllerLocal.GetGameState();
                // Leaving is blocked only during the Match phase, and a missing game state does
                // not block it.
                if (gameState != null && gameState.gamePhase == GameState.Phase.Match)
                {
                    return;
                }
                // Clearing the local reference right after the command stops spectator input from
                // the next frame on.
                spectatorPlayerControllerLocal.CmdExitSpectatorMode(spectatorPlayerControllerLocal.gameObject);
                spectatorPlayerControllerLocal = null;
                CustomNetworkManager.instance.spectatingText = "";
                followTarget = null;
                isFollowing = false;
                return;
            }
            if (Input.GetKeyDown(KeyCode.Space))
            {
                if (!isFollowing)
                {
                    isFollowing = true;
                }
                // The first press both turns following on and picks the first target.
                SelectNextPlayerToFollow();
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (isFollowing)
                {
                    isFollowing = false;
                    followTarget = null;
                }
                // The label is reset even when the spectator was not following anyone.
                CustomNetworkManager.instance.spectatingText = "[Spectating]";
            }
            // While following, the spectator snaps to the target every frame and arrows are
            // ignored. A destroyed target compares equal to null, so scrolling resumes while
            // isFollowing stays true.
            if (isFollowing && followTarget != null)
            {
                spectatorPlayerControllerLocal.gameObject.transform.position = followTarget.transform.position;
                return;
            }
            // Each arrow check is separate, so two held keys combine into a diagonal move.
            if (Input.GetKey(KeyCode.UpArrow))
            {
                ScrollCameraPosition(0f, 1f);
            }
            if (Input.GetKey(KeyCode.DownArrow))
            {
                ScrollCameraPosition(0f, -1f);
            }
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                ScrollCameraPosition(-1f, 0f);
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                ScrollCameraPosition(1f, 0f);
            }
        }
    }
    /// <summary>
    /// Step length is cameraScrollSpeed times frame time. For example, speed 10 at 0.02 s gives 0.2
    /// units. x is then kept one unit inside the left and right boundaries (LeftBoundary at -50
    /// gives a floor of -49), y stays between the bottom and top boundaries exactly, and z is
    /// forced to 0.
    /// </summary>
    private void ScrollCameraPosition(float dx, float dy)
    {
        float d = cameraScrollSpeed * Time.deltaTime;
        spectatorPlayerControllerLocal.gameObject.transform.position += new Vector3(dx * d, dy * d, 0f);
        spectatorPlayerControllerLocal.gameObject.transform.position = new Vector3(Mathf.Clamp(spectatorPlayerControllerLocal.gameObject.transform.position.x, leftBoundary.transform.position.x + 1f, rightBoundary.transform.position.x - 1f), Mathf.Clamp(spectatorPlayerControllerLocal.gameObject.transform.position.y, bottomBoundary.transform.position.y, topBoundary.transform.position.y), 0f);
    }
    /// <summary>
    /// spawnPoints must be filled before SpawnInitialServerBots runs, because bot spawn positions
    /// are drawn from it.
    /// </summary>
    private void Start()
    {
        spawnPoints = Object.FindObjectsOfType<NetworkStartPosition>();
        GameObject[] blueObjects = GameObject.FindGameObjectsWithTag("Blue");
        spawnPointsBlue = new NetworkStartPosition[blueObjects.Length];
        for (int i = 0; i < blueObjects.Length; i++)
        {
            spawnPointsBlue[i] = blueObjects[i].GetComponent<NetworkStartPosition>();
        }
        GameObject[] redObjects = GameObject.FindGameObjectsWithTag("Red");
        spawnPointsRed = new NetworkStartPosition[redObjects.Length];
        for (int j = 0; j < redObjects.Length; j++)
        {
            spawnPointsRed[j] = redObjects[j].GetComponent<NetworkStartPosition>();
        }
        leftBoundary = GameObject.Find("LeftBoundary");
        rightBoundary = GameObject.Find("RightBoundary");
        topBoundary = GameObject.Find("TopBoundary");
        bottomBoundary = GameObject.Find("BottomBoundary");
        // Missing boundaries are only logged, and Start carries on.
        if (leftBoundary == null || rightBoundary == null || topBoundary == null || bottomBoundary == null)
        {
            Debug.LogError("One or more boundary objects not found! Camera clamping may fail.");
        }
		
		// Only a running server spawns bots, so plain clients skip this.
		if (NetworkServer.active)
        {
            List<string> botNames = CommandLineHandler.GetBotNamesList();
            if (botNames != null && botNames.Count > 0)
            {
                Debug.Log($"Auto-spawning {botNames.Count} named bots.");
                SpawnInitialServerBots(botNames);
            }
        }
		
    }
	
	private void SpawnInitialServerBots(List<string> botProfiles)
	{
		foreach (string botName in botProfiles)
		{
			// The integer Random.Range excludes its upper bound, so the index stays in range. An
			// empty scene falls back to the origin.
			Vector3 spawnPos = spawnPoints.Length > 0 ? spawnPoints[Random.Range(0, spawnPoints.Length)].transform.position : Vector3.zero;
			// Only the profile named ixtemex instantiates botPrefab. Other names spawn nothing.
			if (botName == "ixtemex")
			{
				GameObject botInstance = Object.Instantiate(botPrefab, spawnPos, Quaternion.identity);
				NetworkServer.Spawn(botInstance);
			}
		}
	}	
	
    /// <summary>
    /// Effect is created locally on each client, not network-spawned.
    /// </summary>
    [ClientRpc]
    public void RpcCreateExplosion(Vector3 position, Quaternion rotation)
    {
        Object.Instantiate(explosion, position, rotation);
    }
    /// <summary>
    /// Server-side. Every Player-tagged object within impactRadius takes damage scaled by distance
    /// and is pushed straight away from the centre with magnitude impactForce. For example, damage
    /// 25 at distance 1.8 gives 0.5 × 25 = 12.5, truncated to 12.
    /// </summary>
    public void ExplosionDamagePlayerServer(Vector3 position, float impactRadius, float impactForce, int damage)
    {
        foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player"))
        {
            float distance = Vector3.Distance(position, player.transform.position);
            if (distance <= impactRadius)
            {
                float damageMultiplier = GetDamageMultiplier(distance);
                player.GetComponent<PlayerController>().TakeDamage((int)(damageMultiplier * damage));
                // A player exactly at the centre gets a zero direction, so no knockback.
                Vector2 knockBack = new Vector2(player.transform.position.x - position.x, player.transform.position.y - position.y).normalized * impactForce;
                PlayerController playerController = player.GetComponent<PlayerController>();
                // Bots and human players receive separate knockback RPCs.
                if (player.GetComponent<BotController>() != null)
                {
                    playerController.RpcKnockBackBot(knockBack);
                }
                else
                {
                    playerController.RpcKnockBackPlayer(knockBack);
                }
            }
        }
    }
    /// <summary>
    /// Stepped falloff with inclusive limits: up to 1 gives 1.1, up to 1.5 gives 1, up to 1.75
    /// gives 0.75, and anything farther gives 0.5. Exactly 1.5 therefore gives 1.
    /// </summary>
    private float GetDamageMultiplier(float distanceFromExplosion)
    {
        if (distanceFromExplosion <= 1f)
        {
            return 1.1f;
        }
        if (distanceFromExplosion <= 1.5f)
        {
            return 1f;
        }
        if (distanceFromExplosion <= 1.75f)
        {
            return 0.75f;
        }
        return 0.5f;
    }
    /// <summary>
    /// Hides the player at once, plays the death effect and starts the timed respawn on each
    /// client.
    /// </summary>
    [ClientRpc]
    public void RpcCreatePlayerExplosion(Vector3 position, Quaternion rotation, GameObject player, Vector3 spawnPoint)
    {
        player.SetActive(false);
        Object.Instantiate(playerExplosion, position, rotation);
        StartCoroutine(DelayedSpawnPlayer(spawnPoint, player));
    }
    /// <summary>
    /// Sets respawnPending, waits respawnDelay, then restores the player only if the flag is still
    /// set. RpcBroadcastEnterSpectatorMode clears it, so a player who starts spectating during the
    /// wait stays hidden.
    /// </summary>
    public IEnumerator DelayedSpawnPlayer(Vector3 spawnPoint, GameObject player)
    {
        PlayerController pc = player.GetComponent<PlayerController>();
        pc.respawnPending = true;
        yield return new WaitForSeconds(respawnDelay);
        if (pc.respawnPending)
        {
            pc.respawnPending = false;
            player.SetActive(true);
            // Velocity is zeroed and both the rigidbody and transform are moved so old motion is
            // not carried over. The networked target values are set to the same spot.
            Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
            rb.velocity = Vector2.zero;
            rb.position = spawnPoint;
            player.transform.rotation = Quaternion.identity;
            player.transform.position = spawnPoint;
            pc.targetNetworkPosition = spawnPoint;
            pc.targetNetworkVelocity = Vector2.zero;
            pc.ResetPlayer();
            // Only the owning client sends the reset command, so it goes to the server once per
            // respawn rather than from every client.
            if (pc.isLocalPlayer)
            {
                pc.CmdResetPlayer(player);
            }
        }
    }
    /// <summary>
    /// Server path for bots. There is no pending flag, so the bot is always restored after the
    /// delay.
    /// </summary>
    public void InitiateServerBotRespawn(Vector3 spawnPoint, GameObject player)
    {
        StartCoroutine(DelayedSpawnBotServer(spawnPoint, player));
    }
    private IEnumerator DelayedSpawnBotServer(Vector3 spawnPoint, GameObject player)
    {
        yield return new WaitForSeconds(respawnDelay);
        PlayerController controller = player.GetComponent<PlayerController>();
        // Server state is reset first, then position and rotation, and the object is reactivated
        // last.
        controller.ResetPlayerServer();
        controller.targetNetworkPosition = spawnPoint;
        controller.targetNetworkVelocity = Vector2.zero;
        Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
            rb.position = spawnPoint;
            rb.rotation = 0f;
        }
        player.transform.rotation = Quaternion.identity;
        player.transform.position = spawnPoint;
        player.SetActive(true);
    }
    /// <summary>
    /// players and spawnPoints are paired by index, so spawnPoints needs at least as many entries.
    /// The parameter hides the spawnPoints field here.
    /// </summary>
    [ClientRpc]
    public void RpcCreateBallExplosion(Vector3 position, Quaternion rotation, GameObject[] players, Vector3[] spawnPoints)
    {
        Object.Instantiate(explosion, position, rotation);
        for (int i = 0; i < players.Length; i++)
        {
            GameObject player = players[i];
            Vector3 spawnPoint = spawnPoints[i];
            StartCoroutine(DelayedSpawnPlayer(spawnPoint, player));
        }
    }
    /// <summary>
    /// Same index pairing as RpcCreateBallExplosion, but without an explosion effect.
    /// </summary>
    [ClientRpc]
    public void RpcDelayedSpawnPlayers(GameObject[] players, Vector3[] spawnPoints)
    {
        for (int i = 0; i < players.Length; i++)
        {
            GameObject player = players[i];
            Vector3 spawnPoint = spawnPoints[i];
            StartCoroutine(DelayedSpawnPlayer(spawnPoint, player));
        }
    }
    /// <summary>
    /// Runs only on the target connection's client, which syncs every PlayerController it holds
    /// except its own. The target argument only routes the call.
    /// </summary>
    [TargetRpc]
    public void TargetSyncExistingPlayersForNewPlayer(NetworkConnection target)
    {
        foreach (PlayerController playerController in Object.FindObjectsOfType<PlayerController>())
        {
            if (!playerController.isLocalPlayer)
            {
                playerController.InitialSyncRemotePlayer();
            }
        }
    }
    /// <summary>
    /// Clearing respawnPending makes any running DelayedSpawnPlayer finish without reactivating
    /// this player.
    /// </summary>
    [ClientRpc]
    public void RpcBroadcastEnterSpectatorMode(GameObject player)
    {
        player.SetActive(false);
        player.GetComponent<PlayerController>().respawnPending = false;
    }
    /// <summary>
    /// Returning from spectating uses the same respawnDelay wait as a death respawn.
    /// </summary>
    [ClientRpc]
    public void RpcBroadcastExitSpectatorMode(GameObject player, Vector3 spawnPoint)
    {
        StartCoroutine(DelayedSpawnPlayer(spawnPoint, player));
    }
    /// <summary>
    /// The ball always respawns at the origin.
    /// </summary>
    public void DelayedSpawnBallServer()
    {
        StartCoroutine(DelayedSpawnObject(respawnDelay, ball, Vector3.zero, Quaternion.identity));
    }
    /// <summary>
    /// The spike always respawns at (120, 0, 0).
    /// </summary>
    public void DelayedSpawnSpikeServer()
    {
        StartCoroutine(DelayedSpawnObject(respawnDelay, spike, new Vector3(120f, 0f, 0f), Quaternion.identity));
    }
    /// <summary>
    /// Maps the pickup's tag to its prefab and respawns it at the same position and rotation. The
    /// transform is read now, before the wait. An unrecognised tag respawns nothing.
    /// </summary>
    public void DelayedSpawnPickupServer(GameObject pickupGameObject)
    {
        GameObject pickupPrefab = null;
        if (pickupGameObject.tag.Equals("MirvPickup"))
        {
            pickupPrefab = mirvPickup;
        }
        else if (pickupGameObject.tag.Equals("RepulserPickup"))
        {
            pickupPrefab = repulserPickup;
        }
        else if (pickupGameObject.tag.Equals("ShardPickup"))
        {
            pickupPrefab = shardPickup;
        }
        else if (pickupGameObject.tag.Equals("RipperPickup"))
        {
            pickupPrefab = ripperPickup;
        }
        if (pickupPrefab != null)
        {
            StartCoroutine(DelayedSpawnObject(pickupRespawnDelay, pickupPrefab, pickupGameObject.transform.position, pickupGameObject.transform.rotation));
        }
    }
    /// <summary>
    /// Instantiates on the server after the delay, and NetworkServer.Spawn then replicates the
    /// object to clients.
    /// </summary>
    private IEnumerator DelayedSpawnObject(float delay, GameObject objectToSpawn, Vector3 position, Quaternion rotation)
    {
        yield return new WaitForSeconds(delay);
        NetworkServer.Spawn(Object.Instantiate(objectToSpawn, position, rotation));
    }
    /// <summary>
    /// A null or empty team draws from all spawn points, and Blue or Red draw from their team
    /// arrays. Any other team name, or a scene with no spawn points, yields the origin.
    /// </summary>
    public Vector3 GetRandomSpawnPointForPlayerServer(GameObject player)
    {
        Vector3 result = Vector3.zero;
        if (spawnPoints != null && spawnPoints.Length != 0)
        {
            if (player.GetComponent<PlayerController>().teamColorServer == null || player.GetComponent<PlayerController>().teamColorServer.Equals(""))
            {
                result = spawnPoints[Random.Range(0, spawnPoints.Length)].transform.position;
            }
            else if (player.GetComponent<PlayerController>().teamColorServer.Equals("Blue"))
            {
                result = spawnPointsBlue[Random.Range(0, spawnPointsBlue.Length)].transform.position;
            }
            else if (player.GetComponent<PlayerController>().teamColorServer.Equals("Red"))
            {
                result = spawnPointsRed[Random.Range(0, spawnPointsRed.Length)].transform.position;
            }
        }
        return result;
    }
    /// <summary>
    /// FindObjectsOfType skips inactive objects, so players currently hidden for respawn or
    /// spectating get no entry.
    /// </summary>
    public Dictionary<GameObject, Vector3> GetRandomSpawnPointForAllPlayersServer()
    {
        Dictionary<GameObject, Vector3> spawnPointsByPlayer = new Dictionary<GameObject, Vector3>();
        foreach (PlayerController playerController in Object.FindObjectsOfType<PlayerController>())
        {
            GameObject player = playerController.gameObject;
            spawnPointsByPlayer.Add(player, GetRandomSpawnPointForPlayerServer(player));
        }
        return spawnPointsByPlayer;
    }
    /// <summary>
    /// Candidates are active players other than the spectator, limited to the spectator's team
    /// unless that team is empty.
    /// </summary>
    private void SelectNextPlayerToFollow()
    {
        List<PlayerController> candidates = new List<PlayerController>();
        string spectatorTeam = spectatorPlayerControllerLocal.teamColor;
        foreach (PlayerController playerController in Object.FindObjectsOfType<PlayerController>())
        {
            if (playerController != spectatorPlayerControllerLocal && playerController.gameObject.activeSelf && (spectatorTeam == "" || spectatorTeam.Equals(playerController.teamColor)))
            {
                candidates.Add(playerController);
            }
        }
        // With nobody to follow, the camera returns to free movement.
        if (candidates.Count == 0)
        {
            followTarget = null;
            isFollowing = false;
            return;
        }
        if (followTarget == null)
        {
            followTarget = candidates[0];
        }
        else
        {
            // A target no longer among the candidates gives IndexOf -1, so (-1 + 1) % n picks
            // index 0. With 3 candidates and the target at index 2, the next pick wraps to 0.
            int index = candidates.IndexOf(followTarget);
            followTarget = candidates[(index + 1) % candidates.Count];
        }
        CustomNetworkManager.instance.spectatingText = "[Spectating " + followTarget.playerNameString + "]";
    }
    /// <summary>
    /// Sets server-computed velocities on bullets, paired by index. Arrays of unequal length
    /// discard the whole batch, and bullets not found locally or lacking a Rigidbody2D are skipped.
    /// </summary>
    [ClientRpc]
    public void RpcRepulseBackProjectiles(NetworkInstanceId[] bulletNetIds, Vector2[] exactVelocities)
    {
        if (bulletNetIds.Length != exactVelocities.Length)
        {
            return;
        }
        for (int i = 0; i < bulletNetIds.Length; i++)
        {
            NetworkInstanceId netId = bulletNetIds[i];
            Vector2 newVelocity = exactVelocities[i];
            GameObject bullet = ClientScene.FindLocalObject(netId);
            if (bullet != null)
            {
                Rigidbody2D rb = bullet.GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    rb.velocity = newVelocity;
                }
            }
        }
    }
}
