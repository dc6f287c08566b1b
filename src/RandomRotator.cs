using UnityEngine;

/// <summary>
/// Exposes rotationSpeed as a setting, but this component applies no rotation itself.
/// </summary>
public class RandomRotator : MonoBehaviour
{
    // Rotation speed

    public float rotationSpeed;

    // Use this for initialization

    void Start()
    {
    }
}
