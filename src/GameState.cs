/*
 * Abstract NetworkBehaviour base for match rules: it holds the current phase, starting in Lobby,
 * and leaves readiness, scoring, spike and reset handling to subclasses.
 */
using UnityEngine;
using UnityEngine.Networking;

public abstract class GameState : NetworkBehaviour
{
    public enum Phase
    {
        Lobby,
        Match
    }

    public Phase gamePhase = Phase.Lobby;

    public abstract void SetReady(int connectionId, bool isReady, string teamColor);
    public abstract void OnSpikePlanted();
    public abstract void ScoreGoal(string goalColor);
    public abstract void ResetBallAndPlayersServer();
}
