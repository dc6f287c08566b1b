using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;

/// <summary>
/// Server-only bomb timer: announces the plant, waits, then explodes, damages, scores and resets
/// the round.
/// </summary>
public class DetonateByTime : NetworkBehaviour
{
    public float lifetime;
    public float impactForce;
    public float impactRadius;
    public int damage;

    /// <summary>
    /// Runs only on the server, so clients never start their own countdown or apply damage.
    /// </summary>
    public override void OnStartServer()
    {
        // Delay and then detonate the bomb
        StartCoroutine(DelayedDetonate(lifetime));
    }

    private IEnumerator DelayedDetonate(float lifetime)
    {
        // Find the GameState instance
        GameState gameState = FindObjectOfType<GameState>();
        if (gameState == null)
        {
            Debug.LogError("GameState not found!");
        }
        else
        {
            // Check if the game phase is set to "Match"
            if (gameState.gamePhase == GameState.Phase.Match)
            {
                // Call the OnSpikePlanted function
                gameState.OnSpikePlanted();
            }
        }
        // OnSpikePlanted runs before the wait, so the plant is registered at once, not at
        // detonation.
        yield return new WaitForSeconds(lifetime);

        // Find the GameController by tag
        GameObject gameControllerObject = GameObject.FindWithTag("GameController");

        if (gameControllerObject != null)
        {
            // Access the GameController component and call the required functions
            GameController gameController = gameControllerObject.GetComponent<GameController>();
            // The explosion effect goes to clients by RPC; damage below is applied on the server
            // only.
            gameController.RpcCreateExplosion(transform.position, transform.rotation);
            gameController.ExplosionDamagePlayerServer(transform.position, impactRadius, impactForce, damage);
            // The bomb object is destroyed only when the controller was found; otherwise it stays
            // in the scene.
            GameObject.Destroy(gameObject);
        }
        else
        {
            Debug.Log("GameController not found!");
        }

        // Call the ScoreGoal function
        if (gameState == null)
        {
            Debug.LogError("GameState not found!");
        }
        else
        {
            if (gameState.gamePhase == GameState.Phase.Match)
            {
                // Scores only while still in the Match phase, but the reset below runs in any
                // phase.
                gameState.ScoreGoal("GoalBlue");
            }
            // Reset the ball and players
            gameState.ResetBallAndPlayersServer();
        }
    }
}
