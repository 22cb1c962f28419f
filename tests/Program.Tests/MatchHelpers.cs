// What the match tests share: booting into MainScene with unlocks, clicks, the item offer, dispensing and turns.
using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests
{
    /// <summary>A single-player match in MainScene: the player (Unit0) against one AI (Unit1), by clicks and frames.</summary>
    public abstract class MatchTest : GameTest
    {
        protected static RoundManager Round => RoundManager.Instance;
        protected static RoundManager.RoundStates State => Round.CurrentRoundState;
        protected static Unit PlayerUnit => UnitManager.Instance.AllUnits[0];
        protected static Unit AiUnit => UnitManager.Instance.AllUnits[1];

        /// <summary>Boots into the match; unlocks are the ones a player who earned them has in the save (and so active).</summary>
        protected void StartMatch(params string[] unlocks)
        {
            Earned(unlocks);
            Boot(SceneNames.MainScene);
            UntilTheMatchIsSetUp();
        }

        void Earned(string[] unlocks)
        {
            if (unlocks.Length > 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
                File.WriteAllText(SavePath, new JObject { ["AlreadyUnlockedUnlocks"] = new JArray(unlocks) }.ToString());
            }
        }

        protected static readonly string[] NoPassives = new string[0];

        /// <summary>
        /// A match of unitCount units whose seats hold the passives that the start's `--passives` gives ("0=NAME,NAME" for
        /// the player's seat; nothing in the game grants one).
        /// </summary>
        protected void StartMatchWith(int unitCount, string[] passives, params string[] unlocks)
        {
            Earned(unlocks);
            Boot(SceneNames.MainScene, passives: passives);
            Engine.SceneBuilders[SceneNames.MainScene] = () => MatchSceneBuilder.Build(unitCount);
            EditorPreferences.NumberOfPlayersTotalInOfflineMode = unitCount;
            SceneManager.LoadScene(SceneNames.MainScene);
            UntilTheMatchIsSetUp();
        }

        void UntilTheMatchIsSetUp()
        {
            // The offline session starts with tasks that take wall-clock time (the LAN service's socket).
            Assert.True(Engine.RunUntil(() => RoundManager.HasInstance && Round.IsInitialised, 30f, realTime: true), "timed out");
        }

        protected static void Click(string name)
        {
            Commands.Execute("click " + name);
        }

        protected static void Click(Component target)
        {
            Engine.Click(target.gameObject);
            Engine.RunFrames(3);
        }

        /// <summary>The item offer: the player takes the first two options; the round sets up once the AI has its own.</summary>
        protected void ChooseItems()
        {
            RunUntil(() => State == RoundManager.RoundStates.OfferItems && PlayerUnit.ItemOptions.Count == Unit.ITEMOPTIONSLOTCOUNT);
            Click("Unit0/ItemOption0");
            Click("Unit0/ItemOption1");
            RunUntil(() => State == RoundManager.RoundStates.SetUp);
        }

        /// <summary>Clicks the dispenser button until the round's pills are all out and the first turn starts.</summary>
        protected void Dispense()
        {
            for (int i = 0; i < 30 && State == RoundManager.RoundStates.SetUp; i++)
            {
                Click(MatchSceneBuilder.DispenserButton);
                Engine.RunSeconds(1f);
            }
            RunUntil(() => State == RoundManager.RoundStates.ChoosingPillOrUsingItem);
        }

        protected static Pill PillWhere(System.Func<Pill, bool> condition)
        {
            return PillManager.Instance.CurrentPills.First(condition);
        }

        protected static bool IsPlain(Pill p) => !p.IsKillerPill && !p.IsHealthPill;

        protected void WaitForTurn(bool player)
        {
            RunUntil(() => State == RoundManager.RoundStates.ChoosingPillOrUsingItem && RoundManager.ActiveParticipant.IsAI != player && !Round.AnimationPlaying, 60f);
        }
    }
}
