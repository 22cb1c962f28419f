using UnityEngine;

/// <summary>
/// Both callbacks have no body, so this component has no runtime effect.
/// </summary>
public class StoryController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
