// TicketMachineScene: the unlock screen (InWorldMenuScreen, a row per unlock), its accept button, and the scene's managers.
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class TicketMachineSceneBuilder
    {
        public const string GroupPrefab = "UnlockUIGroup";
        public const string RowPrefab = "UnlockUIRow";
        public const float AcceptPressSeconds = 0.3f;

        /// <summary>The unlock groups the screen lists, in order (the demo group is a demo build's).</summary>
        public static readonly string[] Groups = { "UnlockGroups/Basics", "UnlockGroups/Items", "UnlockGroups/Opponent" };

        public static void Build()
        {
            KeptObjects.BuildIfMissing();
            TitleSceneBuilder.MainCamera();
            // The rows' uGUI buttons, such as ActiveButton, get pointer events only while an
            // EventSystem is in the scene.
            Host.Build.Object<UnityEngine.EventSystems.EventSystem>("EventSystem");
            Host.Build.Object<LocalisationManager>("LocalisationManager");
            Host.Build.Object<EscAndQuit>("EscAndQuit", null, e => e.Set("_titleScene", Scenes.Reference(SceneNames.TitleScene)));
            TitleSceneBuilder.PauseMenu();
            TitleSceneBuilder.PopUps();
            TitleSceneBuilder.Music();
            TitleSceneBuilder.PostProcessing(SceneNames.MainScene);
            Host.Build.Object<Restart>("Restart");

            // The machine's body: what the cursor rests on when it is off the buttons.
            Host.Build.Object<BoxCollider>("TicketMachine");
            InWorldMenuScreen screen = Host.Build.Object<InWorldMenuScreen>("InWorldMenuScreen");
            Transform t = screen.transform;
            // Both groups start at alpha 0, so neither the welcome text nor the unlock rows show
            // until the screen raises them.
            CanvasGroup welcome = Ui.Group("Welcome", t, 0f);
            Ui.Text("WelcomeText", welcome.transform, "Welcome");
            CanvasGroup mainUI = Ui.Group("Unlocks", t, 0f);

            // Entries keep the order of Groups. Resources.Load returns null for a path with no
            // UnlockDataGroup asset, and that null is added like any other entry.
            var groups = new System.Collections.Generic.List<UnlockDataGroup>();
            foreach (string path in Groups)
            {
                groups.Add(Resources.Load<UnlockDataGroup>(path));
            }

            screen.Set("_welcomeTextCanvasGroup", welcome)
                .Set("_mainUICanvasGroup", mainUI)
                .Set("_revealUIFeedback", Ui.Feedback("RevealUIFeedback", t))
                .Set("_nextScene", Scenes.Reference(SceneNames.MainScene))
                .Set("_progressUnlockDatas", groups)
                .Set("_unlockObjectParent", Host.Build.Object("UnlockRows", mainUI.transform).transform)
                .Set("_unlockUIGroupPrefab", GroupPrefabObject())
                .Set("_acceptButton", Accept())
                .Set("_startComputer", Host.Build.Object<Animator>("StartComputer"))
                .Set("_unlockObjectSpawnTransform", Host.Build.Object("UnlockObjectSpawn").transform)
                .Set("_textAppearSound", TitleSceneBuilder.Sound("TextAppear"))
                .Set("_buttonMechanismOpenSound", TitleSceneBuilder.Sound("ButtonMechanismOpen"))
                .Set("_cylinderOpenSound", TitleSceneBuilder.Sound("CylinderOpen"))
                .Set("_cylinderCloseSound", TitleSceneBuilder.Sound("CylinderClose"));
        }

        /// <summary>
        /// The in-world accept button "AcceptButton" (a collider the cursor clicks); AcceptButton and its tooltip are off until
        /// the screen arms them. AcceptButton comes first, so the cursor's receiver is it.
        /// </summary>
        static AcceptButton Accept()
        {
            GameObject button = Host.Build.Object("AcceptButton");
            AcceptButton accept = Host.Build.Add<AcceptButton>(button, a => a.enabled = false);
            Host.Build.Add<InWorldButton>(button, b => b
                .Set("_pressedFeedback", Ui.Feedback("AcceptPressedFeedback", button.transform, AcceptPressSeconds))
                .Set("_pressedSound", TitleSceneBuilder.Sound("AcceptPressed")));
            Host.Build.Add<UIPopUp>(button, p => p.Set("_useInspectorLocalisedKey", true)
                .Set("_primaryLocalisedKey", new LocalisedString("Sheet1/Interactables_AcceptButton_Name"))
                .Set("_secondaryLocalisedKey", new LocalisedString("Sheet1/Interactables_AcceptButton_Description"))
                .enabled = false);
            // The collider is what the cursor's ray hits; without it the button cannot be clicked.
            Host.Build.Add<BoxCollider>(button);
            return accept;
        }

        /// <summary>The group prefab "UnlockUIGroup" and its row prefab "UnlockUIRow" (instances are named "...(Clone)").</summary>
        static UnlockUIGroupObject GroupPrefabObject()
        {
            // A prefab already registered under GroupPrefab is reused, so building the scene twice
            // shares one prefab. The != null test uses Unity's overloaded comparison, so a
            // destroyed prefab counts as missing and is built again.
            if (StandIn.Engine.Prefabs.TryGetValue(GroupPrefab, out Object existing) && existing != null)
            {
                return ((GameObject)existing).GetComponent<UnlockUIGroupObject>();
            }
            // The row prefab is built first because the group prefab below takes its
            // UnlockUIObject as _unlockUIObjectPrefab.
            GameObject row = Host.Build.Prefab(RowPrefab);
            Transform r = row.transform;
            UnlockUIObject unlock = Host.Build.Add<UnlockUIObject>(row);
            Host.Build.Add<LayoutElement>(row);
            Image redacted = Ui.Image("Redacted", r);
            // Scales the Redacted image away; it becomes the row's _revealRedactedFeedback below.
            MMF_Player reveal = Ui.ScaleAway("RevealFeedback", r, redacted.transform);
            Button active = Ui.Button("ActiveButton", r, "Active", unlock, nameof(UnlockUIObject.ToggleUnlockActive));
            // ActiveButton starts inactive. The Tick image is made its child, so it hides and
            // shows with the button.
            active.gameObject.SetActive(false);
            unlock.Set("_descriptionText", Ui.Text("Description", r))
                .Set("_redactedImage", redacted)
                .Set("_revealRedactedFeedback", reveal)
                .Set("_redactedSound", TitleSceneBuilder.Sound("Redacted"))
                .Set("_unlockActiveButton", active)
                .Set("_tickIcon", Ui.Image("Tick", active.transform));

            GameObject group = Host.Build.Prefab(GroupPrefab);
            return Host.Build.Add<UnlockUIGroupObject>(group, g => g.Set("_unlockUIObjectPrefab", unlock));
        }
    }
}
