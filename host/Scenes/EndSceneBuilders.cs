// WinScene and LoseScene, where a single-player match ends: the photo of the table and the run stats of the match, whose
// accept button (NextSceneButton) leads on to EndScene, which returns to the title.
namespace Host
{
    public static class EndSceneBuilders
    {
        public const string AcceptPrefab = "NextSceneAcceptButton";

        public static void BuildWinScene()
        {
            PhotoAndStats();
        }

        public static void BuildLoseScene()
        {
            PhotoAndStats();
        }

        /// <summary>The photo of the player and the AI (MainScene's two seats) and the stats, with "NextSceneAcceptButton(Clone)".</summary>
        static void PhotoAndStats()
        {
            AfterMatchSceneBuilders.PhotoAndStats(AfterMatchSceneBuilders.AcceptButton<NextSceneButton>(AcceptPrefab, nameof(NextSceneButton.NextScene),
                b => b.Set("_nextScene", Scenes.Reference(SceneNames.EndScene))), 2);
        }
    }
}
