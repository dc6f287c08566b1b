/*
 * Tests of how a match ends in both modes: after the countdown a test scores, waits out a timer or
 * empties the server, then reads the score and victory texts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class MatchTests : SceneTest
{
    [Fact]
    public void BallCarriedIntoAGoalScoresAndFiveGoalsWin()
    {
        Build("FractureBall");
        PlayerController blue = StartMatch("Blue", "Red")[0];
        Host.Run(3);
        // Without the ball a goal is nothing.
        Host.Touch(blue.gameObject, Find("GoalRed"));
        Assert.Equal("Score Blue: 0 | Score Red: 0", ui.scoreText.text);
        // Each pass takes the ball, checks the server gave it to Blue and carries it into Red's
        // goal; the winning goal is left off the score check because the match then ends, and each
        // pass waits 3 s before the next pickup.
        for (int goal = 1; goal <= GameStateFractureBall.scoreToWin; goal++)
        {
            Host.Touch(blue.gameObject, Find("Ball(Clone)"));
            Assert.True(blue.hasBallServer);
            Host.Touch(blue.gameObject, Find("GoalRed"));
            if (goal < GameStateFractureBall.scoreToWin)
            {
                Assert.Equal($"Score Blue: {goal} | Score Red: 0", ui.scoreText.text);
            }
            Host.Run(3);
        }
        Assert.Equal("Lobby: Select Team.", ui.gameStateText.text);
        Assert.Equal("Blue team wins!", ui.victoryText.text);
        Assert.True(ui.joinBlueButton.gameObject.activeSelf && ui.joinRedButton.gameObject.activeSelf);
    }

    [Fact]
    public void TheTimerEndsTheMatchWithTheLeaderAsWinner()
    {
        Build("FractureBall");
        PlayerController blue = StartMatch("Blue", "Red")[0];
        Host.Run(3);
        Host.Touch(blue.gameObject, Find("Ball(Clone)"));
        Host.Touch(blue.gameObject, Find("GoalRed"));
        // The 3 s countdown has passed, so one second short of the match duration leaves 0:01 on
        // the clock.
        Host.Run(GameStateFractureBall.matchDuration - 1);
        Assert.Equal("0:01", ui.victoryText.text);
        Host.Run(1);
        Assert.Equal("Blue team wins!", ui.victoryText.text);
    }

    [Fact]
    public void TenIdleSecondsEndTheMatchInADraw()
    {
        Build("FractureBall");
        StartMatch("Blue", "Red");
        Host.Run(3);
        // Empty slots in NetworkServer.connections are null and are skipped; the list is copied
        // first so disconnecting does not alter the sequence being enumerated.
        foreach (NetworkConnection conn in NetworkServer.connections.Where(c => c != null).ToList())
        {
            conn.Disconnect();
        }
        Host.Run(10);
        // Ten seconds with nobody playing is not yet enough for a draw; the eleventh second is.
        Assert.NotEqual("Draw!", ui.victoryText.text);
        Host.Run(1);
        Assert.Equal("Draw!", ui.victoryText.text);
    }

    [Fact]
    public void PlantedSpikeDetonatesDamagesAndScoresForRed()
    {
        Build("CosmicStrike");
        PlayerController red = JoinAndReady("Red");
        PlayerController blue = Connect("Blue", 1);
        blue.CmdSetReady(true);
        Host.Run(3);
        red.transform.position = new Vector3(-60, 0, 0);
        Host.Touch(red.gameObject, Find("PlantSite"));
        // Without the spike, E plants nothing.
        Press(KeyCode.E);
        Assert.Null(Find("Bomb(Clone)"));
        Host.Touch(red.gameObject, Find("Spike(Clone)"));
        Press(KeyCode.E);
        Assert.Equal("Detonation in: 45s", ui.victoryText.text);
        Assert.Null(Find("CosmeticSpike(Clone)"));

        // Red is moved 1.2 to the right of the spot where it pressed E and Blue 0.5 to the left,
        // so both are within reach of the blast, and Red's expected push is along +x, away from
        // that spot.
        red.transform.position = new Vector3(-58.8f, 0, 0);
        blue.transform.position = new Vector3(-60.5f, 0, 0);
        Host.Run(44);
        Assert.Equal("Detonation in: 1s", ui.victoryText.text);
        Host.Run(1);
        Assert.Equal("Spike Detonated!", ui.victoryText.text);
        Assert.Equal("Score Blue: 0 | Score Red: 1", ui.scoreText.text);
        Assert.Equal(60, red.health);
        Assert.Equal(106, blue.health);
        Assert.Equal(new Vector2(10, 0), red.GetComponent<Rigidbody2D>().velocity);
    }

    [Fact]
    public void DefusedSpikeScoresForBlue()
    {
        Build("CosmicStrike");
        PlayerController blue = JoinAndReady("Blue");
        PlayerController red = Connect("Red");
        red.CmdSetReady(true);
        Host.Run(3);
        Host.Touch(red.gameObject, Find("Spike(Clone)"));
        red.CmdPlantSpike();
        Host.Touch(blue.gameObject, Find("Bomb(Clone)"));
        // Only Blue defuses.
        red.CmdDefuseSpike();
        Assert.NotNull(Find("Bomb(Clone)"));
        // E is pressed here for Blue, the player JoinAndReady made, which has touched the bomb.
        Press(KeyCode.E);
        Assert.Equal("Spike Defused!", ui.victoryText.text);
        Assert.Equal("Score Blue: 1 | Score Red: 0", ui.scoreText.text);
        Assert.Null(Find("Bomb(Clone)"));
        // The 45 s a planted spike takes to detonate pass without a further score, so the defused
        // bomb does not go off.
        Host.Run(45);
        Assert.Equal("Score Blue: 1 | Score Red: 0", ui.scoreText.text);
    }

    [Fact]
    public void RoundTimerRunningOutIsSpikeNotPlanted()
    {
        Build("CosmicStrike");
        StartMatch("Red", "Blue");
        // Nobody plants before the round timer ends, which is expected to count as a Blue point.
        Host.Run(3 + GameStateCosmicStrike.matchDuration);
        Assert.Equal("Spike Not Planted!", ui.victoryText.text);
        Assert.Equal("Score Blue: 1 | Score Red: 0", ui.scoreText.text);
    }
}
