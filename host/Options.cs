// The start's options; read from the command line through the game's own GalviDex.CommandLine.
using System.IO;
using System.Linq;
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
        public AutoQuickJoinMode AutoQuickJoin = AutoQuickJoinMode.Off;
        public int VirtualPlayer = 1;
        /// <summary>Each "SEAT=NAME,NAME": a seat's passives (PassiveData asset names), as the match scene's inspector lists them.</summary>
        public string[] Passives = new string[0];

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
            options.AutoQuickJoin = System.Enum.Parse<AutoQuickJoinMode>(CommandLine.GetArg("--auto-quick-join", "Off"), true);
            options.VirtualPlayer = CommandLine.GetArgInt("--virtual-player", options.VirtualPlayer);
            options.Passives = CommandLine.GetAllArgs("--passives").ToArray();
            // The auto quick join is an editor preference: it plays as in the editor.
            options.Editor = CommandLine.HasArg("--editor") || options.AutoQuickJoin != AutoQuickJoinMode.Off;
            return options;
        }
    }
}
