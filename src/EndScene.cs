using System.Collections;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndScene : MonoBehaviour
{
    [SerializeField] private SceneReference _titleScene;

    private void Start()
    {
        CursorController.UpdateCursorVisibilityBasedOnState();
        StartCoroutine(RestartRoutine());
    }

    private IEnumerator RestartRoutine()
    {
        // Stays 8 s on the end screen, then loads the title scene; no input shortens this.
        yield return new WaitForSeconds(8f);
        // The match's offline session is left first, so that the title does not take it for a lobby to return to.
        if (NetworkGameState.SessionManager?.IsInSession == true)
        {
            var leaveTask = NetworkGameState.SessionManager.LeaveSession();

            while (!leaveTask.IsCompleted)
            {
                yield return null;
            }
        }
        SceneManager.LoadScene(_titleScene.SceneName);
    }
}
