/*
 * Makes a networked object pass through the collider of the object that spawned it, either
 * permanently or for a set time. The server and each client look up the spawner by the synced
 * spawnedBy id and set the same ignore pairs on their own side. A nonzero duration starts a
 * coroutine that later turns the same pairs back on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class IgnoreCollisionWithSpawner : NetworkBehaviour
{
    /// <summary>
    /// Seconds that collisions stay ignored; 0 leaves them ignored for as long as the object
    /// exists.
    /// </summary>
    public float duration;

    /// <summary>
    /// Carried in the spawn data, so it must be set before the object is spawned for both
    /// OnStartServer and OnStartClient to find the spawner.
    /// </summary>
    [SyncVar]
    public NetworkInstanceId spawnedBy;

    public override void OnStartServer()
    {
        base.OnStartServer();
        var spawner = NetworkServer.FindLocalObject(spawnedBy);
        IgnoreCollision(spawner);
        if (duration != 0)
        {
            StartCoroutine(UnignoreCollisionAfterDuration(spawner, duration));
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        var spawner = ClientScene.FindLocalObject(spawnedBy);
        IgnoreCollision(spawner);
        if (duration != 0)
        {
            StartCoroutine(UnignoreCollisionAfterDuration(spawner, duration));
        }
    }

    //Ignore collisions between a spawned object and a spawner
    private void IgnoreCollision(GameObject spawner)
    {
        if (spawner != null)
        {
            var collider2DToIgnore = spawner.GetComponent<Collider2D>();
            if (collider2DToIgnore != null)
            {
                var colliders = GetComponentsInChildren<Collider2D>();
                foreach (var collider in colliders)
                {
                    Physics2D.IgnoreCollision(collider, collider2DToIgnore, true);
                }
            }
        }
    }

    /// <summary>
    /// After duration seconds, this re-enables collisions between every child Collider2D and the
    /// spawner's Collider2D. If the spawner is gone by then, nothing is restored.
    /// </summary>
    private IEnumerator UnignoreCollisionAfterDuration(GameObject spawner, float duration)
    {
        yield return new WaitForSeconds(duration);

        if (spawner != null)
        {
            var collider2DToIgnore = spawner.GetComponent<Collider2D>();
            if (collider2DToIgnore != null)
            {
                var colliders = GetComponentsInChildren<Collider2D>();
                foreach (var collider in colliders)
                {
                    Physics2D.IgnoreCollision(collider, collider2DToIgnore, false);
                }
            }
        }
    }
}
