using Host;
using Xunit;

namespace Program.Tests
{
    public class StartUpTests : GameTest
    {
        [Fact]
        public void SplashAnimationLoadsTheTitleScene()
        {
            Boot(SceneNames.SplashScene);
            Assert.Equal(SceneNames.SplashScene, ActiveScene);
            RunUntil(() => ActiveScene == SceneNames.TitleScene, SplashSceneBuilder.AnimationLength + 1f);
        }
    }
}
