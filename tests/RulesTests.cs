/*
 * Checks game rules on a simulated scene: priority queue order, growth and spin over simulated
 * time, stepped explosion damage, and team-based spawn points. Scene tests build FractureBall
 * through SceneTest, connect clients with Connect, then call server-side GameController methods.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesTests : SceneTest
{
    [Fact]
    public void PriorityQueueReturnsTheSmallestPriorityFirstAndThrowsWhenEmpty()
    {
        PriorityQueue queue = new PriorityQueue();
        foreach (float priority in new[] { 5f, 1f, 4f, 2f, 3f, 0.5f, 6f })
        {
            // Each item is its priority times ten, so dequeuing by ascending priority yields
            // ascending items, starting with 5 from priority 0.5.
            queue.Enqueue(priority * 10, priority);
        }
        Assert.Equal(5f, queue.Peek());
        Assert.Equal(new[] { 5f, 10f, 20f, 30f, 40f, 50f, 60f }, Enumerable.Range(0, 7).Select(_ => queue.Dequeue()));
        Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
        Assert.Throws<InvalidOperationException>(() => queue.Peek());
    }

    [Fact]
    public void ExpanderGrowsWithTimeAndRotatorSetsTheSpin()
    {
        // Resets the shared scene before the bare object is built.
        Host.Clear();
        GameObject explosion = new GameObject("Explosion");
        explosion.AddComponent<Rigidbody2D>();
        explosion.AddComponent<FixedExpander>().expansionSpeed = 2f;
        explosion.AddComponent<FixedRotator>().rotationSpeed = 720f;
        // At 2 per second for 0.5 s, the expected scale of 2 is the default scale 1 plus 1.
        Host.Run(0.5f);
        Assert.Equal(2f, explosion.transform.localScale.x, 3);
        Assert.Equal(720f, explosion.GetComponent<Rigidbody2D>().angularVelocity);
    }

    [Fact]
    public void ExplosionDamageFallsOffInStepsWithDistance()
    {
        Build("FractureBall");
        float[] distances = { 0.5f, 1.2f, 1.6f, 1.8f, 2.5f };
        PlayerController[] players = distances.Select(d => Connect("Blue", 1)).ToArray();
        for (int i = 0; i < players.Length; i++)
        {
            players[i].transform.position = new Vector3(distances[i], 0, 0);
        }
        Controller.ExplosionDamagePlayerServer(Vector3.zero, 2f, 10f, 40);
        // Expected health rises in steps with distance, from 106 at 0.5 to 150 at 2.5.
        Assert.Equal(new[] { 106, 110, 120, 130, 150 }, players.Select(p => p.health));
    }

    [Fact]
    public void SpawnPointsFollowTheTeam()
    {
        Build("FractureBall");
        GameObject player = Connect("Blue").gameObject;
        // Repeated because the spawn point is random; a Blue player's x stays at -100.
        for (int i = 0; i < 10; i++)
        {
            Assert.Equal(-100, Controller.GetRandomSpawnPointForPlayerServer(player).x);
        }
        player.GetComponent<PlayerController>().CmdChangeTeams("Red");
        for (int i = 0; i < 10; i++)
        {
            Assert.Equal(100, Controller.GetRandomSpawnPointForPlayerServer(player).x);
        }
        // An empty team may spawn on either side, so only the magnitude 100 is checked.
        player.GetComponent<PlayerController>().CmdChangeTeams("");
        Assert.Equal(100, Math.Abs(Controller.GetRandomSpawnPointForPlayerServer(player).x));
        player.GetComponent<PlayerController>().CmdChangeTeams("Green");
        Assert.Equal(Vector3.zero, Controller.GetRandomSpawnPointForPlayerServer(player));
    }
}
