/*
 * Tests of the lobby on the SceneTest base: each builds a game mode's scene, connects and readies
 * players, then checks the board texts and the game phase before and after the countdown.
 */
using UnityEngine;
using Xunit;

public class LobbyTests : SceneTest
{
    [Fact]
    public void TeamAndReadyFillTheBoardAndAllReadyStartTheMatch()
    {
        Build("FractureBall");
        JoinAndReady("Blue");
        // In the lobby the score text counts ready players over all players and, per team, only
        // the players who are ready.
        Assert.Equal("Players Ready: 1/1 | Blue: 1 | Red: 0", ui.scoreText.text);
        Assert.Equal("Lobby: Waiting for other players...", ui.gameStateText.text);

        Connect("Red").CmdSetReady(true);

        Assert.Equal("Match starting soon...", ui.gameStateText.text);
        Assert.Equal("Score Blue: 0 | Score Red: 0", ui.scoreText.text);
        Assert.Equal("3", ui.victoryText.text);
        Assert.False(ui.readyButton.gameObject.activeSelf || ui.joinBlueButton.gameObject.activeSelf);
        Host.Run(3);
        Assert.Equal("Match in progress", ui.gameStateText.text);
        Assert.Equal("10:00", ui.victoryText.text);
    }

    [Fact]
    public void ThreeAgainstOneIsTooImbalanced()
    {
        Build("FractureBall");
        StartMatch("Blue", "Blue", "Blue", "Red");
        Assert.Equal("Lobby: Team too imbalanced!", ui.gameStateText.text);
        Assert.Equal(GameState.Phase.Lobby, State.gamePhase);
    }

    [Theory]
    [InlineData("FractureBall")]
    [InlineData("CosmicStrike")]
    public void UnreadyAndGonePlayersCountForNeitherTeamAndHoldTheStart(string mode)
    {
        Build(mode);
        PlayerController[] players = { Connect("Blue"), Connect("Red"), Connect("Red") };
        players[0].CmdSetReady(true);
        players[1].CmdSetReady(true);
        Assert.Equal("Players Ready: 2/3 | Blue: 1 | Red: 1", ui.scoreText.text);
        players[0].CmdSetReady(false);
        Assert.Equal("Players Ready: 1/3 | Blue: 0 | Red: 1", ui.scoreText.text);

        // A ready player leaves; the unready one still holds the start.
        players[1].connectionToClient.Disconnect();
        players[2].CmdSetReady(true);
        // Two players remain and only players[2] is ready, so 1/2 with Red 1, and the unready
        // players[0] keeps the phase at Lobby.
        Assert.Equal("Players Ready: 1/2 | Blue: 0 | Red: 1", ui.scoreText.text);
        Assert.Equal(GameState.Phase.Lobby, State.gamePhase);
    }

    [Fact]
    public void CountdownRoundsUpAndTheTimerShowsMinutesAndSeconds()
    {
        Build("CosmicStrike");
        // With a 2.5 s delay each whole-second step lands mid-second, so the countdown texts are
        // rounded-up values: 2.5, 1.5 and 0.5 s left show 3, 2 and 1.
        Controller.respawnDelay = 2.5f;
        StartMatch("Red", "Blue");
        foreach (string text in new[] { "3", "2", "1", "2:00" })
        {
            Assert.Equal(text, ui.victoryText.text);
            Host.Run(1);
        }
        // With the loop's last step this is 55 s after the 2:00 reading, so 2:00 minus 55 s gives
        // 1:05.
        Host.Run(54);
        Assert.Equal("1:05", ui.victoryText.text);
    }
}
