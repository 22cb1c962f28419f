/*
 * Component whose Start and Update are empty, so it does nothing.
 */
using Framework;
using UnityEngine;

public class PillInformationUI : MonoBehaviour
{
    private void Start()
    {
        
    }
    private void Update()
    {
        
    }
}
