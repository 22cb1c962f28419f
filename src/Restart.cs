/*
 * Provides an editor-only debug restart: pressing Backspace in the editor reloads the active
 * scene, once per instance, because _isRestarting is set and never cleared. In multiplayer only
 * the host reloads, through Netcode's scene manager, so connected clients load it too. Otherwise
 * the session is left and the NetworkManager is shut down and destroyed before Unity reloads the
 * scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Unity.Netcode;
public class Restart : MonoBehaviour
{
    private bool _isRestarting;
    #region Debug Features
    // Update is called once per frame
    void Update()
    {
        if (_isRestarting)
        {
            return;
        }
        
        // Restarts the current scene in editor
        if (Application.isEditor && Input.GetKeyDown(KeyCode.Backspace))
        {
            StartCoroutine(RestartRoutine());
        }
    }

    private IEnumerator RestartRoutine()
    {
        _isRestarting = true;
        
        if (NetworkManager.Singleton == null)
        {
            NetworkGameState.SetNetworkMode(NetworkMode.Offline);
            var setupTask = NetworkGameState.SessionManager.Initialize(); 
            
            while (!setupTask.IsCompleted)
            {
                yield return null;
            }
            
            var startTask = NetworkGameState.SessionManager.StartOfflineSession();
            
            while (!startTask.IsCompleted)
            {
                yield return null;
            }
        }
        
        if (RoundManager.IsMultiplayer)
        {
            if (NetworkManager.Singleton.IsHost)
            {
                NetworkManager.Singleton.SceneManager.LoadScene(SceneManager.GetActiveScene().name, LoadSceneMode.Single);
            }
        }
        else
        {
            var exitTask = NetworkGameState.SessionManager.LeaveSession();
            
            while (!exitTask.IsCompleted)
            {
                yield return null;
            }
            
            // Passing false keeps pending messages instead of discarding them. The loop below
            // waits for the shutdown to finish before the object is destroyed.
            NetworkManager.Singleton.Shutdown(false);
        
            while (NetworkManager.Singleton.ShutdownInProgress)
            {
                yield return null;
            }
            
            Destroy(NetworkManager.Singleton.gameObject);
            
            // Destroy takes effect at the end of the frame, so one frame passes before the reload.
            yield return null;
            
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);    
        }
    }
    #endregion
}
