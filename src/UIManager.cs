/*
 * Drives the lobby and match HUD for the local player. The join-team buttons send a team change
 * through the local PlayerController and reveal the ready button. The ready button toggles a local
 * flag and sends it to the server, hiding the team buttons while ready. The HUD's other public
 * methods set text or button visibility for callers outside this class. Player counts and match
 * score share one text field, so whichever update runs last is what shows.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public Button readyButton;
    public Button joinBlueButton;
    public Button joinRedButton;
    public Text readyButtonText;
    public Text gameStateText;
    public Text scoreText;
    public Text victoryText;

    /// <summary>
    /// Mirrors the ready state last sent to the server; ResetButtons clears it without sending
    /// anything.
    /// </summary>
    private bool ready = false;

    private void Start()
    {
        if (readyButton == null)
        {
            Debug.LogError("UIManager: ReadyButton is not assigned in the Inspector.");
        }
        if (joinBlueButton == null)
        {
            Debug.LogError("UIManager: joinBlueButton is not assigned in the Inspector.");
        }
        if (joinRedButton == null)
        {
            Debug.LogError("UIManager: joinRedButton is not assigned in the Inspector.");
        }
        if (gameStateText == null)
        {
            Debug.LogError("UIManager: GameStateText is not assigned in the Inspector.");
        }
        if (scoreText == null)
        {
            Debug.LogError("UIManager: ScoreText is not assigned in the Inspector.");
        }
        if (victoryText == null)
        {
            Debug.LogError("UIManager: VictoryText is not assigned in the Inspector.");
        }

        // The ready button stays hidden until a team has been chosen.
        UpdateGameStateText("Lobby: Select Team.");
        readyButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Scans every PlayerController in the scene and returns the first owned by this client, or
    /// null with a warning when none is found or the client is not running.
    /// </summary>
    private PlayerController GetLocalPlayer()
    {
        if (NetworkClient.active)
        {
            PlayerController[] playerControllers = FindObjectsOfType<PlayerController>();

            foreach (var controller in playerControllers)
            {
                if (controller != null && controller.isLocalPlayer)
                {
                    return controller;
                }
            }
            Debug.LogWarning("UIManager: No local PlayerController found.");
        }
        else
        {
            Debug.LogWarning("UIManager: NetworkClient is not active.");
        }
        return null;
    }

    /// <summary>
    /// Each click flips the ready flag and sends the new value, so the text and team buttons always
    /// match what was last sent.
    /// </summary>
    public void OnReadyButtonClicked()
    {
        PlayerController localPlayer = GetLocalPlayer();

        if (localPlayer != null)
        {
            if (!ready)
            {
                ready = true;
                localPlayer.CmdSetReady(ready);

                readyButtonText.text = "Unready";

                // deactivate the join buttons
                joinBlueButton.gameObject.SetActive(false);
                joinRedButton.gameObject.SetActive(false);

                UpdateGameStateText("Lobby: Waiting for other players...");
            }
            else
            {
                ready = false;
                localPlayer.CmdSetReady(ready);

                readyButtonText.text = "Ready";

                // activate the join buttons again
                joinBlueButton.gameObject.SetActive(true);
                joinRedButton.gameObject.SetActive(true);

                UpdateGameStateText("Lobby: Press Ready.");
            }
            // Any earlier victory message is cleared on both branches.
            UpdateVictoryText("");
        }
    }

    /// <summary>
    /// Team changes are sent without waiting for a server reply, and the prompt moves straight to
    /// Ready.
    /// </summary>
    public void OnJoinBlueButtonClicked()
    {
        PlayerController localPlayer = GetLocalPlayer();

        if (localPlayer != null)
        {
            localPlayer.CmdChangeTeams("Blue");
            readyButton.gameObject.SetActive(true);
            UpdateGameStateText("Lobby: Press Ready.");
        }
    }

    public void OnJoinRedButtonClicked()
    {
        PlayerController localPlayer = GetLocalPlayer();

        if (localPlayer != null)
        {
            localPlayer.CmdChangeTeams("Red");
            readyButton.gameObject.SetActive(true);
            UpdateGameStateText("Lobby: Press Ready.");
        }
    }

    public void UpdateGameStateText(string text)
    {
        gameStateText.text = text;
    }

    public void UpdateVictoryText(string text)
    {
        victoryText.text = text;
    }

    /// <summary>
    /// Only flags and labels are reset here; ready-button visibility is left unchanged.
    /// </summary>
    public void ResetButtons()
    {
        ready = false;
        readyButtonText.text = "Ready";
        joinBlueButton.gameObject.SetActive(true);
        joinRedButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides all three lobby buttons at once.
    /// </summary>
    public void HideButtons()
    {
        readyButton.gameObject.SetActive(false);
        joinBlueButton.gameObject.SetActive(false);
        joinRedButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Writes to scoreText, replacing any score shown by UpdateScoreBoard.
    /// </summary>
    public void UpdatePlayerBoard(int blueTeam, int redTeam, int readyCount, int totalPlayers)
    {
        scoreText.text = $"Players Ready: {readyCount}/{totalPlayers} | Blue: {blueTeam} | Red: {redTeam}";
    }

    /// <summary>
    /// Shares scoreText with UpdatePlayerBoard, so this replaces the player-count line.
    /// </summary>
    public void UpdateScoreBoard(int blueScore, int redScore)
    {
        scoreText.text = $"Score Blue: {blueScore} | Score Red: {redScore}";
    }
}
