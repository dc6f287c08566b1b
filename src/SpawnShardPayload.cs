/*
 * Adds a shard burst to the destroy-on-contact behaviour, run only on the server. Any collision,
 * or a trigger entered by an object tagged Player, releases the shards before the base handling
 * runs. A flag limits each object to one burst, however many contacts arrive. If the spawner has a
 * BotController, the server instantiates and network-spawns the shards itself; otherwise the
 * spawner's PlayerController creates them through a client RPC.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SpawnShardPayload : DestroyByContact
{
    public float shotSpeed = 10f;
    public NetworkInstanceId spawnedBy;

    private bool isShardSpawned = false;

    protected override void OnCollisionEnter2D(Collision2D collision2D)
    {
        if (isServer)
        {
            SpawnShards();
            base.OnCollisionEnter2D(collision2D);
        }
    }

    protected override void OnTriggerEnter2D(Collider2D collider2D)
    {
        if (isServer && collider2D.tag.Equals("Player"))
        {
            SpawnShards();
            base.OnTriggerEnter2D(collider2D);
        }
    }

    private void SpawnShards()
    {
        if (isShardSpawned)
        {
            return;
        }

        // Set before any spawning, so later contacts return early.
        isShardSpawned = true;
        GameObject spawner = NetworkServer.FindLocalObject(spawnedBy);

        if (spawner.GetComponent<BotController>() != null)
        {
            SpawnShardsOnServer(this.gameObject.transform.position, this.gameObject.transform.rotation, spawner);
        }
        else
        {
            spawner.GetComponent<PlayerController>().RpcCreateShardPayload(this.gameObject.transform.position, this.gameObject.transform.rotation);
        }
    }

    private void SpawnShardsOnServer(Vector3 position, Quaternion rotation, GameObject botPlayer)
    {
        PlayerController playerController = botPlayer.GetComponent<PlayerController>();
        // Eight directions 45 degrees apart around the heading; 180 points straight back.
        float[] angles = { -135, -90, -45, 0, 45, 90, 135, 180 };
        NetworkIdentity networkIdentity = botPlayer.GetComponent<NetworkIdentity>();

        foreach (float angle in angles)
        {
            // Rotating up by the angle and heading places each shard 0.75 units out, e.g. angle 90
            // with no rotation gives (-0.75, 0, 0).
            Vector3 offset = Quaternion.Euler(0, 0, angle) * rotation * new Vector3(0, 0.75f, 0);
            Quaternion shardRotation = Quaternion.Euler(0, 0, angle) * rotation;

            GameObject shard = Instantiate(playerController.shard, position + offset, shardRotation);
            // Shards move at half shotSpeed along the same axis, 5 units per second at the default
            // of 10.
            shard.GetComponent<Rigidbody2D>().velocity = Quaternion.Euler(0, 0, angle) * rotation * new Vector3(0, shotSpeed / 2, 0);

            if (networkIdentity != null)
            {
                // Stores the bot's netId on the shard before it is spawned on the network.
                shard.GetComponent<IgnoreCollisionWithSpawner>().spawnedBy = networkIdentity.netId;
            }
            NetworkServer.Spawn(shard);
        }
    }
}
