/*
 * Returns to the title scene through Netcode's scene manager. When no NetworkManager exists yet,
 * it first starts an offline session so that a manager is available for the load.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public class EndMultiplayerEndSceneButton : MonoBehaviour
{
    /// <summary>
    /// Set when the routine starts and never cleared, so later ReturnToLobby calls are ignored.
    /// </summary>
    private bool _loadingInitiated;
    
    public void ReturnToLobby()
    {
        if (_loadingInitiated == false)
        {
            StartCoroutine(NextSceneRoutine());
        }
    }
    
    private IEnumerator NextSceneRoutine()
    {
        _loadingInitiated = true;
        
        if (NetworkManager.Singleton == null)
        {
            NetworkGameState.SetNetworkMode(NetworkMode.Offline);
            
            var setupTask = NetworkGameState.SessionManager.Initialize();
            // Polls the task once per frame, because a coroutine cannot await it.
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
        
        NetworkManager.Singleton.SceneManager.LoadScene(SceneNames.TitleScene, UnityEngine.SceneManagement.LoadSceneMode.Single);    
    }
}
