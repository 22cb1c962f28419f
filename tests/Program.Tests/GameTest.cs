// What every test of the game shares: its own data folder, and the start booting the engine stand-in into a scene.
using System;
using System.IO;
using System.Text;
using Host;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "pills-test-" + Guid.NewGuid().ToString("N"));

        protected void Boot(string scene, string name = "Ann", string language = "english", bool editor = false, int seed = 1, string[] passives = null)
        {
            Start.Boot(new Options { Scene = scene, DataDirectory = DataDirectory, Name = name, Language = language, Editor = editor, Seed = seed, Passives = passives ?? new string[0] });
        }

        /// <summary>The game's save file in the test's data folder.</summary>
        protected string SavePath => Path.Combine(DataDirectory, "GameData", "MainSave.pill");

        /// <summary>The save file's JSON (the file is padded with zero bytes).</summary>
        protected JObject SavedJson()
        {
            return JObject.Parse(Encoding.UTF8.GetString(File.ReadAllBytes(SavePath)).TrimEnd('\0'));
        }

        protected static string ActiveScene => SceneManager.GetActiveScene().name;

        /// <summary>What the action printed (the game's Debug lines, the engine's messages).</summary>
        protected static string Printed(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        protected static void RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            Assert.True(Engine.RunUntil(condition, maxSeconds), "timed out");
        }

        public virtual void Dispose()
        {
            Engine.Reset(DataDirectory);
            Directory.Delete(DataDirectory, true);
        }
    }
}
