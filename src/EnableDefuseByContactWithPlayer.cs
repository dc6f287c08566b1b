/*
 * Flags a player as standing in the defuse area: entering this object's 2D trigger calls
 * SetAtDefuseSite(true) on the player's PlayerController, and leaving it sets the flag back to
 * false.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EnableDefuseByContactWithPlayer : NetworkBehaviour
{
    void OnTriggerEnter2D(Collider2D collider2d)
    {
        // Colliders not tagged "Player" are ignored.
        if (collider2d.gameObject.tag.Equals("Player"))
        {
            collider2d.gameObject.GetComponent<PlayerController>().SetAtDefuseSite(true);
        }
    }

    void OnTriggerExit2D(Collider2D collider2d)
    {
        if (collider2d.gameObject.tag.Equals("Player"))
        {
            collider2d.gameObject.GetComponent<PlayerController>().SetAtDefuseSite(false);
        }
    }
}
