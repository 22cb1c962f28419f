// MainScene (GameConfig.GameSceneSP): the match's managers and its units, with the fields the match logic dereferences.
using System.Linq;
using StandIn;
using TMPro;
using Unity.Cinemachine;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace Host
{
    public static class MatchSceneBuilder
    {
        /// <summary>How long the scene's character and first-person animations (pliers, eye spider, shock...) play before
        /// their last event (ItemAnimator.SetAnimationFinish).</summary>
        public const float AnimationSeconds = 1f;
        /// <summary>
        /// Length of both eyelid feedbacks, closing and opening.
        /// </summary>
        public const float EyelidSeconds = 0.75f;

        /// <summary>Names of what a player clicks: "Unit0" is the local player's unit in single player, "Unit1" the AI.</summary>
        public const string DispenserButton = "PillDispenserButton";

        /// <summary>
        /// Each name is loaded from Resources "EnemyStates/NAME" into the EnemyAI field "_" plus
        /// the name with its first letter lowered. For example, "PillDecisionState" goes into
        /// "_pillDecisionState".
        /// </summary>
        static readonly string[] EnemyStates =
        {
            "PillDecisionState", "ShockTherapyState", "ReplicatorState", "EyeSpiderState", "DrugTestState", "CentrifugeState",
            "HealVaccineState", "ForceFeedState", "LobotomyState", "PrescribedPillState", "HammerState", "SkipState",
            "PliersState", "VaccineState", "SwapItemState", "DoublePillEffectsState", "ChoosePillState",
        };

        /// <summary>
        /// The default match has two seats, the player and the AI.
        /// </summary>
        public static void Build()
        {
            Build(2);
        }

        /// <summary>The match scene with unitCount units (UnitIndex 0..unitCount-1) seated round the table.</summary>
        public static void Build(int unitCount)
        {
            // Kept objects are created only by whichever scene builds first.
            KeptObjects.BuildIfMissing();
            Camera camera = TitleSceneBuilder.MainCamera();
            Host.Build.Object<LocalisationManager>("LocalisationManager");
            TitleSceneBuilder.PauseMenu();
            Host.Build.Object<EscAndQuit>("EscAndQuit", null, e => e.Set("_titleScene", Scenes.Reference(SceneNames.TitleScene)));
            DebugControls debugControls = Host.Build.Object<DebugControls>("DebugControls");
            Host.Build.Object<Restart>("Restart");

            NetworkGameManager();

            GameObject roundManager = Host.Build.Object("RoundManager");
            Host.Build.Add<NetworkObject>(roundManager);
            Host.Build.Add<RoundManager>(roundManager, r => r
                .Set("_spWinScene", Scenes.Reference(SceneNames.WinScene))
                .Set("_spLoseScene", Scenes.Reference(SceneNames.LoseScene))
                .Set("_mpEndScene", Scenes.Reference(SceneNames.MpEndScene))
                .Set("_titleScene", Scenes.Reference(SceneNames.TitleScene)));

            Host.Build.Object<PlayerRunStats>("PlayerRunStats", null, p => p.Set("_mainScene", Scenes.Reference(SceneNames.MainScene)));
            Host.Build.Object<UnitManager>("UnitManager");
            Host.Build.Object<PassiveManager>("PassiveManager");
            // Sorting by name makes the item list's order independent of the order
            // Resources.LoadAll returns.
            Host.Build.Object<ItemManager>("ItemManager", null, m => m.Set("_availableItems", Resources.LoadAll<ItemData>("Items").OrderBy(i => i.name).ToList()));
            PillManager();
            CoinManager();
            GameplayCanvas();
            CameraManager(camera);
            PostProcessing();
            MatchPrefabs.FillSounds(Host.Build.Object<MusicManager>("MusicManager"));
            TitleSceneBuilder.PopUps();
            NotificationArea();

            // Seats are spread evenly round a 1.5 radius. With two units the step is 180°: unit 0
            // faces 180° and sits at z = -1.5, and unit 1 faces 360° and sits at z = 1.5.
            float step = 360f / unitCount;
            for (int i = 0; i < unitCount; i++)
            {
                // Each seat's rotation also turns the offset (0, 0, 1.5) to place it.
                Quaternion facing = Quaternion.Euler(0f, 180f + i * step, 0f);
                Unit unit = Unit(i, facing * new Vector3(0f, 0f, 1.5f), facing);
                unit.GetComponent<UnitPassives>().Set("_currentUnitPassives", Passives(i));
                if (i == 0)
                {
                    // The player's seat: Ctrl+M changes its looks.
                    debugControls.Set("_testUnit", unit);
                }
            }
        }

        /// <summary>A seat's passives: the PassiveData assets that the start's `--passives SEAT=NAME,NAME` names for it.</summary>
        static System.Collections.Generic.List<PassiveData> Passives(int seat)
        {
            // The seat is compared as text, so "0" matches seat 0 but "00" does not. A seat with
            // no entry gets an empty list. A name with no asset under "Passives/" adds null,
            // because Resources.Load returns null for a missing asset.
            return Start.Options.Passives.Select(p => p.Split('=')).Where(p => p[0] == seat.ToString())
                .SelectMany(p => p[1].Split(',')).Select(name => Resources.Load<PassiveData>("Passives/" + name)).ToList();
        }

        /// <summary>The network game manager, which spawns a Player prefab per client at "PlayerSpawnPoint".</summary>
        public static void NetworkGameManager()
        {
            GameObject manager = Host.Build.Object("NetworkGameManager");
            Host.Build.Add<NetworkObject>(manager);
            // The prefab is looked up by its key in Engine.Prefabs and must be a GameObject for
            // this cast.
            Host.Build.Add<NetworkGameManager>(manager, m => m
                .Set("_playerPrefab", (GameObject)Engine.Prefabs[MatchPrefabs.PlayerPrefab])
                .Set("_spawnPoint", Host.Build.Object("PlayerSpawnPoint").transform));
        }

        /// <summary>The dispenser: pill buckets (one drawn per match with PillsRandomized), its animator and screen, and the
        /// button the host clicks to dispense each kind of pill of the round.</summary>
        static void PillManager()
        {
            GameObject dispenser = Host.Build.Object("PillManager");
            Transform t = dispenser.transform;
            Host.Build.Add<NetworkObject>(dispenser);
            GameObject button = Host.Build.Object(DispenserButton, t);
            Host.Build.Add<BoxCollider>(button);
            Host.Build.Add<PillDispenserButton>(button);
            // Buckets are sorted by name for a stable order. Automatic dispensing is off, so pills
            // come out only through the dispense button. The single-player list is an empty array
            // rather than null.
            MatchPrefabs.FillSounds(Host.Build.Add<PillManager>(dispenser, m => m
                .Set("_pillBuckets", Resources.LoadAll<PillBucket>("PillBuckets").OrderBy(b => b.name).ToList())
                .Set("_pillSpawnPoint", Point("PillSpawnPoint", t, new Vector3(0f, 1.2f, 0f)))
                .Set("_dispensePillsAutomatically", false)
                .Set("_pillDispenser", Host.Build.Object<Animator>("PillDispenser", t))
                .Set("_dispenseButton", button)
                .Set("objectsToDisableIfSinglePlayer", new GameObject[0])
                .Set("_screenMeshes", new[] { Host.Build.Object<MeshRenderer>("DispenserScreen", t) })
                .Set("_offScreenMaterial", new Material { name = "ScreenOff" })
                .Set("_onScreenMaterial", new Material { name = "ScreenOn" })));
        }

        static void CoinManager()
        {
            // The coin prefab is passed as its Coin component.
            Host.Build.Object<CoinManager>("CoinManager", null, c => c
                .Set("_coinPrefab", ((GameObject)Engine.Prefabs[MatchPrefabs.CoinPrefab]).GetComponent<Coin>())
                .Set("_coinSpawnPosition", Point("CoinSpawnPosition", null, new Vector3(0f, 1f, 0f))));
        }

        /// <summary>The "waiting for players" cover; offline it lifts once NetworkGameManager has initialised.</summary>
        static void GameplayCanvas()
        {
            GameplayUICanvas canvas = Host.Build.Object<GameplayUICanvas>("GameplayUICanvas");
            CanvasGroup waiting = Ui.Group("WaitingForPlayers", canvas.transform);
            // The loading text sits inside the waiting group, so it hides together with it.
            canvas.Set("_waitingForPlayersGroup", waiting).Set("_loadingText", Ui.Text("LoadingText", waiting.transform));
        }

        /// <summary>The camera rig: the shots the camera types raise, and the first-person animators whose clips end with
        /// ItemAnimator.SetAnimationFinish (for the local participant's unit) as their animation events would.</summary>
        static void CameraManager(Camera camera)
        {
            CameraManager cameras = Host.Build.Object<CameraManager>("CameraManager");
            Transform t = cameras.transform;
            Transform rig = Host.Build.Object("CameraParent", t).transform;
            CinemachineCamera useItem = Shot("UseItemCamera", rig);
            Host.Build.Add<CinemachineFollow>(useItem.gameObject);
            CinemachineCamera enemyView = Shot("EnemyViewCamera", rig);
            // The enemy view starts at eye height (1.6), one unit back from the table centre.
            enemyView.transform.position = new Vector3(0f, 1.6f, -1f);

            Animator teethPull = FirstPersonAnimator("PlayerTeethPull", t);
            // The local participant's unit is looked up when the event fires, at half the
            // animation. The tooth therefore comes out before the animation's finish event.
            teethPull.AddEvent("Activated", () => RoundManager.LocalParticipant.AssociatedUnit.GetComponentInChildren<PliersAnimationMessages>().PullToothOut(), AnimationSeconds / 2f);
            Animator mouthClamp = FirstPersonAnimator("PlayerMouthClamp", t);
            // The mouth-clamp pill point is a child of the animator, so it moves with it.
            mouthClamp.GetComponent<ItemAnimator>().Set("_isMouthPlayerClamp", true).Set("_mouthClampPillPosition", Host.Build.Object("MouthClampPill", mouthClamp.transform).transform);

            cameras.Set("_mainCameraReference", camera)
                .Set("_cameraParent", rig)
                .Set("_tableView", Shot("TableViewCamera", rig))
                .Set("_enemyView", enemyView)
                .Set("_enemyHealthView", Shot("EnemyHealthViewCamera", rig))
                .Set("_playerHealthView", Shot("PlayerHealthViewCamera", rig))
                .Set("_useItemCamera", useItem)
                .Set("_pillDispenserCamera", Shot("PillDispenserCamera", rig))
                .Set("_chooseEnemyCamera", Shot("ChooseEnemyCamera", rig))
                .Set("_enemyViewTargetTransform", Host.Build.Object("EnemyViewTarget", t).transform)
                .Set("_enemyViewPlayerLookTransform", Host.Build.Object("EnemyViewPlayerLook", t).transform)
                .Set("PlayerTeethPullAnimator", teethPull)
                .Set("PlayerMouthClampAnimator", mouthClamp)
                .Set("EyeSpiderExtractAnimator", FirstPersonAnimator("EyeSpiderExtract", t))
                .Set("EyeSpiderFeedAnimator", FirstPersonAnimator("EyeSpiderFeed", t))
                .Set("ElectrocuteAnimator", FirstPersonAnimator("Electrocute", t))
                .Set("LobotomyAnimator", FirstPersonAnimator("Lobotomy", t));
        }

        static Animator FirstPersonAnimator(string name, Transform parent)
        {
            Animator animator = Host.Build.Object<Animator>(name + "Animator", parent);
            ItemAnimator events = Host.Build.Add<ItemAnimator>(animator.gameObject);
            // The finish event fires at AnimationSeconds, the end of each first-person clip.
            animator.AddEvent("Activated", events, nameof(ItemAnimator.SetAnimationFinish), null, AnimationSeconds);
            return animator;
        }

        static CinemachineCamera Shot(string name, Transform parent)
        {
            return Host.Build.Object<CinemachineCamera>(name, parent);
        }

        /// <summary>Screen effects; the eyelids' closing ends the match with the scene load (CloseEyelidsFeedback).</summary>
        static void PostProcessing()
        {
            PostProcessingManager post = Host.Build.Object<PostProcessingManager>("PostProcessingManager");
            Transform t = post.transform;
            MatchPrefabs.FillSounds(post.Set("_deathFeedback", Ui.Feedback("DeathFeedback", t, 2f))
                .Set("_lastDeathFeedback", Ui.Feedback("LastDeathFeedback", t, 1.5f))
                .Set("_closeEyelidsFeedback", Ui.Feedback("CloseEyelidsFeedback", t, EyelidSeconds))
                .Set("_openEyelidsFeedback", Ui.Feedback("OpenEyelidsFeedback", t, EyelidSeconds))
                .Set("_loseScene", Scenes.Reference(SceneNames.LoseScene))
                .Set("_nextScene", Scenes.Reference(SceneNames.TitleScene))
                .Set("_fullScreenEffectMaterial", new Material { name = "FullScreenEffect" }));
        }

        /// <summary>The notices the host sends to every player (a player died or left): "Notification" with "NotificationText",
        /// hidden until a notice fades in.</summary>
        static void NotificationArea()
        {
            GameObject area = Host.Build.Object("NetworkNotificationArea");
            Host.Build.Add<NetworkObject>(area);
            // The group starts at alpha 0, so Show skips the notice until one fades in.
            CanvasGroup notification = Ui.Group("Notification", area.transform, 0f);
            Host.Build.Add<NetworkNotificationArea>(area, n => n.Set("_messageGroup", notification)
                .Set("_messageText", Ui.Text("NotificationText", notification.transform)));
        }

        /// <summary>
        /// A seat "UnitN": the patient (NetworkObject, Unit, UnitPassives, EnemyAI with its states, UnitIK, UnitCustomisation,
        /// CharacterMorphs), its item tray "UnitN/ItemOption0..3", inventory "UnitN/InventorySlot0..4", reroll button
        /// "UnitN/RerollButton" (shown with the ItemTrayReroll unlock), health and tolerance icons, cameras, and the
        /// character animator whose clips (pliers, eye spider, shock, lobotomy, force feed) raise their events: the pliers'
        /// PullToothOut, then SetAnimationFinish.
        /// </summary>
        public static Unit Unit(int index, Vector3 position, Quaternion rotation)
        {
            GameObject root = Host.Build.Object("Unit" + index);
            Transform t = root.transform;
            t.position = position;
            t.rotation = rotation;
            Host.Build.Add<NetworkObject>(root);
            Unit unit = Host.Build.Add<Unit>(root);
            Host.Build.Add<UnitPassives>(root);
            EnemyAI ai = Host.Build.Add<EnemyAI>(root);
            foreach (string state in EnemyStates)
            {
                // "ReplicatorState" maps to "_replicatorState" explicitly. Every other state uses
                // the lowered-first-letter rule.
                string field = state == "ReplicatorState" ? "_replicatorState" : "_" + char.ToLowerInvariant(state[0]) + state.Substring(1);
                ai.Set(field, Resources.Load<EnemyState>("EnemyStates/" + state));
            }

            Transform patient = Host.Build.Object("Patient", t).transform;
            Transform head = Point("Head", patient, new Vector3(0f, 1.6f, 0f));
            SkinnedMeshRenderer noHeadSkin = Host.Build.Object<SkinnedMeshRenderer>("BodyNoHead", patient);
            SkinnedMeshRenderer skin = Host.Build.Object<SkinnedMeshRenderer>("Body", patient);

            Animator character = Host.Build.Object<Animator>("Character", patient);
            ItemAnimator events = Host.Build.Add<ItemAnimator>(character.gameObject);
            GameObject pliers = Host.Build.Object("Pliers", t);
            PliersAnimationMessages pliersMessages = Host.Build.Add<PliersAnimationMessages>(pliers, p => p
                .Set("_pliersTransform", pliers.transform).Set("_spawnToothTransform", pliers.transform));
            // Only the pliers clips pull a tooth, at half the animation. The finish event comes
            // later, at the full length.
            foreach (string clip in new[] { "Plier", "Plier_Repeatable" })
            {
                character.AddEvent(clip, pliersMessages, nameof(PliersAnimationMessages.PullToothOut), null, AnimationSeconds / 2f);
            }
            // Every listed clip ends with SetAnimationFinish at AnimationSeconds, the way its
            // animation event would.
            foreach (string clip in new[] { "Plier", "Plier_Repeatable", "EyeSpiderExtract", "EyeSpiderFeed", "ShockTherapy", "Labotomy", "ForceFeed" })
            {
                character.AddEvent(clip, events, nameof(ItemAnimator.SetAnimationFinish), null, AnimationSeconds);
            }

            GameObject reviver = Host.Build.Object("Reviver", t);
            Host.Build.Add<Animator>(reviver);
            MatchPrefabs.FillSounds(Host.Build.Add<Reviver>(reviver));

            // Empty zone arrays are used rather than null.
            UnitIK ik = Host.Build.Add<UnitIK>(root, k => k
                .Set("_headIKConstraint", Host.Build.Object<TwoBoneIKConstraint>("HeadIK", patient))
                .Set("_headOriginPositionReference", head)
                .Set("_headLookingAtPositionReference", Host.Build.Object("HeadLookAt", t).transform)
                .Set("_allowedHeadZones", new BoxCollider[0])
                .Set("_handIKConstraint", Host.Build.Object<TwoBoneIKConstraint>("HandIK", patient))
                .Set("_handOriginPositionReference", Point("Shoulder", patient, new Vector3(0.3f, 1.3f, 0f)))
                .Set("_handRotationReference", Host.Build.Object("HandRotation", patient).transform)
                .Set("_handLookingAtPositionReference", Host.Build.Object("HandLookAt", t).transform)
                .Set("_tableHeightReference", Point("TableHeight", t, new Vector3(0f, 1f, 0f)))
                .Set("_allowedHandZones", new BoxCollider[0]));
            // Unit is set after the UnitIK component exists, because it refers to the unit built
            // above.
            ik.Set("Unit", unit);
            UnitCustomisation customisation = Customisation(root, unit, patient, head);
            CharacterMorphs morphs = Host.Build.Add<CharacterMorphs>(root, m => m.Set("_unit", unit)
                .Set("_eyeSkinDeformationNormalMaps", new System.Collections.Generic.List<Texture2D> { new Texture2D(1, 1) })
                .Set("_noseRenderers", new Renderer[0])
                .Set("_earLSkinMeshRenderer", Host.Build.Object<SkinnedMeshRenderer>("EarL", head))
                .Set("_earRSkinMeshRenderer", Host.Build.Object<SkinnedMeshRenderer>("EarR", head))
                .Set("_eyeLSkinMeshRenderer", Host.Build.Object<SkinnedMeshRenderer>("EyeL", head))
                .Set("_eyeRSkinMeshRenderer", Host.Build.Object<SkinnedMeshRenderer>("EyeR", head))
                .Set("_tongueSkinMeshRenderer", Host.Build.Object<SkinnedMeshRenderer>("Tongue", head)));

            // The tray: its options, the inventory slots, the reroll button and the screen showing picks left.
            GameObject tray = Host.Build.Object("Tray", t);
            Host.Build.Add<Animator>(tray);
            MatchPrefabs.FillSounds(Host.Build.Add<ItemTrayAnimationMessages>(tray));
            // Item options sit 0.3 apart from x = -0.45. With four options, x runs -0.45, -0.15,
            // 0.15, 0.45, centred on the seat.
            var options = new Transform[global::Unit.ITEMOPTIONSLOTCOUNT];
            for (int i = 0; i < options.Length; i++)
            {
                options[i] = Point("ItemOption" + i, t, new Vector3(-0.45f + 0.3f * i, 1f, -0.4f));
            }
            for (int i = 0; i < global::Unit.INVENTORYSLOTCOUNT; i++)
            {
                GameObject slot = Host.Build.Object("InventorySlot" + i, t);
                // Inventory slots start at x = -0.6, 0.3 apart. Five slots span -0.6 to 0.6.
                slot.transform.localPosition = new Vector3(-0.6f + 0.3f * i, 1f, -0.7f);
                Host.Build.Add<InventorySlot>(slot, s => s.Set("_spawnPosition", slot.transform));
            }
            GameObject reroll = Host.Build.Object("RerollButton", t);
            Host.Build.Add<Animator>(reroll);
            Host.Build.Add<UIPopUp>(reroll);
            Host.Build.Add<BoxCollider>(reroll);
            RerollItemTrayButton rerollButton = MatchPrefabs.FillSounds(Host.Build.Add<RerollItemTrayButton>(reroll));
            Host.Build.Add<SetActiveBasedOnUnlock>(reroll, s => s.Set("_requiredUnlock", UnlockData.ItemTrayReroll));

            GameObject cursorTarget = Host.Build.Object("CursorTarget", t);
            Host.Build.Add<BoxCollider>(cursorTarget);
            Host.Build.Add<UnitCursorTarget>(cursorTarget, c => c.Set("_unit", unit));
            GameObject selectionBox = Host.Build.Object("SelectionBox", t);
            // The selection box and spotlight start inactive until the match turns them on.
            selectionBox.SetActive(false);
            GameObject spotLight = Host.Build.Object("SpotLight", t);
            spotLight.SetActive(false);

            // The pill tracker (with the PillTracker unlock): quest icons, lights and overlay.
            Canvas questCanvas = Host.Build.Object<Canvas>("PillQuestCanvas", t);
            var questLights = new System.Collections.Generic.List<MeshRenderer>();
            // Three tracker lights, each with two material slots.
            for (int i = 0; i < 3; i++)
            {
                MeshRenderer light = Host.Build.Object<MeshRenderer>("PillTrackerLight" + i, questCanvas.transform);
                light.sharedMaterials = new[] { new Material(), new Material() };
                questLights.Add(light);
            }

            // PatientNeckBone and HeadTransform are the same "Head" point.
            unit.Set("UnitIndex", index)
                .Set("_characterAnimator", character)
                .Set("_characterMorphs", morphs)
                .Set("IK", ik)
                .Set("Customisation", customisation)
                .Set("Reviver", reviver.GetComponent<Reviver>())
                .Set("UnitSelectionBox", selectionBox)
                .Set("UnitSpotLight", spotLight)
                .Set("GrabPosition", Point("GrabPosition", t, new Vector3(0.2f, 1.2f, -0.3f)))
                .Set("PillPosition", Point("PillPosition", head, Vector3.zero))
                .Set("UseItemPosition", Point("UseItemPosition", t, new Vector3(0f, 1f, -0.5f)))
                .Set("PatientTransform", patient)
                .Set("HeadTransform", head)
                .Set("PatientNeckBone", head)
                .Set("FaceFeatures", Host.Build.Object("FaceFeatures", head).transform)
                .Set("MouthFeatures", Host.Build.Object("MouthFeatures", head).transform)
                .Set("NoseFeatures", Host.Build.Object("NoseFeatures", head).transform)
                .Set("HeartMachineTransform", Point("HeartMachine", t, new Vector3(0.6f, 1.3f, 0f)))
                .Set("ItemMachineTransform", Point("ItemMachine", t, new Vector3(-0.6f, 1.3f, 0f)))
                .Set("LookAtUnitPosition", Point("LookAtUnit", t, new Vector3(0f, 1.6f, 0f)))
                .Set("LookAtUnitsTrayPosition", Point("LookAtTray", t, new Vector3(0f, 1f, -0.4f)))
                .Set("_trayAnim", tray.GetComponent<Animator>())
                .Set("_itemOptionTransforms", options)
                .Set("_healthIconPrefab", ((GameObject)Engine.Prefabs[MatchPrefabs.HealthIconPrefab]).GetComponent<HealthIcon>())
                .Set("_healthIconsParent", Host.Build.Object("HealthIcons", t).transform)
                .Set("_trayHeealthIconsParent", Host.Build.Object("TrayHealthIcons", tray.transform).transform)
                .Set("_toleranceIconPrefab", ((GameObject)Engine.Prefabs[MatchPrefabs.ToleranceIconPrefab]).GetComponent<ToleranceIcon>())
                .Set("_toleranceIconsParent", Host.Build.Object("ToleranceIcons", t).transform)
                .Set("_trayToleranceIconsParent", Host.Build.Object("TrayToleranceIcons", tray.transform).transform)
                .Set("_trayScreenMesh", Host.Build.Object<MeshRenderer>("TrayScreen", tray.transform))
                .Set("_trayScreenTextElement", Ui.Text("TrayScreenText", tray.transform))
                .Set("_rerollItemTrayButton", rerollButton)
                .Set("_pillQuestCanvas", questCanvas)
                .Set("_pillQuestTransform", Host.Build.Object("PillQuest", questCanvas.transform).transform)
                .Set("_pillQuestUIObjectPrefab", ((GameObject)Engine.Prefabs[MatchPrefabs.PillQuestIconPrefab]).GetComponent<PillQuestUIObject>())
                .Set("_pillTrackerLightActiveMaterial", new Material { name = "TrackerLightOn" })
                .Set("_pillTrackerLightDeactiveMaterial", new Material { name = "TrackerLightOff" })
                .Set("_pillQuestOverlay", Ui.Image("PillQuestOverlay", questCanvas.transform))
                .Set("_pillQuestIcon", Ui.Image("PillQuestResultIcon", questCanvas.transform))
                .Set("_pillQuestIcons", new System.Collections.Generic.List<Sprite>
                {
                    MatchPrefabs.BlankSprite("QuestAchieved"), MatchPrefabs.BlankSprite("QuestFailed"), MatchPrefabs.BlankSprite("QuestReset"),
                })
                .Set("_pilltrackerLights", questLights)
                .Set("_noHeadCharacterSkinMeshRenderer", noHeadSkin)
                .Set("_characterSkinMeshRenderer", skin)
                .Set("_pliersParentTransform", pliers.transform)
                .Set("_vaccineTransform", Point("VaccinePosition", t, new Vector3(0.3f, 1.3f, 0f)))
                .Set("CameraManagerTransformReference", Point("CameraReference", t, new Vector3(0f, 1.6f, 0f)));
            Cameras(unit, t);
            MatchPrefabs.FillSounds(unit);
            // The vitals text lives under the seat, so Show prints it as that seat's line.
            Host.Build.Add<VitalsDisplay>(Ui.Text("Vitals", t).gameObject, v => v.Unit = unit);
            return unit;
        }

        /// <summary>
        /// The look a seat draws (in single player too) and keeps in the run stats, from blank placeholders: the gown's material
        /// ("Gown", materials "Gown A|B|C"), the face's shape (the "Face" mesh's blend shapes "Face.Nose" and "Face.Chin") and
        /// the headwear "Cap" or "Bandage" (hidden to the unit's own player, whose camera sits in its head).
        /// </summary>
        static UnitCustomisation Customisation(GameObject root, Unit unit, Transform patient, Transform head)
        {
            Mesh faceMesh = new Mesh { name = "Face" };
            foreach (string shape in new[] { "Face.Nose", "Face.Chin" })
            {
                // Frames at weight 100 with no deltas make the blend-shape names exist on the
                // placeholder mesh.
                faceMesh.AddBlendShapeFrame(shape, 100f, null, null, null);
            }
            SkinnedMeshRenderer face = Host.Build.Object<SkinnedMeshRenderer>("Face", head, r => r.sharedMesh = faceMesh);
            var gown = new UnitCustomisation.RendererOptions
            {
                identicalRenderersToChange = new Renderer[] { Host.Build.Object<MeshRenderer>("Gown", patient) },
                materialOptions = new[] { "Gown A", "Gown B", "Gown C" }
                    .Select(name => new UnitCustomisation.RendererOptions.MaterialLikelihood { likelihood = 0.3f, material = new Material { name = name } }).ToArray(),
            };
            var faceShape = new UnitCustomisation.BlendShapeOptions
            {
                identicalSkinnedMeshesWithBlendShape = new[] { face },
                blendConfigs = new[] { "Nose", "Chin" }.Select(shape => new UnitCustomisation.BlendShapeOptions.BlendShapeConfig
                {
                    percentageLikelihoodOfChanging = 100f, blendShapeName = shape, blendShapeRange = new Framework.FloatRange(0f, 100f),
                }).ToArray(),
            };
            var headwear = new UnitCustomisation.ObjectSwitchOptions
            {
                dontShowForLocalPlayer = true,
                objectToSetActiveOptions = new[] { "Cap", "Bandage" }.Select(name =>
                {
                    GameObject choice = Host.Build.Object(name, head);
                    // Each headwear choice starts inactive, so none shows until one is picked.
                    choice.SetActive(false);
                    return new UnitCustomisation.ObjectSwitchOptions.ObjectLikelihood { likelihood = 0.5f, objectChoice = choice };
                }).ToArray(),
            };
            return Host.Build.Add<UnitCustomisation>(root, c => c.Set("_unit", unit)
                .Set("_randomiseEvenInSP", true)
                .Set("rendererOptions", new[] { gown })
                .Set("blendShapeRanges", new[] { faceShape })
                .Set("objectSwitchOptions", new[] { headwear }));
        }

        /// <summary>The unit's close-up, medium, item and pill-tracker shots (raised by the camera types).</summary>
        static void Cameras(Unit unit, Transform t)
        {
            // The close-up rig is 0.5 back and the medium rig 1 back, both at eye height.
            Transform closeUpRig = Point("CloseUpCameraRig", t, new Vector3(0f, 1.6f, -0.5f));
            Transform mediumRig = Point("MediumUpCameraRig", t, new Vector3(0f, 1.6f, -1f));
            Transform trackerRig = Point("TargetPillTrackerViewCameraRig", t, new Vector3(0f, 1.2f, -0.8f));
            CinemachineCamera tracker = Shot("PillTrackerViewCamera", t);
            Host.Build.Add<CinemachinePositionComposer>(tracker.gameObject);
            unit.Set("CloseUpCameraRig", closeUpRig)
                .Set("CloseUpCamera", Shot("CloseUpCamera", closeUpRig))
                .Set("MediumUpCameraRig", mediumRig)
                .Set("MediumUpCamera", Shot("MediumUpCamera", mediumRig))
                .Set("ItemViewCamera", Shot("ItemViewCamera", t))
                .Set("TargetPillTrackerViewCameraRig", trackerRig)
                .Set("TargetPillTrackerViewCamera", Shot("TargetPillTrackerViewCamera", trackerRig))
                .Set("PillTrackerViewCamera", tracker);
        }

        static Transform Point(string name, Transform parent, Vector3 localPosition)
        {
            Transform point = Host.Build.Object(name, parent).transform;
            point.localPosition = localPosition;
            return point;
        }
    }

    /// <summary>The plain stand-in of a unit's heart and shield icons for `show`: "health 3/4, tolerance 5/5".</summary>
    public class VitalsDisplay : MonoBehaviour
    {
        public Unit Unit;

        private void Update()
        {
            // Rewritten every frame from the unit, for example "health 3/4, tolerance 5/5", with
            // ", dead" added once IsAlive is false.
            GetComponent<TextMeshProUGUI>().text = $"health {Unit.CurrentHealth}/{Unit.MaxHealth}, tolerance {Unit.CurrentTolerance}/{Unit.MaxTolerance}" + (Unit.IsAlive ? "" : ", dead");
        }
    }
}
