// EndScene (the closing screen that returns to the title), MpEndScene (the multiplayer photo and run stats), and the photo
// and run-stats part that the scenes after a match share.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class AfterMatchSceneBuilders
    {
        public const string StatRowPrefab = "RunStatRow";
        public const string MpAcceptPrefab = "MpEndAcceptButton";
        public const string NameTagPrefab = "PhotoNameTag";

        public static void BuildEndScene()
        {
            KeptObjects.BuildIfMissing();
            TitleSceneBuilder.MainCamera();
            Host.Build.Object<LocalisationManager>("LocalisationManager");
            Host.Build.Object<EndScene>("EndScene", null, e => e.Set("_titleScene", Scenes.Reference(SceneNames.TitleScene)));
            Ui.Text("EndText", null, "Thanks for playing");
        }

        /// <summary>The multiplayer end: the photo of the table with name tags, the run stats, and the host's return to the lobby.</summary>
        public static void BuildMpEndScene()
        {
            PhotoAndStats(MpAcceptButton(), 4);
        }

        /// <summary>
        /// The managers of a scene after a match, the units (their looks restored from the run stats), "PhotoScene" with its
        /// camera and "PhotoPlane", and "RunStats" (off until the photo is taken): its rows "RunStatRow(Clone)" and, for the
        /// host or offline player, the accept button prefab's instance.
        /// </summary>
        public static PhotoScene PhotoAndStats(Button acceptButton, int unitCount)
        {
            KeptObjects.BuildIfMissing();
            TitleSceneBuilder.MainCamera();
            Host.Build.Object<UnityEngine.EventSystems.EventSystem>("EventSystem");
            Host.Build.Object<LocalisationManager>("LocalisationManager");
            Host.Build.Object<EscAndQuit>("EscAndQuit", null, e => e.Set("_titleScene", Scenes.Reference(SceneNames.TitleScene)));
            TitleSceneBuilder.PauseMenu();
            TitleSceneBuilder.Music();
            TitleSceneBuilder.PostProcessing(SceneNames.TitleScene);
            Host.Build.Object<PlayerRunStats>("PlayerRunStats", null, s => s.Set("_mainScene", Scenes.Reference(SceneNames.MainScene)));

            MatchSceneBuilder.NetworkGameManager();
            Host.Build.Object<UnitManager>("UnitManager");
            var units = new System.Collections.Generic.List<Unit>();
            for (int i = 0; i < unitCount; i++)
            {
                Unit unit = MatchSceneBuilder.Unit(i, new Vector3(0f, 0f, 2f), Quaternion.Euler(0f, 180f, 0f));
                unit.Customisation.Set("_setCustomisationFromRunStatsAtStart", true);
                unit.GetComponent<CharacterMorphs>().Set("_setCharacterMorphsAtStart", true);
                units.Add(unit);
            }

            PlayerRunStatsUI stats = RunStats(acceptButton);
            PhotoScene photo = Host.Build.Object<PhotoScene>("PhotoScene");
            Transform t = photo.transform;
            GameObject nameTags = Host.Build.Object("NameTags", t);
            return photo.Set("targetCamera", Host.Build.Object<Camera>("PhotoCamera", t))
                .Set("_photoWidthAndHeight", new Vector2Int(64, 48))
                .Set("_titleScene", Scenes.Reference(SceneNames.TitleScene))
                .Set("_photoPlane", Host.Build.Object<MeshRenderer>("PhotoPlane", t, r => r.sharedMaterial = new Material { name = "Photo" }))
                .Set("_spawnPhotoFeedback", Ui.Feedback("SpawnPhotoFeedback", t, 0.5f))
                .Set("_runStatsUIScript", stats)
                .Set("_unitsInScene", units)
                .Set("_centerPivot", Host.Build.Object("CenterPivot", t).transform)
                .Set("_layoutInterval", 1.2f)
                .Set("_wallGlass", Inactive(Host.Build.Object("WallGlass", t)))
                .Set("_nameTagParent", nameTags)
                .Set("_nameTagPrefab", NameTag());
        }

        static GameObject Inactive(GameObject gameObject)
        {
            gameObject.SetActive(false);
            return gameObject;
        }

        /// <summary>The run stats panel: disabled until PhotoScene enables it after the photo.</summary>
        static PlayerRunStatsUI RunStats(Button acceptButton)
        {
            GameObject panel = Host.Build.Object("RunStats");
            Host.Build.Add<CanvasGroup>(panel);
            PlayerRunStatsUI stats = Host.Build.Add<PlayerRunStatsUI>(panel, s => s.enabled = false);
            return stats.Set("_playerRunStatUIPrefab", StatRow())
                .Set("_playerRunStatsParent", Host.Build.Object("RunStatRows", panel.transform).transform)
                .Set("_acceptButton", acceptButton)
                .Set("_redactedSound", TitleSceneBuilder.Sound("Redacted"));
        }

        /// <summary>A stat row prefab: its text "RunStatText" and the reveal feedback that scales its cover "RunStatCover" away.</summary>
        static Transform StatRow()
        {
            if (StandIn.Engine.Prefabs.TryGetValue(StatRowPrefab, out Object existing) && existing != null)
            {
                return ((GameObject)existing).transform;
            }
            GameObject row = Host.Build.Prefab(StatRowPrefab);
            Host.Build.Add<LayoutElement>(row);
            Ui.Text("RunStatText", row.transform);
            Image cover = Ui.Image("RunStatCover", row.transform);
            Ui.ScaleAway("RevealFeedback", row.transform, cover.transform);
            return row.transform;
        }

        /// <summary>An accept button prefab "NAME" whose click calls the named method of its own component T.</summary>
        public static Button AcceptButton<T>(string name, string method, System.Action<T> init = null) where T : MonoBehaviour
        {
            if (StandIn.Engine.Prefabs.TryGetValue(name, out Object existing) && existing != null)
            {
                return ((GameObject)existing).GetComponent<Button>();
            }
            GameObject prefab = Host.Build.Prefab(name);
            T target = Host.Build.Add(prefab, init);
            Button button = Host.Build.Add<Button>(prefab);
            Ui.Text(name + "Label", prefab.transform, "Sheet1/Interactables_AcceptButton_Name");
            button.onClick.AddPersistentListener(target, method);
            return button;
        }

        static Button MpAcceptButton()
        {
            return AcceptButton<EndMultiplayerEndSceneButton>(MpAcceptPrefab, nameof(EndMultiplayerEndSceneButton.ReturnToLobby));
        }

        /// <summary>A player's name tag over the photo ("PhotoNameTag(Clone)" with "NameText").</summary>
        static PhotoSceneNameTag NameTag()
        {
            if (StandIn.Engine.Prefabs.TryGetValue(NameTagPrefab, out Object existing) && existing != null)
            {
                return ((GameObject)existing).GetComponent<PhotoSceneNameTag>();
            }
            GameObject prefab = Host.Build.Prefab(NameTagPrefab);
            PhotoSceneNameTag tag = Host.Build.Add<PhotoSceneNameTag>(prefab);
            return tag.Set("_nameText", Ui.Text("NameText", prefab.transform))
                .Set("_rect", Host.Build.Add<RectTransform>(prefab));
        }
    }
}
