// TitleScene: the title menu, the multiplayer lobby menu, the settings (pause) menu and the title's per-scene managers.
using I2.Loc;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Besides the title scene, this holds the shared pieces other scenes reuse: the camera, pause
    /// menu, pop-ups, music, post-processing and sound assets.
    /// </summary>
    public static class TitleSceneBuilder
    {
        public const string StoreUrl = "https://store.example/pills";
        public const string DiscordUrl = "https://discord.example/pills";
        public const string SettingsTogglePrefab = "LobbySettingsToggle";
        public const float FadeSeconds = 0.3f;

        public static void Build()
        {
            KeptObjects.BuildIfMissing();
            MainCamera();
            Host.Build.Object<LocalisationManager>("LocalisationManager");
            // Kept in a local because the QuitButton's call targets this EscAndQuit.
            EscAndQuit escAndQuit = Host.Build.Object<EscAndQuit>("EscAndQuit", null, e => e.Set("_titleScene", Scenes.Reference(SceneNames.TitleScene)));
            PauseMenu();

            TitleScene title = Host.Build.Object<TitleScene>("TitleScene");
            Transform root = title.transform;

            CanvasGroup baseMenu = Ui.Group("BaseMenu", root);
            Ui.Button("StartButton", baseMenu.transform, "Sheet1/TitleMenu_Play", title, nameof(TitleScene.StartGame));
            Button multiplayerButton = Ui.Button("MultiplayerButton", baseMenu.transform, "Sheet1/TitleMenu_Multiplayer", title, nameof(TitleScene.MultiplayerButtonPressed), false);
            Ui.Button("SettingsButton", baseMenu.transform, "Sheet1/TitleMenu_Settings", title, nameof(TitleScene.SettingsButtonPressed));
            Ui.Button("StoreButton", baseMenu.transform, "Sheet1/TitleMenu_Wishlist", title, nameof(TitleScene.OpenSteamLink));
            Ui.Button("QuitButton", baseMenu.transform, "Sheet1/TitleMenu_Quit", escAndQuit, nameof(EscAndQuit.QuitGame));

            // The multiplayer menu and the notification start at alpha 0; the base menu is built
            // without an alpha argument.
            CanvasGroup multiplayerMenu = Ui.Group("MultiplayerMenu", root, 0f);
            LobbyMenuUI lobby = Lobby(multiplayerMenu.transform);

            CanvasGroup notification = Ui.Group("Notification", root, 0f);

            // The menu swaps that the two feedbacks' fades do in the scene.
            MMF_Player multiplayerPressed = Ui.Feedback("MultiplayerPressedFeedback", root, FadeSeconds);
            // Arguments are shown, then hidden: pressing multiplayer shows the lobby group and
            // hides the base menu, and leaving does the reverse.
            ShowGroups(multiplayerPressed, multiplayerMenu, baseMenu);
            // Must run after Lobby, which creates the leave feedback. If
            // _leaveMultiplayerPressedFeedback is not an MMF_Player, the as-cast yields null and
            // AddFeedback throws.
            ShowGroups(lobby.Get("_leaveMultiplayerPressedFeedback") as MMF_Player, baseMenu, multiplayerMenu);

            title.Set("_ticketMachineScene", Scenes.Reference(SceneNames.TicketMachineScene))
                .Set("_mainScene", Scenes.Reference(SceneNames.MainScene))
                .Set("_clickFeedback", Ui.Feedback("StartGameFeedback", root, FadeSeconds))
                .Set("_multiplayerPressedFeedback", multiplayerPressed)
                .Set("_versionText", Ui.Text("VersionText", root))
                .Set("_demoText", Ui.Text("DemoText", root, "Sheet1/TitleMenu_Demo"))
                .Set("_multiplayerButton", multiplayerButton)
                .Set("_baseMenuCanvasGroup", baseMenu)
                .Set("_multiplayerCanvasGroup", multiplayerMenu)
                .Set("_lobbyUI", lobby)
                .Set("_notificationGroup", notification)
                .Set("_notificationText", Ui.Text("NotificationText", notification.transform))
                .Set("steamStoreURL", StoreUrl);
        }

        /// <summary>At the end of the feedback's fade, shown is faded in and hidden out (persistent calls to CanvasGroup.alpha).</summary>
        static void ShowGroups(MMF_Player feedback, CanvasGroup shown, CanvasGroup hidden)
        {
            // Persistent listeners are serialized with the feedback, so the swap stays after the
            // scene is saved; "set_alpha" is the setter behind CanvasGroup.alpha.
            MMF_Events events = feedback.AddFeedback(new MMF_Events());
            events.PlayEvents.AddPersistentListener(hidden, "set_alpha", 0f);
            events.PlayEvents.AddPersistentListener(shown, "set_alpha", 1f);
        }

        /// <summary>The scene's camera: the kept CursorController casts its pointer ray from Camera.main every frame.</summary>
        public static Camera MainCamera()
        {
            Camera camera = Host.Build.Object<Camera>("MainCamera");
            // Camera.main finds the first enabled camera tagged MainCamera; without the tag it
            // returns null and the cursor ray has no camera.
            camera.gameObject.tag = "MainCamera";
            return camera;
        }

        /// <summary>The settings menu (in the title) or pause menu (in a match): hidden by its own Start.</summary>
        public static PauseMenu PauseMenu(Transform parent = null)
        {
            // A null parent puts the menu at the scene root.
            PauseMenu menu = Host.Build.Object<PauseMenu>("PauseMenu", parent);
            Transform t = menu.transform;
            CanvasGroup group = Host.Build.Add<CanvasGroup>(menu.gameObject);
            TextMeshProUGUI heading = Ui.Text("PauseMenuHeading", t);
            // mTerm names the localisation term the heading shows.
            Localize headingLoc = Host.Build.Add<Localize>(heading.gameObject, l => l.mTerm = "Sheet1/PauseMenu_Heading");
            ArrowSelectorBase refreshRate = Selector("RefreshRate", t, "Refresh rate");
            // Each option chosen on this picker calls PauseMenu.OnRefreshRateSet.
            refreshRate.OnOptionSelected.AddPersistentListener(menu, nameof(global::PauseMenu.OnRefreshRateSet));

            menu.Set("_canvasGroup", group)
                .Set("_pauseMenuHeading", heading)
                .Set("_pauseMenuHeadingLoc", headingLoc)
                .Set("_titleScene", Scenes.Reference(SceneNames.TitleScene))
                .Set("_mainScene", Scenes.Reference(SceneNames.MainScene))
                .Set("_mainMenuButton", Ui.Button("MainMenuButton", t, "Main Menu", menu, nameof(global::PauseMenu.MainMenu)))
                .Set("_languageSelector", Selector("Language", t, "Language"))
                .Set("_mainMixer", Mixer())
                .Set("_musicSlider", Ui.MenuSlider("MusicSlider", t))
                .Set("_sfxSlider", Ui.MenuSlider("SFXSlider", t))
                .Set("_resolutionPicker", Selector("Resolution", t, "Resolution"))
                .Set("_refreshRatePicker", refreshRate)
                .Set("_fullscreenModePicker", Selector("FullscreenMode", t, "Display mode"))
                .Set("steamStoreURL", StoreUrl)
                .Set("discordURL", DiscordUrl);
            // These six buttons are not stored in fields; the calls Ui.Button adds are their only
            // link to the menu.
            Ui.Button("ApplyDisplayButton", t, "Apply", menu, nameof(global::PauseMenu.OnApplyDisplaySettingsPressed));
            Ui.Button("ResetDisplayButton", t, "Reset", menu, nameof(global::PauseMenu.OnResetToDefaultsPressed));
            Ui.Button("BackButton", t, "Back", menu, nameof(global::PauseMenu.BackButton));
            Ui.Button("PauseQuitButton", t, "Quit", menu, nameof(global::PauseMenu.Quit));
            Ui.Button("WishlistButton", t, "Wishlist", menu, nameof(global::PauseMenu.WishlistButton));
            Ui.Button("DiscordButton", t, "Discord", menu, nameof(global::PauseMenu.DiscordButton));
            return menu;
        }

        /// <summary>
        /// The scene's eyelids and full-screen effects: the eyelid feedbacks play as long as their fades; the effects' amounts
        /// are the material's floats of the same names.
        /// </summary>
        public static PostProcessingManager PostProcessing(string nextScene)
        {
            PostProcessingManager manager = Host.Build.Object<PostProcessingManager>("PostProcessingManager");
            Transform t = manager.transform;
            // Durations: death 1 s, last death 1.5 s; both eyelid feedbacks use
            // MatchSceneBuilder.EyelidSeconds.
            MMF_Player death = Ui.Feedback("DeathFeedback", t, 1f);
            var effects = new System.Collections.Generic.List<PostProcessingManager.FullScreenEffect>();
            // One effect per name in FullScreenEffects, in that order, each with amount range 0 to
            // 1. The array is declared below, but static field initializers run before any static
            // method of the class, so it is already filled here.
            foreach (string effect in FullScreenEffects)
            {
                effects.Add(new PostProcessingManager.FullScreenEffect { fullScreenEffectName = effect, amountRange = new Framework.FloatRange(0f, 1f) });
            }
            return manager.Set("_deathFeedback", death)
                .Set("_lastDeathFeedback", Ui.Feedback("LastDeathFeedback", t, 1.5f))
                .Set("_loseScene", Scenes.Reference(SceneNames.LoseScene))
                .Set("_deathRingSound", Sound("DeathRing", 0.8f))
                .Set("_closeEyelidsFeedback", Ui.Feedback("CloseEyelidsFeedback", t, MatchSceneBuilder.EyelidSeconds))
                .Set("_openEyelidsFeedback", Ui.Feedback("OpenEyelidsFeedback", t, MatchSceneBuilder.EyelidSeconds))
                .Set("_nextScene", Scenes.Reference(nextScene))
                .Set("_fullScreenEffectMaterial", new Material { name = "FullScreenEffect" })
                .Set("_fullScreenEffects", effects);
        }

        /// <summary>The shader properties that PostProcessingManager's calls name (the heartbeat is set directly).</summary>
        public static readonly string[] FullScreenEffects =
        {
            "_Veins_Blend", "_Purple_Veins_Vaccine", "_Green_Veins_Blend", "_HalfScreen_Effect", "_BlackOut", "_Death_Desaturation",
        };

        /// <summary>The scene's music: the ambience from Start, the two drone layers (started by a match's pills).</summary>
        public static MusicManager Music()
        {
            // Volumes: ambience 0.6, each drone layer 0.25.
            return Host.Build.Object<MusicManager>("MusicManager")
                .Set("_ambienceSound", Ambience("Ambience", 0.6f))
                .Set("_risingDroneSound", Sound("RisingDrone", 0.25f))
                .Set("_risingDroneSoundLayer2", Sound("RisingDroneLayer2", 0.25f));
        }

        /// <summary>The tooltip that PopUpManager shows for the hovered UIPopUp (a pill's, item's or button's name and description):
        /// "PopUp" with "PopUpPrimary" and "PopUpSecondary", shown only while something is hovered.</summary>
        public static PopUpManager PopUps()
        {
            PopUpManager manager = Host.Build.Object<PopUpManager>("PopUpManager");
            GameObject popUp = Host.Build.Object("PopUp", manager.transform);
            TextMeshProUGUI primary = Ui.Text("PopUpPrimary", popUp.transform);
            TextMeshProUGUI secondary = Ui.Text("PopUpSecondary", popUp.transform);
            // Deactivated only after its texts are built, so the tooltip starts hidden with its
            // children in place.
            popUp.SetActive(false);
            return manager.Set("_pillPopUpTransform", popUp.transform)
                .Set("_pillPopUpPrimaryText", primary)
                .Set("_primaryTextLayoutElement", Host.Build.Add<LayoutElement>(primary.gameObject))
                .Set("_pillPopUpSecondaryText", secondary)
                .Set("_secondaryTextLayoutElement", Host.Build.Add<LayoutElement>(secondary.gameObject))
                .Set("_showUI", true);
        }

        /// <summary>A sound effect asset (its clips are blank: the audio stand-in plays nothing, but keeps the volume).</summary>
        public static SoundManager.EffectSoundBank Sound(string name, float volume = 1f)
        {
            return Bank<SoundManager.EffectSoundBank>(name, volume);
        }

        public static SoundManager.AmbienceSoundBank Ambience(string name, float volume = 1f)
        {
            return Bank<SoundManager.AmbienceSoundBank>(name, volume);
        }

        static T Bank<T>(string name, float volume) where T : ScriptableObject
        {
            // Every call makes a new instance, so two calls with the same name give two separate
            // assets with separate volumes.
            T bank = ScriptableObject.CreateInstance<T>().Set("_volume", volume);
            bank.name = name;
            return bank;
        }

        /// <summary>A left/right picker "NAMESelector" with "NAMELeftArrow", "NAMERightArrow" and its value text "NAMEValue".</summary>
        static ArrowSelectorBase Selector(string name, Transform parent, string label)
        {
            // For name "RefreshRate" the objects are RefreshRateSelector, RefreshRateLabel,
            // RefreshRateValue, RefreshRateLeftArrow and RefreshRateRightArrow.
            ArrowSelectorBase selector = Host.Build.Object<ArrowSelectorBase>(name + "Selector", parent);
            Transform t = selector.transform;
            return selector.Set("_labelText", Ui.Text(name + "Label", t, label))
                .Set("_valueText", Ui.Text(name + "Value", t))
                .Set("_leftButton", Ui.Button(name + "LeftArrow", t, "<", selector, nameof(ArrowSelectorBase.PressLeftButton)))
                .Set("_rightButton", Ui.Button(name + "RightArrow", t, ">", selector, nameof(ArrowSelectorBase.PressRightButton)));
        }

        static AudioMixer Mixer()
        {
            // Each PauseMenu call gets its own mixer named MainMixer.
            return new AudioMixer { name = "MainMixer" };
        }

        /// <summary>The lobby menu inside the multiplayer group; LobbyMenuUI.Awake hides its buttons and adds their listeners.</summary>
        static LobbyMenuUI Lobby(Transform parent)
        {
            LobbyMenuUI lobby = Host.Build.Object<LobbyMenuUI>("LobbyMenuUI", parent);
            Transform t = lobby.transform;

            GameObject baseButtons = Host.Build.Object("LobbyBaseButtons", t);
            Transform b = baseButtons.transform;
            // Host and join options hold no component of their own; their buttons and sliders are
            // parented under them below, so activating or deactivating the parent covers them all.
            GameObject hostOptions = Host.Build.Object("HostOptions", t);
            GameObject joinOptions = Host.Build.Object("JoinOptions", t);
            CanvasGroup status = Ui.Group("LobbyStatus", t, 0f);
            CanvasGroup playerList = Ui.Group("PlayerList", t, 0f);
            CanvasGroup settings = Ui.Group("LobbySettings", t, 0f);
            GameObject loading = Host.Build.Object("LoadingIndicator", t);

            var rows = new System.Collections.Generic.List<LobbyUIPlayerListItem>();
            // Four rows, PlayerSlot0 to PlayerSlot3, listed in that order.
            for (int i = 0; i < 4; i++)
            {
                rows.Add(PlayerRow("PlayerSlot" + i, playerList.transform));
            }

            lobby.Set("_leaveMultiplayerPressedFeedback", Ui.Feedback("LeaveMultiplayerFeedback", t, FadeSeconds))
                .Set("_startMultiplayerPressedFeedback", Ui.Feedback("StartMatchFeedback", t, FadeSeconds))
                .Set("_baseMenuButtons", baseButtons)
                .Set("_startButton", Ui.Button("StartMatchButton", b, "Start match"))
                .Set("_showHostOptionsButton", Ui.Button("HostOptionsButton", b, "Host"))
                .Set("_leaveLobbyButton", Ui.Button("LeaveLobbyButton", b, "Leave lobby"))
                .Set("_joinWithIdButton", Ui.Button("JoinWithCodeButton", b, "Join with code"))
                .Set("_showJoinOptionsButton", Ui.Button("JoinOptionsButton", b, "Quick join"))
                .Set("_copyIdButton", Ui.Button("CopyCodeButton", b, "Copy code"))
                .Set("_inviteButton", Ui.Button("InviteButton", b, "Invite"))
                .Set("_quitLobbyButton", Ui.Button("QuitLobbyButton", b, "Back"))
                .Set("_hostMenuButtons", hostOptions)
                .Set("_hostPlayerCountSlider", Ui.MenuSlider("HostPlayerCountSlider", hostOptions.transform))
                .Set("_hostButton", Ui.Button("HostButton", hostOptions.transform, "Host lobby"))
                .Set("_backFromHostOptionsButton", Ui.Button("HostOptionsBackButton", hostOptions.transform, "Back"))
                .Set("_joinMenuButtons", joinOptions)
                .Set("_joinPlayerCountSlider", Ui.MenuSlider("JoinPlayerCountSlider", joinOptions.transform))
                .Set("_joinRandomButton", Ui.Button("JoinRandomButton", joinOptions.transform, "Find lobby"))
                .Set("_backFromJoinOptionsButton", Ui.Button("JoinOptionsBackButton", joinOptions.transform, "Back"))
                .Set("_statusTextGroup", status)
                .Set("_statusText", Ui.Text("LobbyStatusText", status.transform))
                .Set("_playerListGroup", playerList)
                .Set("_lobbyPlayerListButtons", rows)
                .Set("_settingsGroup", settings)
                .Set("_privacyToggle", Ui.Toggle("PrivacyToggle", settings.transform, "Private"))
                .Set("_toggleParent", Host.Build.Object("SettingsToggles", settings.transform).transform)
                .Set("_togglePrefab", SettingsToggle())
                .Set("_loadingIndicator", loading)
                .Set("_loadingText", Ui.Text("LoadingText", loading.transform));
            return lobby;
        }

        /// <summary>A player list row: the name "NAMEName", the host's kick button "NAMEKickButton", the "NAMEConnecting" marker.</summary>
        static LobbyUIPlayerListItem PlayerRow(string name, Transform parent)
        {
            LobbyUIPlayerListItem row = Host.Build.Object<LobbyUIPlayerListItem>(name, parent);
            Transform t = row.transform;
            return row.Set("_slotText", Ui.Text(name + "Name", t))
                .Set("_kickButtonObject", Ui.Button(name + "KickButton", t, "Kick", row, nameof(LobbyUIPlayerListItem.KickButtonPressed)).gameObject)
                .Set("_connectingGameObject", Ui.Text(name + "Connecting", t, "Connecting...").gameObject);
        }

        /// <summary>The lobby's match-setting row prefab, one instance per editable unlock (instances are named "LobbySettingsToggle(Clone)").</summary>
        static LobbyUISettingsToggle SettingsToggle()
        {
            // Same reuse rule as the unlock group prefab: a registered, not destroyed prefab is
            // returned instead of building a second one.
            if (StandIn.Engine.Prefabs.TryGetValue(SettingsTogglePrefab, out Object existing) && existing != null)
            {
                return ((GameObject)existing).GetComponent<LobbyUISettingsToggle>();
            }
            GameObject prefab = Host.Build.Prefab(SettingsTogglePrefab);
            LobbyUISettingsToggle row = Host.Build.Add<LobbyUISettingsToggle>(prefab);
            Toggle toggle = Host.Build.Add<Toggle>(prefab);
            // Value changes reach the row through a persistent call, so every instance of the
            // prefab keeps it.
            toggle.onValueChanged.AddPersistentListener(row, nameof(LobbyUISettingsToggle.OnToggleChanged));
            return row.Set("_thisToggle", toggle)
                .Set("_labelText", Ui.Text("Label", prefab.transform))
                .Set("_redactedImage", Ui.Image("Redacted", prefab.transform));
        }
    }
}
