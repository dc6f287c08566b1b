using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// On the server, a projectile is destroyed by whatever it touches, and a player it touches takes
/// its damage.
/// </summary>
public class DestroyByContact : NetworkBehaviour
{
    public int damage;

    protected virtual void OnCollisionEnter2D(Collision2D collision2D)
    {
        if (isServer)
        {
            HitServer(collision2D.gameObject);
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider2D)
    {
        if (isServer)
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
