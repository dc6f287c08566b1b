using UnityEngine;
using UnityEngine.Networking;

public class FixedRotator : MonoBehaviour
{
    public float rotationSpeed;

    // Start is called before the first frame update
    void Start(){
        // Set once; needs a Rigidbody2D, and later physics may change the spin.
        GetComponent<Rigidbody2D>().angularVelocity = rotationSpeed;
    }
}
