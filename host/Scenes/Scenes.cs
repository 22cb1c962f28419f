// The scenes and prefabs that Unity would load from asset files, registered with the engine stand-in by name.
using Framework;
using StandIn;

namespace Host
{
    public static class Scenes
    {
        public static void Register(Options options)
        {
            Prefabs.Register(options);
            Engine.SceneBuilders[SceneNames.SplashScene] = SplashSceneBuilder.Build;
            Engine.SceneBuilders[SceneNames.TitleScene] = TitleSceneBuilder.Build;
            Engine.SceneBuilders[SceneNames.TicketMachineScene] = TicketMachineSceneBuilder.Build;
            Engine.SceneBuilders[SceneNames.EndScene] = AfterMatchSceneBuilders.BuildEndScene;
            Engine.SceneBuilders[SceneNames.MpEndScene] = AfterMatchSceneBuilders.BuildMpEndScene;
            Engine.SceneBuilders[SceneNames.MainScene] = MatchSceneBuilder.Build;
            Engine.SceneBuilders[SceneNames.MultiplayerScene] = () => MatchSceneBuilder.Build(2);
            Engine.SceneBuilders[SceneNames.WinScene] = EndSceneBuilders.BuildWinScene;
            Engine.SceneBuilders[SceneNames.LoseScene] = EndSceneBuilders.BuildLoseScene;
        }

        /// <summary>A scene field as the inspector stores it: the scene's path.</summary>
        public static SceneReference Reference(string sceneName)
        {
            return new SceneReference().Set("m_ScenePath", sceneName);
        }
    }
}
