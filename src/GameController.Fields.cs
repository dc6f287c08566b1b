using UnityEngine;

/// <summary>
/// The boundaries that Start finds by name, and the prefabs set in the Inspector.
/// </summary>
public partial class GameController
{
    private GameObject leftBoundary;
    private GameObject rightBoundary;
    private GameObject topBoundary;
    private GameObject bottomBoundary;

    public GameObject botPrefab;
    public GameObject explosion;
    public GameObject playerExplosion;
    public GameObject ball;
    public GameObject spike;
    public GameObject mirvPickup;
    public GameObject repulserPickup;
    public GameObject shardPickup;
    public GameObject ripperPickup;
}
