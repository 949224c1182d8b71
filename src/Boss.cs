using UnityEngine;

/// <summary>
/// Both lifecycle methods are empty, so this component adds no behavior.
/// </summary>
public class Boss : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

        
    }
    
    // Update is called once per frame
    void Update()
    {

    }
}
