using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Where the server runs, a projectile is destroyed by whatever it touches, and a player it touches
/// takes its damage. That includes the payloads and shards that a player's Rpcs make on the server's
/// own client, which are never spawned.
/// </summary>
public class DestroyByContact : NetworkBehaviour
{
    public int damage;

    protected virtual void OnCollisionEnter2D(Collision2D collision2D)
    {
        if (NetworkServer.active)
        {
            HitServer(collision2D.gameObject);
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider2D)
    {
        if (NetworkServer.active)
        {
            HitServer(collider2D.gameObject);
        }
    }

    private void HitServer(GameObject other)
    {
        if (other.CompareTag("Player"))
        {
            other.GetComponent<PlayerController>().TakeDamage(damage);
        }
        NetworkServer.Destroy(gameObject);
    }
}
