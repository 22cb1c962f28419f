/*
 * A singleton that holds an Animator reference; its Start and Update do nothing.
 */
using Framework;
using UnityEngine;

public class TableTube : SingletonBehaviour<TableTube>
{
    [SerializeField] private Animator _switcherooAnimator;
    void Start()
    {
        
    }

    void Update()
    {

    }
}
