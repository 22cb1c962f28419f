// The prefabs that a match instantiates (Player, "Item <Name>", "Pill <Name>", Coin, icons, "Sprite ..." placeholders,
// UnlockObject), and the engine's physics for a thrown coin or a dropped pill.
using System;
using System.Reflection;
using MoreMountains.Feedbacks;
using StandIn;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class MatchPrefabs
    {
        public const string PlayerPrefab = "Player";
        public const string CoinPrefab = "Coin";
        public const string HealthIconPrefab = "HealthIcon";
        public const string ToleranceIconPrefab = "ToleranceIcon";
        public const string PillQuestIconPrefab = "PillQuestIcon";
        /// <summary>How long an item's use animation plays; its event (ItemAnimator.UseItem) is raised halfway.</summary>
        public const float ItemUseSeconds = 1f;
        const string UseState = "Use";

        static readonly string[] ItemNames =
        {
            "Centrifuge", "CopyCat", "DoublePillEffects", "DrugTest", "EyeSpider", "ForceFeed", "Hammer", "HealVaccine",
            "Lobotomy", "Pliers", "PrescribedPill", "ShockTherapy", "Skip", "SwapItems", "Vaccine",
        };

        static readonly string[] PillNames = { "BluePill", "BluePill Deadly", "GreenPill", "GreenPill Deadly", "RedPill", "RedPillDeadly" };

        /// <summary>Items whose use ends with their animation's last events: the item is put away (Item.OnFinishedUsingItem)
        /// and the round's animation ends (Item.EndAnimation). Their routines leave both to the animation; the hammer's
        /// Item.UseItem and routine do both themselves.</summary>
        static readonly string[] PillItems = { "DrugTest", "Centrifuge", "DoublePillEffects" };

        public static void Register()
        {
            foreach (string colour in new[] { "BluePill", "GreenPill", "RedPill" })
            {
                Engine.Prefabs["Sprite " + colour] = BlankSprite("Sprite " + colour);
            }
            Build.Add<UnlockObject>(Build.Prefab("UnlockObject"));

            GameObject player = Build.Prefab(PlayerPrefab);
            Build.Add<NetworkObject>(player);
            Build.Add<Player>(player);

            GameObject coin = Build.Prefab(CoinPrefab);
            Build.Add<NetworkObject>(coin);
            Build.Add<Rigidbody>(coin);
            Build.Add<BoxCollider>(coin);
            FillSounds(Build.Add<Coin>(coin));
            Build.Add<ComesToRest>(coin, r => r.Set("_landsOnAFace", true));

            Icon<HealthIcon>(HealthIconPrefab, "_healthImage", "_heartSprite");
            Icon<ToleranceIcon>(ToleranceIconPrefab, "_toleranceImage", "_shieldSprite");
            GameObject questIcon = Build.Prefab(PillQuestIconPrefab);
            Build.Add<PillQuestUIObject>(questIcon, q => q.Set("_pillImage", Build.Add<Image>(questIcon)));

            // The objects first, so that the data assets (which name them) find them when they load.
            foreach (string name in ItemNames)
            {
                Build.Add<Item>(Build.Prefab("Item " + name));
            }
            foreach (string name in PillNames)
            {
                Build.Add<Pill>(Build.Prefab("Pill " + name));
            }
            foreach (string name in ItemNames)
            {
                ItemPrefab(name, Resources.Load<ItemData>("Items/" + name));
            }
            foreach (string name in PillNames)
            {
                PillPrefab((GameObject)Engine.Prefabs["Pill " + name], Resources.Load<PillData>("Pills/" + name));
            }
        }

        /// <summary>"Item NAME": the tray/inventory object the cursor clicks; its use feedback is the item's animation,
        /// whose events call ItemAnimator.UseItem (and at the end, for the pill items, Item.OnFinishedUsingItem and
        /// Item.EndAnimation) as the clip's would.</summary>
        static void ItemPrefab(string name, ItemData data)
        {
            GameObject prefab = (GameObject)Engine.Prefabs["Item " + name];
            Transform t = prefab.transform;
            Build.Add<UIPopUp>(prefab);
            Build.Add<BoxCollider>(prefab);
            Transform mesh = Build.Object("Mesh", t).transform;
            Transform spawn = Build.Object("ItemOrPillSpawnPosition", t).transform;

            GameObject animatorObject = Build.Object("ItemAnimator", mesh);
            Build.Add<Animator>(animatorObject);
            ItemAnimator animator = Build.Add<ItemAnimator>(animatorObject);
            if (name == "DrugTest")
            {
                MeshRenderer result = Build.Object<MeshRenderer>("DrugTestResult", mesh);
                result.sharedMaterials = new[] { new Material(), new Material(), new Material() };
                animator.Set("_isDrugTest", true).Set("_drugTestRenderer", result)
                    .Set("_negativeMaterial", new Material { name = "Negative" }).Set("_positiveMaterial", new Material { name = "Positive" });
            }

            // The use feedback starts the item's one-shot use animation, which stays in its last frame until the item goes:
            // a second play does not restart it.
            Animator clip = animatorObject.GetComponent<Animator>();
            MMF_Player use = Ui.Feedback("UseFeedback", t);
            use.AddFeedback(new MMF_Events()).PlayEvents.AddPersistentListener(clip, nameof(Animator.Play), UseState);
            use.AddFeedback(new MMF_Pause { PauseDuration = ItemUseSeconds });
            clip.AddEvent(UseState, animator, nameof(ItemAnimator.UseItem), null, ItemUseSeconds / 2f);
            if (name == "Vaccine")
            {
                clip.AddEvent(UseState, animator, nameof(ItemAnimator.ShowPurpleVeins), null, ItemUseSeconds / 2f);
            }
            if (name == "HealVaccine")
            {
                clip.AddEvent(UseState, animator, nameof(ItemAnimator.ShowGreenVeins), null, ItemUseSeconds / 2f);
            }
            Item item = prefab.GetComponent<Item>();
            if (Array.IndexOf(PillItems, name) >= 0)
            {
                clip.AddEvent(UseState, item, nameof(Item.OnFinishedUsingItem), null, ItemUseSeconds);
                clip.AddEvent(UseState, item, nameof(Item.EndAnimation), null, ItemUseSeconds);
            }

            item.Set("_assignedItemData", data)
                .Set("_mouseEnterFeedback", Ui.Feedback("MouseEnterFeedback", t))
                .Set("_mouseExitFeedback", Ui.Feedback("MouseExitFeedback", t))
                .Set("_itemMeshParent", mesh)
                .Set("_useFeedback", use)
                .Set("_itemOrPillSpawnPosition", spawn);
            FillSounds(item);
        }

        /// <summary>"Pill NAME": NetworkObject, Rigidbody, the mesh child that swallowing hides, pop-up and feedbacks.</summary>
        static void PillPrefab(GameObject prefab, PillData data)
        {
            Transform t = prefab.transform;
            Build.Add<NetworkObject>(prefab);
            Rigidbody body = Build.Add<Rigidbody>(prefab);
            Build.Add<BoxCollider>(prefab);
            Build.Add<UIPopUp>(prefab);
            Build.Add<ComesToRest>(prefab);
            Build.Object<MeshRenderer>("PillMesh", t);
            Pill pill = prefab.GetComponent<Pill>();
            pill.Set("_pillData", data)
                .Set("_mouseEnterFeedback", Ui.Feedback("MouseEnterFeedback", t))
                .Set("_mouseExitFeedback", Ui.Feedback("MouseExitFeedback", t))
                .Set("_rb", body)
                .Set("_happyPillMaterial", new Material { name = "HappyPill" })
                .Set("_sadPillMaterial", new Material { name = "SadPill" });
            FillSounds(pill);
        }

        /// <summary>A health or tolerance icon: an Image whose sprite the icon sets, and its material assignment.</summary>
        static void Icon<T>(string name, string imageField, string onSpriteField) where T : Component
        {
            GameObject prefab = Build.Prefab(name);
            Image image = Build.Add<Image>(prefab, i => i.sprite = BlankSprite(name));
            AssignUIMaterialTexture assignment = Build.Add<AssignUIMaterialTexture>(prefab);
            Build.Add<T>(prefab, icon => icon.Set(imageField, image).Set("_textureAssignment", assignment)
                .Set(onSpriteField, BlankSprite(name + " On")).Set("_lockSprite", BlankSprite(name + " Locked")));
        }

        public static Sprite BlankSprite(string name)
        {
            Sprite sprite = Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        /// <summary>Every sound field left empty gets the blank sound asset (the scenes' sounds are assets; here they are silent).</summary>
        public static T FillSounds<T>(T component) where T : Component
        {
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    string path = field.FieldType == typeof(SoundManager.EffectSoundBank) ? "Sounds/Blank"
                        : field.FieldType == typeof(SoundManager.AmbienceSoundBank) ? "Sounds/BlankAmbience" : null;
                    if (path != null && field.GetValue(component) == null)
                    {
                        field.SetValue(component, Resources.Load(path, field.FieldType));
                    }
                }
            }
            return component;
        }
    }

    /// <summary>
    /// The engine's physics for a thrown coin or a dropped pill: while it moves it turns with its spin, and after
    /// FlightSeconds it lies still (a coin on its nearer face), so the game's checks for coming to rest see it.
    /// </summary>
    public class ComesToRest : MonoBehaviour
    {
        [SerializeField] private float _flightSeconds = 1f;
        [SerializeField] private bool _landsOnAFace;
        private float _moving;

        private void Update()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body.isKinematic || body.IsSleeping())
            {
                _moving = 0f;
                return;
            }
            Vector3 spin = body.angularVelocity * (Mathf.Rad2Deg * Time.deltaTime);
            transform.rotation = Quaternion.Euler(spin) * transform.rotation;
            _moving += Time.deltaTime;
            if (_moving >= _flightSeconds)
            {
                if (_landsOnAFace)
                {
                    transform.rotation = Vector3.Dot(transform.up, Vector3.up) >= 0f ? Quaternion.identity : Quaternion.Euler(180f, 0f, 0f);
                }
                body.Sleep();
                _moving = 0f;
            }
        }
    }
}
