using UnityEngine;
using UnityEngine.Networking;

public class FixedExpander : MonoBehaviour
{
    public float expansionSpeed;

    // Start is called before the first frame update
    void Start(){}

    // Update is called once per frame
    void Update(){
        // Frame-rate independent growth, e.g. speed 2 over 0.5 seconds adds 1 to each axis.
        float expansion = expansionSpeed * Time.deltaTime;
        transform.localScale += new Vector3(expansion, expansion, expansion);
    }
}
