// WinScene and LoseScene, where a single-player match ends: EndScene returns to the title after its wait.
using UnityEngine;

namespace Host
{
    public static class EndSceneBuilders
    {
        public static void BuildWinScene()
        {
            EndSceneWith("WinText", "You survived");
        }

        public static void BuildLoseScene()
        {
            EndSceneWith("LoseText", "You died");
        }

        static void EndSceneWith(string textName, string text)
        {
            KeptObjects.BuildIfMissing();
            TitleSceneBuilder.MainCamera();
            EndScene end = Host.Build.Object<EndScene>("EndScene", null, e => e.Set("_titleScene", Scenes.Reference(SceneNames.TitleScene)));
            Ui.Text(textName, end.transform, text);
        }
    }
}
