/*
 * Loads the configured scene by name in single mode, replacing the current scene.
 */
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;



public class SplashScreen : MonoBehaviour
{
	[SerializeField] SceneReference _sceneReference = null;

	public void TransitionToNextScene()
	{
		SceneManager.LoadScene(_sceneReference.SceneName);
	}
}
