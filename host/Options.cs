// The start's options; read from the command line through the game's own GalviDex.CommandLine.
using System.IO;
using GalviDex;

namespace Host
{
    public class Options
    {
        public string Scene = SceneNames.SplashScene;
        public string DataDirectory = Path.Combine(Path.GetTempPath(), "pills-data");
        public string Name = "Player";
        public string Language = "english";
        public string LanAddress = "127.0.0.1";
        public int? Seed;
        public bool Editor;

        public static Options FromCommandLine()
        {
            var options = new Options();
            options.Scene = CommandLine.GetArg("--scene", options.Scene);
            options.DataDirectory = Path.GetFullPath(CommandLine.GetArg("--data", options.DataDirectory));
            options.Name = CommandLine.GetArg("--name", options.Name);
            options.Language = CommandLine.GetArg("--language", options.Language);
            options.LanAddress = CommandLine.GetArg("--lan-address", options.LanAddress);
            if (CommandLine.HasArg("--seed"))
            {
                options.Seed = CommandLine.GetArgInt("--seed");
            }
            options.Editor = CommandLine.HasArg("--editor");
            return options;
        }
    }
}
