/*
 * Pressing Escape toggles the pause menu whenever one exists and saves the game on each toggle;
 * QuitGame exits the application.
 */
using UnityEngine;
using Framework;
using SoundManager;

public class EscAndQuit : MonoBehaviour
{
    [SerializeField]
    private SceneReference _titleScene;

    private void Update()
    {
        // HasInstance is checked before Instance is used, so Escape does nothing in scenes without
        // a pause menu.
        if (Input.GetKeyDown(KeyCode.Escape) && PauseMenu.HasInstance)
        {
            var visible = !PauseMenu.Instance.IsVisible;
            PauseMenu.Instance.SetPauseMenuVisible(visible);
            GameSaveDataController.Instance.PerformSave(null);
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
