using UnityEngine;

/// <summary>
/// Marks the bot prefab, beside its PlayerController: bots take the server's paths for respawn,
/// knock-back and shards.
/// </summary>
public class BotController : MonoBehaviour
{
}
