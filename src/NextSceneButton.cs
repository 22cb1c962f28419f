/*
 * Loads the scene set in the inspector through Netcode's scene manager. When no NetworkManager
 * exists, it first sets offline mode and starts an offline session.
 */
using System.Collections;
using Framework;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NextSceneButton : MonoBehaviour
{
    [SerializeField]
    private SceneReference _nextScene;
    
    public void NextScene()
    {
        StartCoroutine(NextSceneRoutine());
    }
    
    private IEnumerator NextSceneRoutine()
    {
        if (NetworkManager.Singleton == null)
        {
            NetworkGameState.SetNetworkMode(NetworkMode.Offline);
            
            var setupTask = NetworkGameState.SessionManager.Initialize();
            while (setupTask.IsCompleted == false)
            {
                yield return null;
            }

            var startTask = NetworkGameState.SessionManager.StartOfflineSession();
            while (startTask.IsCompleted == false)
            {
                yield return null;
            }
        }
        
        // Single mode replaces every open scene with the new one.
        NetworkManager.Singleton.SceneManager.LoadScene(_nextScene.SceneName, LoadSceneMode.Single);

    }
}
