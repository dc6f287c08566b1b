/*
 * Runs a team, round-based match on top of GameState. In the lobby the server records each
 * connection's ready flag and team, and starts a match once every player is ready and the teams
 * differ by at most one. Each round has a countdown, then a round timer that stops when the spike
 * is planted, the phase changes or nobody is active. Goals and time-outs award points until one
 * side reaches scoreToWin. Server methods keep the real state and push it to clients through
 * ClientRpc calls, which copy it into the same fields and refresh UIManager. The coroutines use
 * spikePlanted and gamePhase as stop signals, so changing either ends those loops at their next
 * check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class GameStateCosmicStrike : GameState
{
    /// <summary>
    /// Keyed by connection id and filled only on the server. It is cleared when a match ends, so
    /// every player must ready again.
    /// </summary>
    private Dictionary<int, bool> readyStatus = new Dictionary<int, bool>();
    /// <summary>
    /// Holds the team string for ready connections and an empty string for unready ones, so unready
    /// players count toward neither team.
    /// </summary>
    private Dictionary<int, string> teamColorStatus = new Dictionary<int, string>();
    public const int scoreToWin = 5;
    public const int matchDuration = 120; //2m
    /// <summary>
    /// Set by OnSpikePlanted; cleared by ScoreGoal and ResetBallAndPlayersServer. While true the
    /// round timer loop exits, and clearing it ends the detonation countdown at its next second.
    /// </summary>
    private bool spikePlanted = false;
    /// <summary>
    /// These counts are computed on the server and copied onto clients by RpcUpdateReadyCount for
    /// the player board.
    /// </summary>
    private int readyCount = 0;
    private int blueTeamCount = 0;
    private int redTeamCount = 0;
    private int connectionsCount = 0;
    /// <summary>
    /// Mirrored to clients by RpcUpdateScore, so a client's copy is only as current as the last
    /// such call.
    /// </summary>
    private int redScore = 0;
    private int blueScore = 0;
    /// <summary>
    /// Consecutive round-timer seconds with no active PlayerController. It resets to zero as soon
    /// as one is active.
    /// </summary>
    private int idleTime = 0;

    #region Lobby Phase
    [Server]
    public override void SetReady(int connectionId, bool isReady, string teamColor)
    {
        Debug.Log($"GameState: SetReady called, connectionId: {connectionId}, isReady: {isReady}");
        // Counts connections that own a player object, not dictionary entries; CheckStartGame
        // compares readyCount against this number.
        connectionsCount = countPlayerConnections();

        if (gamePhase == Phase.Lobby)
        {
            // Entries of connections that have gone since are dropped, so they count neither as
            // ready nor toward a team.
            foreach (int goneId in readyStatus.Keys.Where(id => !NetworkServer.connections.Any(c => c != null && c.connectionId == id)).ToList())
            {
                readyStatus.Remove(goneId);
                teamColorStatus.Remove(goneId);
            }
            // A repeated call for the same connection overwrites its entry instead of adding
            // another.
            readyStatus[connectionId] = isReady;
            teamColorStatus[connectionId] = isReady ? teamColor : "";

            //update ready count
            readyCount = 0;
            // All three counts are rebuilt from scratch on each call, so unreadying or switching
            // teams cannot leave them stale.
            foreach (bool ready in readyStatus.Values)
            {
                if (ready)
                {
                    readyCount++;
                }
            }

            //update blue team count
            blueTeamCount = 0;
            foreach (string color in teamColorStatus.Values)
            {
                if (color == "Blue")
                {
                    blueTeamCount++;
                }
            }

            //update red team count
            redTeamCount = 0;
            foreach (string color in teamColorStatus.Values)
            {
                if (color == "Red")
                {
                    redTeamCount++;
                }
            }

            RpcUpdateReadyCount(readyCount, connectionsCount, blueTeamCount, redTeamCount);
            CheckStartGame();
        }
        else
        if (gamePhase == Phase.Match)
        {
            // Once the match has started, the caller is a late joiner. It gets the current counts
            // and scores and is sent into spectator mode instead of being recorded as ready.
            RpcUpdateConnectionsCount(connectionsCount);
            // A late joiner's own scores are still 0 until it is sent the server's.
            RpcUpdateScore(redScore, blueScore);

            NetworkConnection target = NetworkServer.connections.FirstOrDefault(c => c != null && c.connectionId == connectionId);

            if (target != null)
            {
                TargetRequestSpectatorMode(target);
            }
        }
    }

    private int countPlayerConnections()
    {
        // Null connection slots and connections without player controllers are skipped.
        return NetworkServer.connections.Count(c => c != null && c.playerControllers != null && c.playerControllers.Count > 0);
    }


    [TargetRpc]
    private void TargetRequestSpectatorMode(NetworkConnection target)
    {
        StartCoroutine(WaitAndEnterSpectatorMode());
    }

    private IEnumerator WaitAndEnterSpectatorMode()
    {
        PlayerController localPC = null;

        // Polls once per frame because the local player object may not exist yet when the
        // TargetRpc arrives.
        while (localPC == null)
        {
            localPC = FindObjectsOfType<PlayerController>().FirstOrDefault(pc => pc.isLocalPlayer);

            if (localPC == null)
            {
                yield return null; // wait for next frame
            }
        }
        UpdateGameStateText("Match in progress");
        // Sets the phase locally because this client never received RpcStartMatch.
        gamePhase = Phase.Match;
        UpdateScoreBoard();
        HideButtons(); //hide all buttons again after match has started

        GameController gc = localPC.GetGameController();

        gc.spectatorPlayerControllerLocal = localPC;
        CustomNetworkManager.instance.spectatingText = "[Spectating]";
        localPC.CmdEnterSpectatorMode(localPC.gameObject);
    }

    [ClientRpc]
    private void RpcUpdateReadyCount(int newReadyCount, int newConnectionsCount, int newBlueTeamCount, int newRedTeamCount)
    {
        readyCount = newReadyCount;
        connectionsCount = newConnectionsCount;
        blueTeamCount = newBlueTeamCount;
        redTeamCount = newRedTeamCount;
        UpdatePlayerBoard();
    }
    
    [ClientRpc]
    private void RpcUpdateConnectionsCount(int newConnectionsCount)
    {
        connectionsCount = newConnectionsCount;
    }

    [Server]
    public override void OnSpikePlanted()
    {
        spikePlanted = true;
        // Starts a 45-second detonation countdown.
        StartCoroutine(ServerSpikeTimerCoroutine(45));
    }

    [Server]
    IEnumerator ServerSpikeTimerCoroutine(int seconds)
    {
        // Counts inclusively, so 45 gives 46 updates from 45 down to 0, about one second apart. It
        // returns early once spikePlanted is cleared.
        for (int i = seconds; i >= 0; i--)
        {
            if (!spikePlanted)
                yield break;
            
            RpcUpdateSpikeTimerUI(i);
            yield return new WaitForSeconds(1f);
        }
    }

    [ClientRpc]
    private void RpcUpdateSpikeTimerUI(int seconds)
    {
        UpdateVictoryText($"Detonation in: {seconds}s");
    }

    [ClientRpc]
    private void RpcStopSpikeTimerUI(string text)
    {
        UpdateVictoryText(text);
    }

    [Server]
    private void CheckStartGame()
    {
        if (gamePhase != Phase.Lobby) return;

        // Example: with 3 connected players all ready, 2 blue and 1 red differ by 1 and the match
        // starts. With 4 ready players split 3 to 1, the difference is 2 and only a warning is
        // sent.
        if (readyCount == connectionsCount && readyCount >= 2)
        {
            if (Mathf.Abs(blueTeamCount - redTeamCount) > 1)
            {
                RpcWarnImbalance();
                return;
            }

            // The phase is set before anything else, so later SetReady calls take the late-joiner
            // path and the round timer loop sees Match.
            gamePhase = Phase.Match;
            GameController gc = FindObjectOfType<GameController>();
            // respawnDelay is both the clients' "starting soon" delay and the length of the
            // server's pre-round countdown.
            RpcStartMatch(gc.respawnDelay);
            ResetBallAndPlayersServer();

            //start timer
            StartMatchTimer(gc.respawnDelay);
        }
    }

    [ClientRpc]
    private void RpcWarnImbalance()
    {
        UpdateGameStateText("Lobby: Team too imbalanced!");
    }

    [ClientRpc]
    private void RpcStartMatch(float delay)
    {
        UpdateGameStateText("Match starting soon...");
        gamePhase = Phase.Match;
        UpdateScoreBoard(); //show scoreboard again
        HideButtons(); //hide all buttons again after match has started
        StartCoroutine(DelayedStartMatch(delay));
    }

    IEnumerator DelayedStartMatch(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        UpdateGameStateText("Match in progress");
    }
    #endregion
    #region Match Phase

    [Server]
    public override void ScoreGoal(string goalColor)
    {
        if (gamePhase != Phase.Match) return; //prevent goal count after match has ended

        // Clearing the flag stops a running detonation countdown at its next second.
        spikePlanted = false;

        // GoalBlue scores for red and GoalRed scores for blue. Any other string changes no score
        // but still clears the spike flag.
        if (goalColor == "GoalBlue")
        {
            RpcStopSpikeTimerUI("Spike Detonated!");
            redScore++;
            RpcUpdateScore(redScore, blueScore);
            if (redScore >= scoreToWin)
            {
                // Returning the server to Lobby first makes the round timer loop exit and lets
                // players ready up again.
                ResetStatusServer();
                RpcEndMatch("Red");
            }
            else
            {
                // Below the winning score, the next round begins after respawnDelay.
                ServerEndRound();
            }
        }
        else if (goalColor == "GoalRed")
        {
            RpcStopSpikeTimerUI("Spike Defused!");
            blueScore++;
            RpcUpdateScore(redScore, blueScore);
            if (blueScore >= scoreToWin)
            {
                ResetStatusServer();
                RpcEndMatch("Blue");
            }
            else
            {
                ServerEndRound();
            }
        }

        UpdateScoreBoard();
    }

    /// <summary>
    /// Server-side reset. Lobby phase stops MatchTimerCoroutine at its next check, and clearing
    /// both dictionaries means every player must ready anew.
    /// </summary>
    private void ResetStatusServer()
    {
        gamePhase = Phase.Lobby;
        redScore = 0;
        blueScore = 0;
        readyCount = 0;
        blueTeamCount = 0;
        redTeamCount = 0;
        idleTime = 0;
        readyStatus.Clear();
        teamColorStatus.Clear();
    }

    [Server]
    private void ServerEndRound()
    {
        GameController gc = FindObjectOfType<GameController>();
        StartCoroutine(DelayedEndRound(gc.respawnDelay));
    }

    /// <summary>
    /// Starts the next round's timer with a zero delay, so it skips the countdown and goes straight
    /// to the round clock.
    /// </summary>
    IEnumerator DelayedEndRound(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        StartMatchTimer(0);
    }

    [ClientRpc]
    private void RpcUpdateScore(int redScore, int blueScore)
    {
        this.redScore = redScore;
        this.blueScore = blueScore;
        UpdateScoreBoard();
    }

    [ClientRpc]
    private void RpcEndMatch(string winningTeam)
    {
        // "Draw" comes only from the idle ending, when the scores are level.
        UpdateVictoryText(winningTeam == "Draw" ? "Draw!" : winningTeam + " team wins!");

        GameController gc = FindObjectOfType<GameController>();

        StartCoroutine(DelayedEndMatch(gc.respawnDelay));
    }

    /// <summary>
    /// Client-side counterpart of ResetStatusServer, run after respawnDelay. It resets only the
    /// mirrored values and the UI.
    /// </summary>
    IEnumerator DelayedEndMatch(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        gamePhase = Phase.Lobby;
        redScore = 0;
        blueScore = 0;
        readyCount = 0;
        redTeamCount = 0;
        blueTeamCount = 0;
        UpdateGameStateText("Lobby: Select Team.");
        UpdatePlayerBoard();
        ResetButtons();
    }

    [Server]
    private void StartMatchTimer(float delay)
    {
        StartCoroutine(MatchTimerCoroutine(delay));
    }

    IEnumerator MatchTimerCoroutine(float delay)
    {
        // CeilToInt shows whole seconds for a fractional delay: 3.2 becomes 4, 3, 2, 1, one per
        // second.
        int countdown = Mathf.CeilToInt(delay);
        //do a countdown at the start of the match
        while (countdown > 0)
        {
            RpcUpdateCountDownText(countdown);
            yield return new WaitForSeconds(1f);
            countdown--;
        }

        int secondsRemaining = matchDuration;
        //do a match timer at the match
        while (secondsRemaining > 0 && !spikePlanted && gamePhase == Phase.Match)
        {
            RpcUpdateTimerText(secondsRemaining);
            yield return new WaitForSeconds(1f);
            secondsRemaining--;

            //inactivity check
            int activeCount = 0;
            foreach (PlayerController pc in FindObjectsOfType<PlayerController>())
            {
                if (pc != null && pc.gameObject.activeSelf)
                {
                    activeCount++;
                }
            }

            if (activeCount == 0)
            {
                // The check comes before the increment. With nobody active, idleTime reaches 10
                // after ten ticks and the eleventh empty tick breaks, leaving secondsRemaining
                // above zero.
                if (idleTime >= 10)
                {
                    break;
                }

                idleTime++;
            }
            else
            {
                idleTime = 0;
            }
        }
        //round end if spike not planted
        if (gamePhase == Phase.Match && !spikePlanted && secondsRemaining <= 0)
        {
            blueScore++;
            RpcUpdateScore(redScore, blueScore);
            RpcUpdateVictoryText("Spike Not Planted!");
            RpcStopActiveSpikePlant();
            if (blueScore >= scoreToWin)
            {
                ResetStatusServer();
                RpcEndMatch("Blue");
            }
            else
            {
                ServerEndRound();
            }
            // Players and spike are reset in both branches, including when this point wins the
            // match.
            ResetBallAndPlayersServer();
        }

        // Idle ending: with nobody active, the match ends at once instead of waiting out the
        // clock.
        if (gamePhase == Phase.Match && idleTime >= 10)
        {
            ResetBallAndPlayersServer();
            // Example: red 3 and blue 2 gives "Red"; 2 to 2 gives "Draw".
            string winner = redScore > blueScore ? "Red" : blueScore > redScore ? "Blue" : "Draw";
            ResetStatusServer();
            RpcEndMatch(winner);
        }
    }

    [ClientRpc]
    private void RpcUpdateTimerText(int seconds)
    {
        // 75 seconds shows as "1:15"; 5 shows as "0:05" because of the two-digit format.
        int minutes = seconds / 60;
        int remainingSeconds = seconds % 60;
        UpdateVictoryText($"{minutes}:{remainingSeconds:D2}");
    }

    [ClientRpc]
    private void RpcUpdateCountDownText(int seconds)
    {
        UpdateVictoryText($"{seconds}");
    }

    [ClientRpc]
    private void RpcUpdateVictoryText(string text)
    {
        UpdateVictoryText(text);
    }

    [Server]
    public override void ResetBallAndPlayersServer()
    {
        // Cleared first so that a running detonation countdown stops.
        spikePlanted = false;
        GameController gc = FindObjectOfType<GameController>();
        // Without a GameController nothing is respawned, but spikePlanted has already been
        // cleared.
        if (gc == null)
        {
            Debug.LogError("GameController not found!");
            return;
        }

        // Destroy spike if in play
        GameObject spike = GameObject.FindWithTag("Spike");
        if (spike != null)
        {
            NetworkServer.Destroy(spike);
        }

        // Respawn all players
        var respawnPoints = gc.GetRandomSpawnPointForAllPlayersServer();
        // The spawn mapping is split into two arrays that share one index, so players[i] spawns at
        // spawnPoints[i].
        GameObject[] players = new GameObject[respawnPoints.Count];
        Vector3[] spawnPoints = new Vector3[respawnPoints.Count];

        int i = 0;
        foreach (var kvp in respawnPoints)
        {
            players[i] = kvp.Key;
            spawnPoints[i] = kvp.Value;
            i++;
        }

        gc.RpcDelayedSpawnPlayers(players, spawnPoints);

        // Reset all player states
        foreach (PlayerController pc in FindObjectsOfType<PlayerController>())
        {
            if (pc != null)
            {
                // Clears each player's server-side spike flags so no carry, plant or defuse
                // carries into the next round.
                pc.hasSpikeServer = false;
                pc.plantingSpikeServer = false;
                pc.defusingSpikeServer = false;
            }
        }

        //destroy on clientside
        RpcDestroyCosmeticSpikes();
        // A new spike is spawned only after the old one has been destroyed above.
        gc.DelayedSpawnSpikeServer();
    }

    [ClientRpc]
    private void RpcDestroyCosmeticSpikes()
    {
        // Runs on every client, but each client acts only on its own local player's controller.
        foreach (PlayerController pc in FindObjectsOfType<PlayerController>())
        {
            if (pc != null && pc.isLocalPlayer)
            {
                pc.DestroyCosmeticSpike();
            }
        }
    }

    [ClientRpc]
    private void RpcStopActiveSpikePlant()
    {
        foreach (PlayerController pc in FindObjectsOfType<PlayerController>())
        {
            if (pc != null && pc.isLocalPlayer)
            {
                pc.SetAtPlantSite(false);
            }
        }
    }

    #endregion
    #region UI Updates

    /// <summary>
    /// Each UI helper looks up UIManager on every call and does nothing when there is none.
    /// </summary>
    void UpdatePlayerBoard()
    {
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.UpdatePlayerBoard(blueTeamCount, redTeamCount, readyCount, connectionsCount);
        }
    }

    void UpdateScoreBoard()
    {
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.UpdateScoreBoard(blueScore, redScore);
        }
    }

    void UpdateGameStateText(string text)
    {
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.UpdateGameStateText(text);
        }
    }

    void UpdateVictoryText(string text)
    {
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.UpdateVictoryText(text);
        }
    }

    void HideButtons()
    {
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.HideButtons();
        }
    }

    void ResetButtons()
    {
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.ResetButtons();
        }
    }

    #endregion
}
