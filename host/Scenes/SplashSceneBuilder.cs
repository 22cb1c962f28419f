// SplashScene: the splash animation, whose last event calls SplashScreen.TransitionToNextScene.

namespace Host
{
    public static class SplashSceneBuilder
    {
        public const float AnimationLength = 2f;

        public static void Build()
        {
            KeptObjects.BuildIfMissing();
            TitleSceneBuilder.MainCamera();
            SplashScreen splash = Host.Build.Object<SplashScreen>("SplashScreen", null, s => s.Set("_sceneReference", Scenes.Reference(SceneNames.TitleScene)));
            // After AnimationLength seconds (2) this event calls TransitionToNextScene, which
            // leaves for the scene set as _sceneReference above.
            Host.Build.Add<AnimationEventAtTime>(splash.gameObject, e => e.Play(AnimationLength, splash.TransitionToNextScene));
        }
    }
}
