/*
 * On the server only, waits `delay` seconds after the object starts, then has the spawning
 * player's PlayerController create MIRV payloads on clients from this object's position, rotation
 * and velocity, and destroys this object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;


public class SpawnMirvPayload : NetworkBehaviour
{
    public float delay;
    public float payloadSpeedOverride = 0;
    public NetworkInstanceId spawnedBy;

    public override void OnStartServer()
    {
        StartCoroutine(DelayedSpawn(delay));
    }

    IEnumerator DelayedSpawn(float delay)
    {

        yield return new WaitForSeconds(delay);

        GameObject spawner = NetworkServer.FindLocalObject(spawnedBy);
        Rigidbody2D rb = this.gameObject.GetComponent<Rigidbody2D>();
        // A zero override keeps the current physics velocity; any other value aims along local up,
        // e.g. 5 gives transform.up * 5.
        var velocity = payloadSpeedOverride == 0 ? rb.velocity : (Vector2)this.transform.up * payloadSpeedOverride;
        spawner.GetComponent<PlayerController>().RpcCreateMirvPayloads(this.gameObject.transform.position, this.gameObject.transform.rotation, velocity);

        Destroy(this.gameObject);
    }
}
