/*
 * Tests of a player's life on the scene: spectating as a late joiner, dying and respawning for
 * players and bots, bots named on the command line, pickups, and the projectiles weapons fire.
 * JoinLateAsBlue puts this machine's client, Player0, on Blue after a match has begun, and
 * RunExample starts the built game as its own dotnet process, feeds it a script on standard input
 * and returns what it printed.
 */
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class PlayerTests : SceneTest
{
    /// <summary>
    /// This machine's client joins Blue during a match between other clients.
    /// </summary>
    private PlayerController JoinLateAsBlue()
    {
        // The local client takes connection id 0, so its player object is Player0; players from
        // StartMatch and Connect are numbered from 1, as the spectating tests expect.
        scene.Join(0);
        PlayerController spectator = Find("Player0").GetComponent<PlayerController>();
        spectator.CmdChangeTeams("Blue");
        spectator.CmdSetReady(true);
        Host.Frame();
        return spectator;
    }

    [Fact]
    public void LateJoinerSpectatesWithItsKeys()
    {
        Build("FractureBall");
        PlayerController teammate = StartMatch("Blue", "Red")[0];
        PlayerController spectator = JoinLateAsBlue();
        Assert.False(spectator.gameObject.activeSelf);
        Assert.Contains("[Spectating]", Host.Labels);

        Press(KeyCode.Space);
        // Player1 is the Blue teammate from StartMatch; following it puts the spectator on its
        // position.
        Assert.Contains("[Spectating Player1]", Host.Labels);
        Assert.Equal(teammate.transform.position, spectator.transform.position);

        Press(KeyCode.Escape);
        Assert.Contains("[Spectating]", Host.Labels);
        float x = spectator.transform.position.x;
        // One second of the right arrow moves the free camera by cameraScrollSpeed, checked to
        // three decimal places.
        Host.HoldKey(KeyCode.RightArrow, 1f);
        Assert.Equal(x + Controller.cameraScrollSpeed, spectator.transform.position.x, 3);

        Press(KeyCode.Return);
        Assert.Contains("[Spectating]", Host.Labels);
        // Return during the match is not a respawn: after 3 s the spectator is still inactive.
        Host.Run(3);
        Assert.False(spectator.gameObject.activeSelf);
    }

    [Fact]
    public void SpaceFollowsActiveTeammatesInTurnAndWraps()
    {
        Build("FractureBall");
        StartMatch("Blue", "Red", "Blue");
        JoinLateAsBlue();
        // StartMatch made Player1 Blue, Player2 Red and Player3 Blue, so Space skips Red Player2
        // and after Player3 wraps back to Player1.
        foreach (string name in new[] { "Player1", "Player3", "Player1" })
        {
            Press(KeyCode.Space);
            Assert.Contains($"[Spectating {name}]", Host.Labels);
        }
    }

    [Fact]
    public void ArrowsScrollWithinTheBoundariesAndReturnRespawnsAfterTheMatch()
    {
        Build("FractureBall");
        PlayerController[] players = StartMatch("Blue", "Red");
        PlayerController spectator = JoinLateAsBlue();
        // Both keys are held long enough to reach the edges, where the position is expected to
        // stop at x -149 and y 50 rather than keep moving.
        Host.HoldKey(KeyCode.LeftArrow, 15f);
        Host.HoldKey(KeyCode.UpArrow, 5f);
        Assert.Equal(new Vector3(-149, 50, 0), spectator.transform.position);

        // With nobody left playing, the match ends after ten idle seconds.
        foreach (PlayerController player in players)
        {
            player.connectionToClient.Disconnect();
        }
        // Fourteen seconds is past the eleven that the draw test needs for an empty match to end.
        Host.Run(14);
        Press(KeyCode.Return);
        Assert.DoesNotContain(Host.Labels, label => label.StartsWith("[Spectating"));
        Host.Run(3);
        Assert.True(spectator.gameObject.activeSelf);
        // Return after the match respawns the spectator at Blue's spawn point, x -100, opposite to
        // Red's x 100 expected below.
        Assert.Equal(-100, spectator.transform.position.x);
    }

    [Fact]
    public void PlayerDiesOnceAndRespawnsAtItsTeamsSpawnPoint()
    {
        Build("FractureBall");
        PlayerController player = Connect("Red");
        // Red starts at 100 health: 60 damage leaves 40, the next 40 kills, and the third hit on
        // an already dead player must not explode it again.
        player.TakeDamage(60);
        Assert.True(player.gameObject.activeSelf);
        player.TakeDamage(40);
        player.TakeDamage(40);
        Assert.False(player.gameObject.activeSelf);
        Assert.Equal(1, Count("PlayerExplosion(Clone)"));
        Host.Run(3);
        Assert.True(player.gameObject.activeSelf);
        Assert.Equal(100, player.health);
        Assert.Equal(100, player.transform.position.x);
    }

    [Fact]
    public void BotDiesAndTheServerRespawnsIt()
    {
        Build("FractureBall");
        SpawnBots("ixtemex");
        PlayerController bot = Find("Bot(Clone)").GetComponent<PlayerController>();
        bot.TakeDamage(100);
        Assert.False(bot.gameObject.activeSelf);
        Assert.Equal(0, Count("PlayerExplosion(Clone)"));
        Host.Run(3);
        Assert.True(bot.gameObject.activeSelf);
        Assert.Equal(100, bot.health);
    }

    [Fact]
    public void BotsNamedOnTheCommandLine()
    {
        // With ixtemex the game is expected to report an active Bot(Clone), with another value no
        // such object.
        Assert.Contains("Bot(Clone): active True", RunExample("ixtemex", "show Bot(Clone)"));
        Assert.Contains("no object named Bot(Clone)", RunExample("other", "show Bot(Clone)"));
    }

    private static string RunExample(string bots, string script)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (string argument in new[] { typeof(GameScene).Assembly.Location, "FractureBall", "-bots", bots })
        {
            start.ArgumentList.Add(argument);
        }
        using Process process = Process.Start(start);
        process.StandardInput.WriteLine(script);
        // Closing standard input ends the script, so the game can finish and exit.
        process.StandardInput.Close();
        // All output is read before WaitForExit, so the child never blocks on a full output pipe
        // while this process waits for it to exit.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    [Fact]
    public void PickupsByOverlapAndByContactFillTheInventoryAndComeBack()
    {
        Build("FractureBall");
        PlayerController player = Connect("Blue");
        Host.Touch(player.gameObject, Find("MirvPickup"));
        Host.Touch(player.gameObject, Find("ShardPickup"));
        Assert.Equal(new[] { "MirvPickup", "ShardPickup" }, player.inventory);
        Assert.Null(Find("MirvPickup"));
        // After 10 s each taken pickup is expected back as a clone, the mirv pickup at (-40, 20,
        // 0).
        Host.Run(10);
        Assert.Equal(new Vector3(-40, 20, 0), Find("MirvPickup(Clone)").transform.position);
        Assert.NotNull(Find("ShardPickup(Clone)"));
    }

    [Fact]
    public void OnlyARedPlayerTakesTheSpike()
    {
        Build("CosmicStrike");
        PlayerController blue = Connect("Blue");
        PlayerController red = Connect("Red");
        Host.Touch(blue.gameObject, Find("Spike"));
        Assert.False(blue.hasSpikeServer);
        Host.Touch(red.gameObject, Find("Spike"));
        Assert.True(red.hasSpikeServer && red.hasSpike);
        Assert.Null(Find("Spike"));
        Assert.NotNull(Find("CosmeticSpike(Clone)"));
    }

    [Fact]
    public void MirvSplitsIntoAFanOfPayloads()
    {
        Build("FractureBall");
        PlayerController player = Connect("Blue");
        PlayerController other = Connect("Red");
        Host.Touch(player.gameObject, Find("MirvPickup"));
        player.CmdFire();
        GameObject mirv = Find("Mirv(Clone)");
        Assert.Equal(player.netId, mirv.GetComponent<SpawnMirvPayload>().spawnedBy);
        // The mirv flies straight up at 12, and within 1 s it is destroyed and split into three
        // payloads of the same speed.
        Assert.Equal(new Vector2(0, 12), mirv.GetComponent<Rigidbody2D>().velocity);
        Host.Run(1);
        // Assert.True with == is used because a destroyed object keeps its reference; the Object
        // operator == counts it as null, while Assert.Null would not.
        Assert.True(mirv == null);
        Rigidbody2D[] payloads = Object.FindObjectsOfType<Rigidbody2D>().Where(b => b.gameObject.name == "MirvPayload(Clone)").ToArray();
        Assert.Equal(3, payloads.Length);
        Assert.All(payloads, payload => Assert.Equal(12, payload.velocity.magnitude, 3));
        // The payloads are never spawned, yet they hit where the server runs.
        Assert.Null(Host.Touch(payloads[0].gameObject, other.gameObject));
        Assert.Equal(85, other.health);
        Assert.True(payloads[0] == null);
    }

    [Fact]
    public void ShardBombBurstsIntoEightShardsForAPlayerAndForABot()
    {
        Build("FractureBall");
        PlayerController player = Connect("Blue");
        SpawnBots("ixtemex");
        PlayerController bot = Find("Bot(Clone)").GetComponent<PlayerController>();
        Host.Touch(player.gameObject, Find("ShardPickup"));
        player.CmdFire();
        Host.Touch(Find("ShardBomb(Clone)"), Find("Obstacle"));
        Host.Run(10);
        Host.Touch(bot.gameObject, Find("ShardPickup(Clone)"));
        bot.CmdFire();
        Host.Touch(Find("ShardBomb(Clone)"), Find("Obstacle"));

        IgnoreCollisionWithSpawner[] shards = Object.FindObjectsOfType<IgnoreCollisionWithSpawner>().Where(s => s.gameObject.name == "Shard(Clone)").ToArray();
        // A player's shards are made by each client; a bot's are spawned by the server.
        Assert.Equal(8, shards.Count(s => s.spawnedBy == player.netId && s.netId.IsEmpty()));
        Assert.Equal(8, shards.Count(s => s.spawnedBy == bot.netId && !s.netId.IsEmpty()));
        // Eight shards each from the player and the bot, all at speed 5; one of the player's
        // shards takes 10 of the bot's 100 health.
        Assert.All(shards, s => Assert.Equal(5, s.GetComponent<Rigidbody2D>().velocity.magnitude, 3));
        Host.Touch(shards.First(s => s.spawnedBy == player.netId).gameObject, bot.gameObject);
        Assert.Equal(90, bot.health);
    }

    [Fact]
    public void RipperPassesItsSpawnerForItsGracePeriodThenDamagesOnContact()
    {
        Build("FractureBall");
        PlayerController player = Connect("Blue");
        Host.Touch(player.gameObject, Find("RipperPickup"));
        player.CmdFire();
        GameObject ripper = Find("Ripper(Clone)");
        // Right after firing, the ripper and its spawner are an ignored pair, so the contact does
        // not happen.
        Assert.Equal("their collision is ignored", Host.Touch(ripper, player.gameObject));
        Host.Run(0.5f);
        Assert.Null(Host.Touch(ripper, player.gameObject));
        // After the 0.5 s grace period the same contact takes 25 health and destroys the ripper.
        Assert.Equal(75, player.health);
        Assert.True(ripper == null);
    }

    [Fact]
    public void RepulserTurnsBackOtherPlayersProjectiles()
    {
        Build("FractureBall");
        PlayerController shooter = Connect("Red");
        PlayerController target = Connect("Blue");
        shooter.transform.position = Vector3.zero;
        // The target is 4 above the shooter; it fires its mirv first and then the repulser, in the
        // order they were picked up.
        target.transform.position = new Vector3(0, 4, 0);
        Host.Touch(shooter.gameObject, Find("RipperPickup"));
        Host.Touch(target.gameObject, Find("MirvPickup"));
        Host.Touch(target.gameObject, Find("RepulserPickup"));
        shooter.CmdFire();
        target.CmdFire();
        target.CmdFire();
        // The ripper is expected at (0, -12), heading back down toward the shooter, while the
        // target's own mirv keeps (0, 12), untouched by its own repulser.
        Assert.Equal(new Vector2(0, -12), Find("Ripper(Clone)").GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(new Vector2(0, 12), Find("Mirv(Clone)").GetComponent<Rigidbody2D>().velocity);
    }

    [Fact]
    public void MirvTurnsAlongItsVelocityOffAnObstacle()
    {
        Build("FractureBall");
        PlayerController player = Connect("Blue");
        Host.Touch(player.gameObject, Find("MirvPickup"));
        player.CmdFire();
        Rigidbody2D mirv = Find("Mirv(Clone)").GetComponent<Rigidbody2D>();
        mirv.velocity = new Vector2(1, 1);
        Host.Touch(mirv.gameObject, Find("Obstacle"));
        // The expected 315 is -45 degrees; turning up (0, 1) by -45 gives (0.707, 0.707), the
        // direction of the (1, 1) velocity, so the mirv's up points where it moves.
        Assert.Equal(315, mirv.rotation, 2);
    }
}
