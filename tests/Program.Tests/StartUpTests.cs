using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class StartUpTests : GameTest
    {
        /// <summary>Boots into the title and runs until the save, the language and the player name are settled.</summary>
        void BootToTitle(string name = "Ann", string language = "english")
        {
            Boot(SceneNames.TitleScene, name, language);
            // Waits for the save file, the player name and the localisation setup, where backup
            // strings are allowed only when the language is English. Two more frames then let the
            // title screen settle.
            RunUntil(() => File.Exists(SavePath) && NetworkGameState.LocalPlayerName != null && LocalisationManager.AllowBackupStrings == (I2.Loc.LocalizationManager.CurrentLanguage == "English"));
            Engine.RunFrames(2);
        }

        [Fact]
        public void SplashAnimationLoadsTheTitleScene()
        {
            Boot(SceneNames.SplashScene);
            Assert.Equal(SceneNames.SplashScene, ActiveScene);
            RunUntil(() => ActiveScene == SceneNames.TitleScene, SplashSceneBuilder.AnimationLength + 1f);
        }

        [Fact]
        public void PlatformStartsForTheStartsUser()
        {
            Boot(SceneNames.SplashScene, name: "Ann");
            RunUntil(() => Platform.HasInstance && Platform.Instance.UserData.Initialised);
            Assert.True(SteamController.Initialized);
            Assert.Equal("Ann", Platform.Instance.UserData.PlatformUserName);
        }

        [Fact]
        public void PlayerNameIsKeptInThePlayerPrefsOfTheDataFolder()
        {
            BootToTitle(name: "Ann");
            Assert.Equal("Ann", NetworkGameState.LocalPlayerName);

            // After the reset the name is still read back from PlayerPrefs, so it was stored in
            // the data folder.
            Engine.Reset(DataDirectory);
            Assert.Equal("Ann", PlayerPrefs.GetString("playerName"));
        }

        [Fact]
        public void FirstLaunchWritesThePaddedSaveFileAndTheNextLaunchReadsIt()
        {
            BootToTitle();
            Assert.True(GameSaveDataController.IsInitialised);
            byte[] bytes = File.ReadAllBytes(SavePath);
            Assert.Equal(1048576, bytes.Length);
            // The save is zero-padded to 1048576 bytes (1 MiB): JSON text up to the first zero
            // byte, then only zeros.
            int end = System.Array.IndexOf(bytes, (byte)0);
            Assert.True(end > 0 && bytes.Skip(end).All(b => b == 0));
            Assert.Equal(0, (int)SavedJson()["TotalGamesWon"]);

            JObject edited = SavedJson();
            edited["TotalGamesWon"] = 3;
            edited["AlreadyUnlockedUnlocks"]["$values"] = new JArray("Coin");
            // Written without padding, so the next launch must also read an unpadded file.
            File.WriteAllText(SavePath, edited.ToString());
            BootToTitle();

            MainGameData data = GameSaveDataController.GetMainData();
            Assert.Equal(3, data.TotalGamesWon);
            Assert.Contains("Coin", data.AllUnlocksThatCanBeSetToActive);
            // An already unlocked item becomes selectable and active, and that state is written
            // back to the save.
            Assert.Contains("Coin", data.UnlocksActiveInSinglePlayerMatch);
            Assert.Contains("Coin", SavedJson()["UnlocksActiveInSinglePlayerMatch"]["$values"].Values<string>());
        }

        [Fact]
        public void AnEarlierSaveWithFewerFieldsKeepsTheDefaultsForTheRest()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
            // The missing fields keep their defaults. The flag being true stops platform language
            // detection, so the language stays English.
            File.WriteAllText(SavePath, "{\"TotalGamesWon\": 2, \"HasAutoDetectedLanguageOnce\": true}");
            BootToTitle();

            MainGameData data = GameSaveDataController.GetMainData();
            Assert.Equal(2, data.TotalGamesWon);
            Assert.Equal(1f, data.SFXVolume);
            Assert.Empty(data.UnlocksActiveInSinglePlayerMatch);
            Assert.Equal("English", I2.Loc.LocalizationManager.CurrentLanguage);
        }

        [Fact]
        public void ASaveTooLargeForTheWriteBufferFailsAndLeavesTheFileAsItWas()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
            // A million-character entry plus the JSON around it overflows the 1 MiB write buffer.
            string saved = new JObject { ["TotalGamesWon"] = 2, ["AlreadyUnlockedUnlocks"] = new JArray(new string('x', 1048576)) }.ToString();
            File.WriteAllText(SavePath, saved);

            string printed = Printed(() => BootToTitle());
            Assert.Contains("Error Serializing main save data", printed);
            Assert.DoesNotContain("Game Saved", printed);
            // The failed write must leave the earlier save intact.
            Assert.Equal(saved, File.ReadAllText(SavePath));
        }

        [Fact]
        public void LanguageIsDetectedOnceFromThePlatformThenTheSavedOneStands()
        {
            BootToTitle(language: "french");
            Assert.Equal("frFR", I2.Loc.LocalizationManager.CurrentLanguage);
            Assert.True((bool)SavedJson()["HasAutoDetectedLanguageOnce"]);
            Assert.False(LocalisationManager.AllowBackupStrings);

            // The platform now reports English, but the language saved on the first launch is
            // kept.
            BootToTitle(language: "english");
            Assert.Equal("frFR", I2.Loc.LocalizationManager.CurrentLanguage);
        }

        [Fact]
        public void TitleScreenShowsVersionDemoLabelAndMultiplayerStateInTheChosenLanguage()
        {
            BootToTitle(language: "french");
            string screen = Commands.Show();
            Assert.Contains("VersionText: \"v: 1\"", screen);
            Assert.Contains("StartButtonLabel: \"Jouer\"", screen);
            Assert.DoesNotContain("Démo", screen);
            Assert.DoesNotContain("MultiplayerButton (disabled)", screen);
        }
    }
}
