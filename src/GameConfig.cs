/*
 * Singleton asset holding the scene references, network manager prefab and player cap;
 * MainSceneToPlay picks the game scene from the network mode and the player count.
 */
using UnityEngine;
using Framework;

public class GameConfig : ScriptableObjectSingleton<GameConfig>
{
    public SceneReference GameSceneSP;
    public SceneReference GameSceneMPTwoPlayer;
    public SceneReference GameSceneMPThreeToFour;
    public GameObject NetworkManagerPrefab;

    public SceneReference MainSceneToPlay(int playerCount)
    {
        // In offline mode the single-player scene is returned whatever the player count.
        if (NetworkGameState.NetworkMode == NetworkMode.Offline)
        {
            return GameSceneSP;
        }

        // Online, 1 or 2 players get the two-player scene; 3 or more, such as 3, get the
        // three-to-four scene.
        if (playerCount <= 2)
        {
            return GameSceneMPTwoPlayer;
        }
        else
        {
            return GameSceneMPThreeToFour;
        }
    }

    public int MaxPlayers = 4;
}
