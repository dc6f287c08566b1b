/*
 * When a Player-tagged collider enters this trigger on the server, this hands the object to that
 * player's PlayerController and destroys it across the network. For some pickup tags, it also asks
 * the GameController to spawn the pickup again later.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PickupByOverlapWithPlayer : NetworkBehaviour
{
    /// <summary>
    /// Set on the first pickup so that later trigger events on this object return early.
    /// </summary>
    private bool isPickedUp;

    private void OnTriggerEnter2D(Collider2D collider2D)
    {
        if (isServer)
        {
            if (isPickedUp)
                return;
            if (collider2D.CompareTag("Player"))
            {
                PlayerController playerController = collider2D.gameObject.GetComponent<PlayerController>();
                // Only a Spike can be refused: it is taken only when the player's server team
                // equals "Red". Any other tag passes the last clause, so a Spike touched by a
                // player of another team stays in place.
                if (gameObject.CompareTag("Ball") || 
                    (gameObject.CompareTag("Spike") && playerController.teamColorServer.Equals("Red")) ||
                    !(gameObject.CompareTag("Spike")))
                {
                    isPickedUp = true;
                    playerController.PickUp(gameObject);
                    NetworkServer.Destroy(gameObject);
                }
                GameObject gameController = GameObject.FindWithTag("GameController");
                if (gameController != null)
                {
                    // These four tags ask the GameController for a delayed respawn, passing this
                    // object.
                    if (gameObject.CompareTag("MirvPickup") || gameObject.CompareTag("RepulserPickup") || gameObject.CompareTag("ShardPickup") || gameObject.CompareTag("RipperPickup"))
                    {
                        gameController.GetComponent<GameController>().DelayedSpawnPickupServer(gameObject);
                    }
                }
                else
                {
                    Debug.Log("GameController not found!");
                }
            }
        }
    }
}
