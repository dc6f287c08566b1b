/*
 * Runs a two-team ball match over the network. In the lobby, the server records each connection's
 * ready flag and team choice and sends the counts to clients. It starts a match once every
 * connection that owns a player is ready, there are at least two, and the teams differ by no more
 * than one. During a match the server counts goals and runs a timer coroutine, and either path
 * ends by calling ResetStatusServer and then RpcEndMatch. Client RPCs copy the phase, scores and
 * counts into local fields and the UIManager. A connection that calls SetReady during a match
 * receives the score and is sent into spectator mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;

public class GameStateFractureBall : GameState
{
    /// <summary>
    /// ScoreGoal ends the match on the goal that brings a team to this total, so the fifth goal
    /// wins.
    /// </summary>
    public const int scoreToWin = 5;
    /// <summary>
    /// Given in seconds; MatchTimerCoroutine ticks it down once per second after the start
    /// countdown, so the first tick shows 10:00.
    /// </summary>
    public const int matchDuration = 600;

    private int readyCount;
    private int blueTeamCount;
    private int redTeamCount;
    /// <summary>
    /// Counts only connections that own a player controller; the server recomputes it on each
    /// SetReady and clients receive it by RPC.
    /// </summary>
    private int connectionsCount;
    /// <summary>
    /// Keyed by connection id; only the server fills it, and ResetStatusServer clears it, so after
    /// a match every player has to report ready again.
    /// </summary>
    private Dictionary<int, bool> readyStatus = new Dictionary<int, bool>();
    /// <summary>
    /// Holds "" for a connection that is not ready, so that connection counts toward neither team.
    /// </summary>
    private Dictionary<int, string> teamColorStatus = new Dictionary<int, string>();

    private int redScore;
    private int blueScore;

    /// <summary>
    /// Server-side count of consecutive seconds with no active player; any active player sets it
    /// back to 0.
    /// </summary>
    private int idleTime;

    [Server]
    public override void SetReady(int connectionId, bool isReady, string teamColor)
    {
        // The counts are rebuilt from the dictionaries on every call, so repeating a call with the
        // same values never counts a player twice. For example, two players ready on Blue and one
        // on Red give readyCount 3, blueTeamCount 2 and redTeamCount 1.
        Debug.Log($"GameState: SetReady called, connectionId: {connectionId}, isReady: {isReady}");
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
            readyStatus[connectionId] = isReady;
            teamColorStatus[connectionId] = isReady ? teamColor : "";

            readyCount = 0;
            foreach (var entry in readyStatus.Values)
            {
                if (entry)
                {
                    readyCount++;
                }
            }

            blueTeamCount = 0;
            redTeamCount = 0;
            foreach (var entry in teamColorStatus.Values)
            {
                if (entry == "Blue")
                {
                    blueTeamCount++;
                }
                if (entry == "Red")
                {
                    redTeamCount++;
                }
            }

            // Sent before CheckStartGame, so clients show the final lobby numbers even when the
            // match starts in this same call.
            RpcUpdateReadyCount(readyCount, connectionsCount, blueTeamCount, redTeamCount);
            CheckStartGame();
        }
        else if (gamePhase == Phase.Match)
        {
            RpcUpdateConnectionsCount(connectionsCount);
            // A late joiner's own scores are still 0 until it is sent the server's.
            RpcUpdateScore(redScore, blueScore);

            // A TargetRpc needs the NetworkConnection itself, so it is looked up by id here; if
            // that connection is already gone, nothing is sent.
            NetworkConnection target = NetworkServer.connections.FirstOrDefault(c => c != null && c.connectionId == connectionId);
            if (target != null)
            {
                TargetRequestSpectatorMode(target);
            }
        }
    }

    private int countPlayerConnections()
    {
        return NetworkServer.connections.Count(c => c != null && c.playerControllers != null && c.playerControllers.Count > 0);
    }

    /// <summary>
    /// Runs only on the target client, so the coroutine it starts runs there too.
    /// </summary>
    [TargetRpc]
    private void TargetRequestSpectatorMode(NetworkConnection target)
    {
        StartCoroutine(WaitAndEnterSpectatorMode());
    }

    private IEnumerator WaitAndEnterSpectatorMode()
    {
        // Checks once per frame until this client's local PlayerController exists, because the
        // spectator command is issued through that player.
        PlayerController player = null;
        // Wait until the client has a local player
        while (player == null)
        {
            player = FindObjectsOfType<PlayerController>().FirstOrDefault(pc => pc.isLocalPlayer);
            yield return null;
        }

        // Repeats on this client what RpcStartMatch does on the clients that were present when the
        // match began.
        UpdateGameStateText("Match in progress");
        this.gamePhase = Phase.Match;
        UpdateScoreBoard();
        HideButtons();

        player.GetGameController().spectatorPlayerControllerLocal = player;
        CustomNetworkManager.instance.spectatingText = "[Spectating]";
        // Now you can safely call the command
        player.CmdEnterSpectatorMode(player.gameObject);
    }

    [ClientRpc]
    private void RpcUpdateReadyCount(int newReadyCount, int newConnectionsCount, int newBlueTeamCount, int newRedTeamCount)
    {
        // These fields are what UpdatePlayerBoard displays on the client.
        this.readyCount = newReadyCount;
        this.connectionsCount = newConnectionsCount;
        this.blueTeamCount = newBlueTeamCount;
        this.redTeamCount = newRedTeamCount;
        UpdatePlayerBoard();
    }

    [ClientRpc]
    private void RpcUpdateConnectionsCount(int newConnectionsCount)
    {
        // Only the field changes here; the player board is not redrawn.
        this.connectionsCount = newConnectionsCount;
    }

    /// <summary>
    /// Has no effect in this game state.
    /// </summary>
    [Server]
    public override void OnSpikePlanted()
    {
    }

    [Server]
    private void CheckStartGame()
    {
        if (gamePhase != Phase.Lobby)
        {
            return;
        }

        // The match starts only when every connection that owns a player is ready and there are at
        // least two of them. readyCount counts the true entries in readyStatus, which is cleared
        // when a match ends and loses the entries of gone connections at each SetReady.
        if (readyCount == connectionsCount && readyCount >= 2)
        {
            // The balance check runs only once everyone is ready. For example, 3 Blue against 1
            // Red differ by 2, so the game gives a warning and stays in the lobby until a later
            // SetReady changes the numbers.
            if (Math.Abs(blueTeamCount - redTeamCount) > 1)
            {
                RpcWarnImbalance();
            }
            else
            {
                // The server switches to Match before anything else, because ScoreGoal and the
                // timer loop act only while the phase is Match.
                this.gamePhase = Phase.Match;
                GameController gameController = FindObjectOfType<GameController>();
                RpcStartMatch(gameController.respawnDelay);
                ResetBallAndPlayersServer();
                // The timer gets the same delay as RpcStartMatch, so its countdown lines up with
                // the clients' DelayedStartMatch.
                StartMatchTimer(gameController.respawnDelay);
            }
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
        this.gamePhase = Phase.Match;
        UpdateScoreBoard();
        HideButtons();

        StartCoroutine(DelayedStartMatch(delay));
    }

    private IEnumerator DelayedStartMatch(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        UpdateGameStateText("Match in progress");
    }

    [Server]
    public override void ScoreGoal(string goalColor)
    {
        // A ball in one team's goal scores for the other team: "GoalBlue" adds to red. Any other
        // string changes nothing except refreshing the scoreboard. For example, red at 4 plus one
        // ball in GoalBlue makes 5, so the match ends with "Red".
        if (gamePhase != Phase.Match)
        {
            return;
        }

        if (goalColor == "GoalBlue")
        {
            this.redScore++;
            RpcUpdateScore(redScore, blueScore);
            if (redScore >= scoreToWin)
            {
                // RpcUpdateScore has already carried the final score; the reset then sets the
                // server's scores to zero, so the UpdateScoreBoard call below shows 0 to 0 on the
                // server.
                ResetStatusServer();
                RpcEndMatch("Red");
            }
        }
        else if (goalColor == "GoalRed")
        {
            this.blueScore++;
            RpcUpdateScore(redScore, blueScore);
            if (blueScore >= scoreToWin)
            {
                ResetStatusServer();
                RpcEndMatch("Blue");
            }
        }

        UpdateScoreBoard();
    }

    private void ResetStatusServer()
    {
        // Leaving Match also ends the loop in MatchTimerCoroutine at its next check and skips its
        // final block, so a match won by goals is not ended a second time.
        this.gamePhase = Phase.Lobby;
        this.redScore = 0;
        this.blueScore = 0;
        this.readyCount = 0;
        this.blueTeamCount = 0;
        this.redTeamCount = 0;
        this.idleTime = 0;
        readyStatus.Clear();
        teamColorStatus.Clear();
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
        // The winner text appears at once, but the client goes back to the lobby only after
        // respawnDelay. "Draw" comes only from the timer path.
        UpdateVictoryText(winningTeam == "Draw" ? "Draw!" : winningTeam + " team wins!");

        GameController gameController = FindObjectOfType<GameController>();

        StartCoroutine(DelayedEndMatch(gameController.respawnDelay));
    }

    private IEnumerator DelayedEndMatch(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // Clears the same lobby fields on the client as ResetStatusServer does on the server, then
        // resets the lobby UI.
        this.gamePhase = Phase.Lobby;
        this.redScore = 0;
        this.blueScore = 0;
        this.readyCount = 0;
        this.redTeamCount = 0;
        this.blueTeamCount = 0;
        UpdateGameStateText("Lobby: Select Team.");
        UpdatePlayerBoard();
        ResetButtons();
    }

    [Server]
    private void StartMatchTimer(float delay)
    {
        StartCoroutine(MatchTimerCoroutine(delay));
    }

    private IEnumerator MatchTimerCoroutine(float delay)
    {
        // Rounds the delay up to whole seconds for the countdown, so a 2.5-second delay shows 3,
        // 2, 1.
        int countDown = Mathf.CeilToInt(delay);

        while (countDown > 0)
        {
            RpcUpdateCountDownText(countDown);
            yield return new WaitForSeconds(1);
            countDown--;
        }

        int secondsRemaining = matchDuration;

        // The loop ends early if a goal win has already moved the phase back to Lobby.
        while (secondsRemaining > 0 && gamePhase == Phase.Match)
        {
            RpcUpdateTimerText(secondsRemaining);
            yield return new WaitForSeconds(1);
            secondsRemaining--;

            int activePlayerCount = 0;
            foreach (PlayerController player in FindObjectsOfType<PlayerController>())
            {
                if (player != null && player.gameObject.activeSelf)
                {
                    activePlayerCount++;
                }
            }
            // The check comes before the increment, so with idleTime at 0 the match stops on the
            // eleventh straight second with no active player.
            if (activePlayerCount == 0)
            {
                if (idleTime >= 10) break;
                idleTime++;
            }
            else
            {
                idleTime = 0;
            }
        }

        // Reached only when time ran out or the match went idle. The winner is read before
        // ResetStatusServer sets the scores to zero, and equal scores give "Draw".
        if (gamePhase == Phase.Match)
        {
            ResetBallAndPlayersServer();
            string winningTeam = redScore > blueScore ? "Red" : blueScore > redScore ? "Blue" : "Draw";
            ResetStatusServer();
            RpcEndMatch(winningTeam);
        }
    }

    [ClientRpc]
    private void RpcUpdateTimerText(int seconds)
    {
        // For example, 75 seconds gives 1 and 15, shown as "1:15"; D2 pads the seconds to two
        // digits.
        int minutes = seconds / 60;
        int secs = seconds % 60;
        UpdateVictoryText(string.Format("{0}:{1:D2}", minutes, secs));
    }

    [ClientRpc]
    private void RpcUpdateCountDownText(int seconds)
    {
        UpdateVictoryText(string.Format("{0}", seconds));
    }

    [Server]
    public override void ResetBallAndPlayersServer()
    {
        GameController gameController = FindObjectOfType<GameController>();
        if (gameController == null)
        {
            Debug.LogError("GameController not found!");
            return;
        }

        GameObject existingBall = GameObject.FindWithTag("Ball");
        if (existingBall != null)
        {
            Vector3 pos = existingBall.transform.position;
            Quaternion rot = existingBall.transform.rotation;
            Dictionary<GameObject, Vector3> playerSpawnPointDictionary = gameController.GetRandomSpawnPointForAllPlayersServer();
            // Turns the dictionary into two arrays of the same length, where index i pairs a
            // player with its spawn point.
            GameObject[] players = new GameObject[playerSpawnPointDictionary.Count];
            Vector3[] spawnPoints = new Vector3[playerSpawnPointDictionary.Count];
            int i = 0;
            foreach (var key in playerSpawnPointDictionary.Keys)
            {
                players[i] = key;
                spawnPoints[i] = playerSpawnPointDictionary[key];
                i++;
            }
            gameController.RpcCreateBallExplosion(pos, rot, players, spawnPoints);

            // Remove the old ball
            if (existingBall.GetComponent<NetworkIdentity>() != null)
            {
                NetworkServer.Destroy(existingBall);
            }
            else
            {
                Destroy(existingBall);
            }
        }

        // hasBallServer is the server's flag; each client clears its own cosmetic ball through the
        // client-side hasBall.
        RpcDestroyCosmeticBalls();

        foreach (PlayerController player in FindObjectsOfType<PlayerController>())
        {
            if (player != null && player.hasBallServer)
            {
                player.hasBallServer = false;
            }
        }

        gameController.DelayedSpawnBallServer();
    }

    [ClientRpc]
    private void RpcDestroyCosmeticBalls()
    {
        foreach (PlayerController player in FindObjectsOfType<PlayerController>())
        {
            if (player != null && player.hasBall)
            {
                player.DestroyCosmeticBall();
            }
        }
    }

    private void UpdatePlayerBoard()
    {
        // Each of these UI helpers finds the UIManager and does nothing when there is none.
        UIManager uiManager = FindObjectOfType<UIManager>();
        if (uiManager != null)
        {
            uiManager.UpdatePlayerBoard(blueTeamCount, redTeamCount, readyCount, connectionsCount);
        }
    }

    private void UpdateScoreBoard()
    {
        UIManager uiManager = FindObjectOfType<UIManager>();
        if (uiManager != null)
        {
            uiManager.UpdateScoreBoard(blueScore, redScore);
        }
    }

    private void UpdateGameStateText(string text)
    {
        UIManager uiManager = FindObjectOfType<UIManager>();
        if (uiManager != null)
        {
            uiManager.UpdateGameStateText(text);
        }
    }

    private void UpdateVictoryText(string text)
    {
        UIManager uiManager = FindObjectOfType<UIManager>();
        if (uiManager != null)
        {
            uiManager.UpdateVictoryText(text);
        }
    }

    private void HideButtons()
    {
        UIManager uiManager = FindObjectOfType<UIManager>();
        if (uiManager != null)
        {
            uiManager.HideButtons();
        }
    }

    private void ResetButtons()
    {
        UIManager uiManager = FindObjectOfType<UIManager>();
        if (uiManager != null)
        {
            uiManager.ResetButtons();
        }
    }

}
