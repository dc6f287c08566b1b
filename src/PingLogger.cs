/*
 * Samples the local client's round-trip time at a fixed interval, writes it to the log, and can
 * draw the latest sample on screen.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PingLogger : MonoBehaviour
{
    [SerializeField] private float logIntervalSeconds = 1.0f;
    [SerializeField] private bool showOnScreen = true;

    private int currentPing;

    void Start()
    {
        StartCoroutine(PingLoggingRoutine());
    }

    System.Collections.IEnumerator PingLoggingRoutine()
    {
        while (true)
        {
            // The wait comes first, so the first sample only arrives after one interval. Until
            // then, and while disconnected, currentPing keeps its last value, which is 0 at start.
            yield return new WaitForSeconds(logIntervalSeconds);

            if (NetworkManager.singleton != null && NetworkManager.singleton.client != null)
            {
                if (NetworkManager.singleton.client.isConnected)
                {
                    currentPing = NetworkManager.singleton.client.GetRTT();
                    Debug.Log($"[NETWORK] Ping: {currentPing}ms");
                }
            }
        }
    }

    void OnGUI()
    {
        if (!showOnScreen)
            return;

        if (NetworkManager.singleton != null && NetworkManager.singleton.client != null && NetworkManager.singleton.client.isConnected)
        {
            GUIStyle style = new GUIStyle();
            style.fontSize = 20;
            style.normal.textColor = Color.green;

            // Shows the last sample, so the number can be up to logIntervalSeconds old.
            GUI.Label(new Rect(10, 10, 200, 30), $"Ping: {currentPing}ms", style);
        }
    }
}
