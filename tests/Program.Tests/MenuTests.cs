using System;
using System.IO;
using System.Linq;
using Host;
using StandIn;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Program.Tests
{
    public class MenuTests : MatchTest
    {
        /// <summary>What the save file holds now, read back as the game reads it.</summary>
        MainGameData Saved => GameSaveDataController.Instance.LoadGameDataFromPath(SavePath);

        void BootToTitle()
        {
            Boot(SceneNames.TitleScene);
            // The language selector gets its option later than the other conditions hold, so an
            // empty CurrentOption means the title is not ready for menu presses.
            RunUntil(() => GameSaveDataController.IsInitialised && I2.Loc.LocalizationManager.CurrentLanguage != null && PauseMenu.HasInstance
                && ((ArrowSelectorBase)PauseMenu.Instance.Get("_languageSelector")).CurrentOption != "");
            Engine.RunFrames(2);
        }

        /// <summary>From the title through the start button into the unlock screen, with that many games won.</summary>
        void StartSinglePlayer(int gamesWon = 0)
        {
            BootToTitle();
            // The win count is set in memory before Start so that the unlock screen reads it.
            GameSaveDataController.GetMainData().TotalGamesWon = gamesWon;
            Do("press StartButton");
            Assert.True(Engine.RunUntil(() => ActiveScene == SceneNames.TicketMachineScene, 10f, realTime: true));
        }

        void UntilAcceptIsArmed()
        {
            // Accept is enabled only once the unlock screen has finished revealing, which can take
            // up to 60 s.
            RunUntil(() => UnityEngine.Object.FindAnyObjectByType<AcceptButton>().enabled, 60f);
        }

        static void Do(string command)
        {
            Commands.Execute(command);
        }

        static string Text(string name)
        {
            return Commands.Find(name).GetComponent<TMP_Text>().text;
        }

        /// <summary>A part of a seat by name, shown or hidden.</summary>
        static GameObject Part(Component unit, string name)
        {
            // Inactive children are searched too, so hidden parts are found. First throws if no
            // part has the name.
            return unit.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
        }

        static T Field<T>(object target, string field)
        {
            // The cast throws if the field holds another type.
            return (T)target.Get(field);
        }

        static UnlockUIObject Row(string unlockName)
        {
            // Rows are found by their localised description, so descriptions must differ between
            // visible rows, and the language in use must match the one the rows were filled in.
            string description = ((UnlockData)Resources.Load("Unlocks/" + unlockName)).descriptionKey.Localise();
            return UnityEngine.Object.FindObjectsByType<UnlockUIObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .First(r => Field<TMP_Text>(r, "_descriptionText").text == description);
        }

        // Start single player

        [Fact]
        public void StartButtonStartsTheOfflineSessionAndLoadsTheTicketMachine()
        {
            StartSinglePlayer();
            Assert.Equal(NetworkMode.Offline, NetworkGameState.NetworkMode);
            Assert.True(NetworkGameState.SessionManager.IsInSession);
            Assert.True(NetworkManager.Singleton.IsHost);
        }

        // Unlock screen

        [Fact]
        public void UnlockScreenRevealsTheUnlocksEarnedByWinsAndSavesThem()
        {
            StartSinglePlayer(gamesWon: 1);
            UntilAcceptIsArmed();

            Assert.Equal(16, UnityEngine.Object.FindObjectsByType<UnlockUIObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length);
            // With one win only Coin and ItemTrayReroll are recorded. ItemTray needs no wins, is
            // never recorded, and its row shows no redaction image at all.
            Assert.Equal(new[] { "Coin", "ItemTrayReroll" }, Saved.AlreadyUnlockedUnlocks.OrderBy(u => u));
            Assert.Contains("Coin", Saved.UnlocksActiveInSinglePlayerMatch);
            // An earned row scales its redaction image to zero, while a row not yet earned keeps
            // it at scale one.
            Assert.Equal(Vector3.zero, Field<UnityEngine.UI.Image>(Row("Coin"), "_redactedImage").transform.localScale);
            Assert.True(Field<UnityEngine.UI.Image>(Row("Coin"), "_tickIcon").enabled);
            Assert.Equal(Vector3.one, Field<UnityEngine.UI.Image>(Row("PillTracker"), "_redactedImage").transform.localScale);
            Assert.False(Field<UnityEngine.UI.Image>(Row("ItemTray"), "_redactedImage").enabled);
        }

        [Fact]
        public void UnlockRowToggleSwitchesTheUnlockForTheNextMatchAndSaves()
        {
            StartSinglePlayer(gamesWon: 1);
            UntilAcceptIsArmed();

            Field<UnityEngine.UI.Button>(Row("Coin"), "_unlockActiveButton").onClick.Invoke();

            Assert.False(Field<UnityEngine.UI.Image>(Row("Coin"), "_tickIcon").enabled);
            Assert.DoesNotContain("Coin", Saved.UnlocksActiveInSinglePlayerMatch);
            Assert.False(MatchSettings.IsUnlockedAndIsInMatch(UnlockData.Coin));
        }

        [Fact]
        public void AcceptButtonClosesTheEyelidsAndLoadsTheMatchScene()
        {
            StartSinglePlayer();
            UntilAcceptIsArmed();

            Do("click AcceptButton");
            // The eyelids close before the match scene loads.
            RunUntil(() => PostProcessingManager.Instance.EyelidsAreClosed);
            RunUntil(() => ActiveScene == SceneNames.MainScene, 3f);

            // A new save has not earned the tray's reroll.
            RunUntil(() => RoundManager.HasInstance && State == RoundManager.RoundStates.OfferItems);
            Assert.NotNull(Commands.Find("Unit0/ItemOption0"));
            Assert.Null(Commands.Find("Unit0/RerollButton"));
        }

        // Settings

        [Fact]
        public void SettingsButtonOpensTheSettingsMenuWithTheTitleHeading()
        {
            BootToTitle();
            Do("press SettingsButton");

            Assert.True(PauseMenu.Instance.IsVisible);
            Assert.Equal("Settings", Text("PauseMenuHeading"));
            // The settings menu opened from the title has no main-menu button.
            Assert.Null(Commands.Find("MainMenuButton"));
        }

        [Fact]
        public void VolumeSlidersSetTheMixerAndAreSavedOnBack()
        {
            BootToTitle();
            AudioMixer mixer = Field<AudioMixer>(PauseMenu.Instance, "_mainMixer");
            Do("press SettingsButton");
            Do("press MusicSlider 0.5");
            Do("press SFXSlider 0");

            Assert.Equal("0.50", Text("MusicSliderValue"));
            // The mixer takes decibels, not the slider's 0–1 value: 20 × log10(0.5) ≈ −6.0206 dB.
            // A slider at 0 has no logarithm, so it lands on the −80 dB floor.
            Assert.True(mixer.GetFloat("MusicVolume_Settings", out float music) && Math.Abs(music - -6.0206f) < 0.001f);
            Assert.True(mixer.GetFloat("SFXVolume_Settings", out float sfx) && sfx == -80f);
            // Moving a slider changes the mixer at once, but the save still holds the old 1 until
            // Back is pressed.
            Assert.Equal(1f, Saved.MusicVolume);

            Do("press BackButton");
            Assert.False(PauseMenu.Instance.IsVisible);
            Assert.Equal(0.5f, Saved.MusicVolume);
            Assert.Equal(0f, Saved.SFXVolume);
        }

        [Fact]
        public void LanguageArrowsChangeTheLanguageAndTheTextsOnScreenAndSaveIt()
        {
            BootToTitle();
            Do("press SettingsButton");
            Do("press LanguageRightArrow");

            Assert.Equal("Français", Text("LanguageValue"));
            Assert.Equal("frFR", I2.Loc.LocalizationManager.CurrentLanguage);
            Assert.Equal("Jouer", Text("StartButtonLabel"));
            Assert.Equal("Paramètres", Text("PauseMenuHeading"));
            Assert.Equal(ELanguage.frFR, Saved.Language);
        }

        [Fact]
        public void LanguageArrowPastTheStartOfTheListKeepsTheLanguageAndDoesNotSave()
        {
            BootToTitle();
            Do("press SettingsButton");
            DateTime written = File.GetLastWriteTimeUtc(SavePath);
            Do("press LanguageLeftArrow");
            ((ArrowSelectorBase)PauseMenu.Instance.Get("_languageSelector")).PressLeftButton();

            Assert.Equal("English", Text("LanguageValue"));
            Assert.Equal("English", I2.Loc.LocalizationManager.CurrentLanguage);
            // An unchanged last write time shows that neither left press wrote the save, even
            // though the first press went through the command path and the second went straight to
            // the selector.
            Assert.Equal(written, File.GetLastWriteTimeUtc(SavePath));
        }

        [Fact]
        public void DisplaySettingsListTheScreensModesAndApplyAndResetSetTheResolution()
        {
            BootToTitle();
            Do("press SettingsButton");
            Assert.Equal("60hz", Text("RefreshRateValue"));
            Assert.Equal("1920 x 1080", Text("ResolutionValue"));
            Assert.Equal("Fullscreen window", Text("FullscreenModeValue"));

            Do("press RefreshRateRightArrow");
            Do("press FullscreenModeRightArrow");
            // The resolution call is checked through what it prints.
            string applied = Printed(() => Do("press ApplyDisplayButton"));
            Assert.Contains("Screen.SetResolution: 1920 x 1080 @ 144Hz MaximizedWindow", applied);
            Assert.Equal(144, Screen.currentResolution.refreshRateRatio.value);

            Do("press RefreshRateLeftArrow");
            Do("press ResolutionLeftArrow");
            Do("press ResetDisplayButton");
            // Reset drops the arrow choices just made and lands on 1920 x 1080 @ 144Hz, exclusive
            // fullscreen. The labels below must agree with it.
            Assert.Equal(("1920 x 1080 @ 144Hz", FullScreenMode.ExclusiveFullScreen), (Screen.currentResolution.ToString(), Screen.fullScreenMode));
            Assert.Equal(("144hz", "1920 x 1080", "Exclusive fullscreen"), (Text("RefreshRateValue"), Text("ResolutionValue"), Text("FullscreenModeValue")));
        }

        // Pause (on the title, Escape is the settings menu's key)

        [Fact]
        public void EscapeOnTheTitleTogglesTheSettingsMenuAndSaves()
        {
            BootToTitle();
            // Opening the menu writes the save, which carries this in-memory win count to the
            // file.
            GameSaveDataController.GetMainData().TotalGamesWon = 5;
            Do("key Escape");
            Assert.True(PauseMenu.Instance.IsVisible);
            Assert.Equal("Settings", Text("PauseMenuHeading"));
            Assert.Equal(5, Saved.TotalGamesWon);

            Do("key Escape");
            Assert.False(PauseMenu.Instance.IsVisible);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void EscapeInAMatchPausesAndSavesAndMainMenuLeavesForTheTitle()
        {
            StartMatch();
            GameSaveDataController.GetMainData().TotalGamesWon = 2;
            Do("key Escape");
            Assert.True(PauseMenu.Instance.IsVisible);
            // Pausing in a match slows time to 0.2 instead of stopping it. On the title, closing
            // the menu leaves time at 1.
            Assert.Equal(0.2f, Time.timeScale);
            Assert.Equal(2, Saved.TotalGamesWon);

            Do("key Escape");
            Assert.Equal(1f, Time.timeScale);

            Do("key Escape");
            Do("press MainMenuButton");
            Assert.True(Engine.RunUntil(() => ActiveScene == SceneNames.TitleScene, 10f, realTime: true));
            // Leaving for the title destroys the NetworkManager.
            Assert.Null(NetworkManager.Singleton);
            Engine.RunFrames(5);
            Assert.Equal(1f, Commands.Find("BaseMenu").GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void LanguageArrowInAMatchOnANewSaveTurnsTheHeldItemsPopUpsToTheNewLanguage()
        {
            StartMatch();
            ChooseItems();
            Dispense();
            // Popups are taken from the item the player holds after dispensing, before the
            // language changes.
            UIPopUp popUp = PlayerUnit.ItemsInInventory[0].GetComponent<UIPopUp>();
            string english = popUp.PrimaryString;

            Do("key Escape");
            Do("press LanguageRightArrow");
            Do("key Escape");

            Assert.Equal("frFR", I2.Loc.LocalizationManager.CurrentLanguage);
            Assert.NotEqual(english, popUp.PrimaryString);
            Assert.Equal(PlayerUnit.ItemsInInventory[0].AssignedItemData.itemNameKey.Localise(), popUp.PrimaryString);
        }

        [Fact]
        public void PauseQuitButtonQuitsTheGame()
        {
            StartMatch();
            Do("key Escape");
            // The press returns false here, and the quit shows only in Engine.QuitRequested.
            Assert.False(Commands.Execute("press PauseQuitButton"));
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void QuitButtonQuitsTheGameAndEndsTheStart()
        {
            BootToTitle();
            Assert.False(Commands.Execute("press QuitButton"));
            Assert.True(Engine.QuitRequested);
        }

        // Links

        [Fact]
        public void StoreAndCommunityButtonsOpenTheScenesUrls()
        {
            BootToTitle();
            string printed = Printed(() =>
            {
                Do("press StoreButton");
                Do("press SettingsButton");
                Do("press WishlistButton");
                Do("press DiscordButton");
            });
            // Store and Wishlist both open the store URL, and opening Settings in between opens
            // none, so exactly three URLs are printed.
            Assert.Equal(new[] { "OpenURL: " + TitleSceneBuilder.StoreUrl, "OpenURL: " + TitleSceneBuilder.StoreUrl, "OpenURL: " + TitleSceneBuilder.DiscordUrl },
                printed.Split('\n').Where(l => l.StartsWith("OpenURL")).Select(l => l.Trim()));
        }

        // End of a single-player match

        [Fact]
        public void EndSceneReturnsToTheTitlesMainMenuAfterEightSeconds()
        {
            StartSinglePlayer();
            // The scene is loaded through the network scene manager, which needs the host session
            // begun by the start button.
            NetworkManager.Singleton.SceneManager.LoadScene(SceneNames.EndScene, UnityEngine.SceneManagement.LoadSceneMode.Single);
            // At 7.5 s the end scene is still up. The next second must bring the title, which pins
            // the switch at about eight seconds.
            Engine.RunSeconds(7.5f);
            Assert.Equal(SceneNames.EndScene, ActiveScene);

            RunUntil(() => ActiveScene == SceneNames.TitleScene, 1f);
            Engine.RunSeconds(2f);
            Assert.Equal(1f, Commands.Find("BaseMenu").GetComponent<CanvasGroup>().alpha);
            // A single-player run comes back without the lobby menu.
            Assert.Null(Commands.Find("LobbyMenuUI"));

            Do("press StartButton");
            Assert.True(Engine.RunUntil(() => ActiveScene == SceneNames.TicketMachineScene, 10f, realTime: true));
        }

        [Fact]
        public void ASinglePlayerWinIsSavedAndShowsTheRunStatsOfThatMatchAndLeadsOnToTheEndScene()
        {
            StartMatch();
            ChooseItems();
            Dispense();
            Click(PillWhere(IsPlain));
            WaitForTurn(player: false);
            // Tolerance lost is read after the AI's turn, so the expected line takes in whatever
            // that turn cost.
            int toleranceLost = PlayerRunStats.ToleranceLost;
            // Health is cut by exactly its current value, which takes the AI to zero.
            AiUnit.UpdateHealth(-AiUnit.CurrentHealth);
            RunUntil(() => ActiveScene == SceneNames.WinScene);
            Assert.Equal(1, Saved.TotalGamesWon);
            RunUntil(() => UnityEngine.Object.FindAnyObjectByType<NextSceneButton>() != null, 20f);

            // A single-player win shows no quests line, unlike the multiplayer end scene below. No
            // round was survived, so that line reads 0.
            Assert.Equal(new[] { "Pills taken: 1", "Resistance lost: " + toleranceLost, "Rounds survived: 0", "Side effects: " + PlayerRunStats.SideEffects },
                Engine.SceneObjects(false).Where(o => o.name == "RunStatText").Select(o => o.GetComponent<TMP_Text>().text));
            // The photo's first participant is the local player.
            Assert.Same(Player.LocalPlayer, PhotoScene.Instance.ParticipantsInScene[0]);

            Do("press " + EndSceneBuilders.AcceptPrefab + "(Clone)");
            RunUntil(() => ActiveScene == SceneNames.EndScene, 2f);
        }

        // Run stats and photo

        [Fact]
        public void MpEndSceneTakesThePhotoAndShowsTheRunStatsWithTheAcceptButton()
        {
            StartSinglePlayer(gamesWon: 2);
            UntilAcceptIsArmed();
            PlayerRunStats.PillsTaken = 7;
            PlayerRunStats.ToleranceLost = 3;
            PlayerRunStats.RoundsSurvived = 2;
            PlayerRunStats.PillQuestsCompleted = 1;
            PlayerRunStats.SideEffects = 4;
            NetworkManager.Singleton.SceneManager.LoadScene(SceneNames.MpEndScene, UnityEngine.SceneManagement.LoadSceneMode.Single);
            RunUntil(() => UnityEngine.Object.FindAnyObjectByType<EndMultiplayerEndSceneButton>() != null, 20f);

            Assert.Equal(new[] { "Pills taken: 7", "Resistance lost: 3", "Rounds survived: 2", "Quests completed: 1", "Side effects: 4" },
                Engine.SceneObjects(false).Where(o => o.name == "RunStatText").Select(o => o.GetComponent<TMP_Text>().text));
            Texture photo = Field<MeshRenderer>(PhotoScene.Instance, "_photoPlane").material.GetTexture("_BaseMap");
            // The photo texture is 64 pixels wide.
            Assert.Equal(64, photo.width);
            Assert.True(Commands.Find("WallGlass").activeSelf);

            Do("press " + AfterMatchSceneBuilders.MpAcceptPrefab + "(Clone)");
            RunUntil(() => ActiveScene == SceneNames.TitleScene, 2f);
        }

        // Tooltips

        [Fact]
        public void HoveringTheAcceptButtonShowsItsLocalisedTooltipOnceItIsArmed()
        {
            StartSinglePlayer();
            Do("hover AcceptButton");
            // Before Accept is armed, hovering it shows no popup. Hovering an object without a
            // tooltip hides it again.
            Assert.Null(Commands.Find("PopUp"));

            UntilAcceptIsArmed();
            Engine.RunFrames(2);
            Assert.Equal("Accept", Text("PopUpPrimary"));
            Assert.Equal("Start the match.", Text("PopUpSecondary"));

            Do("hover TicketMachine");
            Assert.Null(Commands.Find("PopUp"));
        }

        // Notifications

        [Fact]
        public void ShowMessageAsHostShowsTheLocalisedFormattedNoticeForItsTimeAndThenHidesIt()
        {
            StartMatch();
            Assert.Null(Commands.Find("NotificationText"));

            NetworkNotificationArea.Instance.ShowMessageAsHost("LobbyUI_Status_PlayerLeft", "Bob");
            Engine.RunSeconds(0.4f);
            // At 0.4 s the notice has been filled with "Bob" through the key's format and is fully
            // opaque. It is still there at 2.2 s and gone by 2.7 s.
            Assert.Equal("Bob has left.", Text("NotificationText"));
            Assert.Equal(1f, Commands.Find("Notification").GetComponent<CanvasGroup>().alpha);
            Engine.RunSeconds(1.8f);
            Assert.NotNull(Commands.Find("NotificationText"));
            Engine.RunSeconds(0.5f);
            Assert.Null(Commands.Find("NotificationText"));
        }

        // Music and screen effects

        [Fact]
        public void MusicManagerPlaysTheAmbienceAndRaisesTheDrones()
        {
            StartSinglePlayer();
            Engine.RunFrames(2);
            AudioSource ambience = Commands.Find("Sound Ambience").GetComponent<AudioSource>();
            Assert.True(ambience.isPlaying && ambience.loop);
            Assert.Equal(0.6f, ambience.volume);

            MusicManager.Instance.StartDrone();
            AudioSource drone = Commands.Find("Sound RisingDrone").GetComponent<AudioSource>();
            Assert.Equal(0.25f, drone.volume, 3);
            Engine.RunSeconds(2f);
            // The drone starts at 0.25, reaches 0.375 after 2 s and stays at 0.5 after 5 s. That
            // fits a rise of 0.0625 per second that stops at 0.5, reached at 4 s.
            Assert.Equal(0.375f, drone.volume, 2);
            Engine.RunSeconds(3f);
            Assert.Equal(0.5f, drone.volume, 2);
            // The second drone layer keeps its starting 0.25.
            Assert.Equal(0.25f, Commands.Find("Sound RisingDroneLayer2").GetComponent<AudioSource>().volume, 3);

            MusicManager.Instance.StopDrone();
            Engine.RunFrames(1);
            // StopDrone removes the source object within one frame.
            Assert.Null(Commands.Find("Sound RisingDrone"));
        }

        [Fact]
        public void PostProcessingRampsTheHeartbeatAndTheVeinsAndLetsThemFade()
        {
            StartSinglePlayer();
            Material material = Field<Material>(PostProcessingManager.Instance, "_fullScreenEffectMaterial");

            PostProcessingManager.Instance.HeartbeatVolume(true);
            // The heartbeat peaks at 1 within 0.2 s, then falls back to 0 within another 0.5 s.
            RunUntil(() => material.GetFloat("_HeartBeat") == 1f, 0.2f);
            RunUntil(() => material.GetFloat("_HeartBeat") == 0f, 0.5f);

            PostProcessingManager.Instance.IncreaseVeins();
            // The veins reach full blend within 1 s and fade to 0 within 5 s.
            RunUntil(() => material.GetFloat("_Veins_Blend") == 1f, 1f);
            RunUntil(() => material.GetFloat("_Veins_Blend") == 0f, 5f);
        }

        // Customisation

        [Fact]
        public void EachSeatDrawsItsLookInASinglePlayerMatchAndTheRunStatsKeepThePlayers()
        {
            StartMatch();
            Engine.RunFrames(2);

            // The player draws Gown B and the AI Gown A, but the run stats keep only the player's
            // index.
            Assert.Equal(new[] { "Gown B", "Gown A" }, new[] { PlayerUnit, AiUnit }.Select(u => Part(u, "Gown").GetComponent<MeshRenderer>().sharedMaterial.name));
            Assert.Equal(new[] { 1 }, PlayerRunStats.CustomisationMaterialIndices);
            SkinnedMeshRenderer face = Part(PlayerUnit, "Face").GetComponent<SkinnedMeshRenderer>();
            // The run stats hold the player's first two face blend-shape weights.
            Assert.Equal(PlayerRunStats.CustomisationBlendShapeValues.Single(), new[] { face.GetBlendShapeWeight(0), face.GetBlendShapeWeight(1) });
            // The headwear drawn (the bandage) is hidden to its own player only.
            Assert.Equal(new[] { 1 }, PlayerRunStats.CustomisationObjectIndices);
            Assert.False(Part(PlayerUnit, "Bandage").activeSelf);
            Assert.True(Part(AiUnit, "Bandage").activeSelf);

            // The side effects of a pill the AI swallows change its own look only.
            for (int i = 0; i < 5; i++)
            {
                // Each roll is followed by a second so the morph can take effect. Only the AI's
                // blend changes, and the player's run stats stay at 0.
                AiUnit.GetComponent<CharacterMorphs>().RandomlyChangeCharacters();
                Engine.RunSeconds(1f);
            }
            Assert.NotEqual(0f, Field<Unity.Netcode.NetworkVariable<float>>(AiUnit.GetComponent<CharacterMorphs>(), "_grossBlend").Value);
            Assert.Equal(0f, PlayerRunStats.GrossBlend);
        }

        // Editor-only keys

        [Fact]
        public void DebugKeysInAMatchWorkOnlyInTheEditor()
        {
            StartMatch();
            // Outside the editor, Ctrl+H and Alpha2 do nothing.
            Do("key LeftControl+H");
            Do("key Alpha2");
            Assert.Equal(0, Saved.TotalGamesWon);
            Assert.Equal(1f, Time.timeScale);

            Engine.IsEditor = true;
            Do("key LeftControl+H");
            // Ctrl+H adds a win and writes the save, Alpha2 slows time to 0.1, and Alpha1 restores
            // it.
            Assert.Equal(1, Saved.TotalGamesWon);
            Do("key Alpha2");
            Assert.Equal(0.1f, Time.timeScale);
            Do("key Alpha1");
            Assert.Equal(1f, Time.timeScale);
            // Ctrl+M rolls each of the player's side effects (a first roll with this seed changes none).
            Do("key LeftControl+M");
            Do("key LeftControl+M");
            Assert.NotEqual(0f, Field<Unity.Netcode.NetworkVariable<float>>(PlayerUnit.GetComponent<CharacterMorphs>(), "_grossBlend").Value);

            Unit ai = UnitManager.Instance.AllUnits.First(u => !u.AssociatedRoundParticipant.IsLocalParticipant);
            int health = ai.CurrentHealth;
            Do("key K");
            // K takes one health from the AI within 12 s.
            RunUntil(() => ai.CurrentHealth == health - 1, 12f);

            Do("key LeftControl+J");
            // Ctrl+J resets the wins both in memory and in the save.
            Assert.Equal(0, Saved.TotalGamesWon);
            Assert.Equal(0, GameSaveDataController.GetMainData().TotalGamesWon);
        }

        [Fact]
        public void BackspaceReloadsTheSceneWithoutTheSessionOnlyInTheEditor()
        {
            StartSinglePlayer();
            Do("key Backspace");
            Engine.RunFrames(30);
            // Outside the editor Backspace leaves the session running. In the editor it shuts the
            // network down and reloads the current scene with no session.
            Assert.NotNull(NetworkManager.Singleton);

            Engine.IsEditor = true;
            Do("key Backspace");
            Assert.True(Engine.RunUntil(() => NetworkManager.Singleton == null, 5f, realTime: true));
            Engine.RunFrames(2);
            Assert.Equal(SceneNames.TicketMachineScene, ActiveScene);
            Assert.Null(NetworkGameState.SessionManager.CurrentSession);
        }

        [Fact]
        public void SaveDebugActionsClearSaveAndLoadTheSave()
        {
            BootToTitle();
            var debug = ScriptableObject.CreateInstance<SaveDebug>();
            GameSaveDataController.GetMainData().TotalGamesWon = 4;
            // A save writes the in-memory data, a load overwrites memory with the file (9 back to
            // 4), and a clear zeroes both.
            debug.PerformCurrentSave();
            Assert.Equal(4, Saved.TotalGamesWon);

            GameSaveDataController.GetMainData().TotalGamesWon = 9;
            debug.PerformCurrentLoad();
            Assert.Equal(4, GameSaveDataController.GetMainData().TotalGamesWon);

            debug.ClearCurrentSave();
            Assert.Equal(0, Saved.TotalGamesWon);
            Assert.Equal(0, GameSaveDataController.GetMainData().TotalGamesWon);
        }

        // The rules the menus rest on

        [Fact]
        public void UnlocksAreEarnedAtTheirNumberOfWinsAndOnlyThoseNeedingWinsAreRecorded()
        {
            BootToTitle();
            MainGameData data = GameSaveDataController.GetMainData();
            data.TotalGamesWon = 1;

            // Only unlocks that need wins are recorded. ItemTray counts as unlocked but returns
            // false and is never saved.
            Assert.False(UnlockData.PillTracker.SetIfCanBeUnlockedAndUnlock());
            Assert.True(UnlockData.Coin.SetIfCanBeUnlockedAndUnlock());
            Assert.False(UnlockData.ItemTray.SetIfCanBeUnlockedAndUnlock());
            Assert.True(UnlockData.ItemTray.HasAlreadyUnlocked());
            Assert.Equal(new[] { "Coin" }, Saved.AlreadyUnlockedUnlocks);
        }

        [Fact]
        public void MatchListsAreKeptPerModeAndNewUnlocksStartSwitchedOn()
        {
            BootToTitle();
            // This adds to the in-memory list only, without writing the save.
            GameSaveDataController.GetMainData().AlreadyUnlockedUnlocks.Add("Coin");

            // A newly unlocked item starts switched on in the multiplayer list.
            Assert.True(MatchSettings.IsUnlockedAndIsInMatch(UnlockData.Coin, forMultiplayer: true));
            // The toggle changes and saves only the single-player list.
            MatchSettings.ToggleUnlockActive(UnlockData.Coin);
            Assert.DoesNotContain("Coin", Saved.UnlocksActiveInSinglePlayerMatch);
            // Before any network mode is set it reads as Online, so the multiplayer list answers.
            Assert.True(MatchSettings.IsUnlockedAndIsInMatch(UnlockData.Coin));

            NetworkGameState.SetNetworkMode(NetworkMode.Offline);
            // Once the mode is Offline, the single-player list answers, and the toggled-off Coin
            // reads false.
            Assert.False(MatchSettings.IsUnlockedAndIsInMatch(UnlockData.Coin));
            Assert.True(MatchSettings.IsUnlockedAndIsInMatch(UnlockData.Coin, forMultiplayer: true));
            // PillTracker is not unlocked, so it is never in a match, whichever list answers.
            Assert.False(MatchSettings.IsUnlockedAndIsInMatch(UnlockData.PillTracker, forMultiplayer: true));
        }

        [Fact]
        public void MissingKeysFallBackToTheBackupInEnglishOnlyAndOtherwiseShowTheMarker()
        {
            BootToTitle();
            var missing = new LocalisedString("Sheet1/No_Such_Key", "Backup text");
            Assert.Equal("Play", new LocalisedString("Sheet1/TitleMenu_Play").Localise());
            Assert.Equal("Backup text", missing.Localise());

            Do("press SettingsButton");
            Do("press LanguageRightArrow");
            Assert.Equal("Jouer", new LocalisedString("Sheet1/TitleMenu_Play").Localise());
            // Outside English, a missing key shows this marker instead of the backup text. With
            // allowEmptyString it gives an empty string.
            Assert.Equal("<color=#ff5050>MISSING LOCALISATION: (Sheet1/No_Such_Key)</color>", missing.Localise());
            Assert.Equal("", missing.Localise(allowEmptyString: true));
        }

        [Fact]
        public void ALanguageMissingFromTheTableKeepsThePreviousOne()
        {
            BootToTitle();
            Do("press SettingsButton");
            Do("press LanguageRightArrow");
            // Two right presses from English reach Deutsch.
            Do("press LanguageRightArrow");

            Assert.Equal("Deutsch", Text("LanguageValue"));
            Assert.Equal(ELanguage.deDE, Saved.Language);
            // The selector and the save accept Deutsch, but the localisation table has no deDE, so
            // the language stays frFR and the texts stay French.
            Assert.Equal("frFR", I2.Loc.LocalizationManager.CurrentLanguage);
            Assert.Equal("Jouer", Text("StartButtonLabel"));
        }
    }
}
