// The library calls the game rests on: GalviDex.CommandLine, ReflectionUtils, the UtilityModule helpers and the Framework rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Framework;
using GalviDex;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.Playables;
using UtilityModule;
using Xunit;

namespace Program.Tests
{
    public class LibraryTests : GameTest
    {
        /// <summary>
        /// Each test starts from fresh engine state on its own data directory.
        /// </summary>
        public LibraryTests() => Engine.Reset(DataDirectory);

        // CommandLine reads Environment.GetCommandLineArgs(); the runtime's cached copy is swapped for a line of the test's own.
        private static void WithArgs(string[] args, Action body)
        {
            // The runtime's private cache of the arguments; if that field is not found, cached is
            // null and GetValue throws.
            FieldInfo cached = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static);
            object saved = cached.GetValue(null);
            // Element 0 of GetCommandLineArgs is the program path, so the test's flags start at
            // index 1.
            cached.SetValue(null, args.Prepend("game").ToArray());
            // Restored in finally so a failing test leaves the process's arguments as they were.
            try { body(); } finally { cached.SetValue(null, saved); }
        }

        private enum Mode { Server, Client }

        [Fact]
        public void CommandLine_matches_flags_ignoring_case_and_keeps_the_value_case() => WithArgs(new[] { "--Name", "Ann" }, () =>
        {
            Assert.True(CommandLine.HasArg("--NAME"));
            Assert.False(CommandLine.HasArg("--data"));
            Assert.Equal("Ann", CommandLine.GetArg("--name"));
        });

        [Fact]
        public void CommandLine_GetArg_takes_the_first_match_and_the_default_when_missing() => WithArgs(new[] { "-map", "a", "-map", "b" }, () =>
        {
            Assert.Equal("a", CommandLine.GetArg("-map"));
            Assert.Equal("def", CommandLine.GetArg("--scene", "def"));
            Assert.Equal(new[] { "a", "b" }, CommandLine.GetAllArgs("-map"));
        });

        [Fact]
        public void CommandLine_flag_in_last_position_gives_the_default() => WithArgs(new[] { "--data" }, () =>
        {
            Assert.True(CommandLine.HasArg("--data"));
            // A flag with no value after it counts as present but yields the default.
            Assert.Equal("def", CommandLine.GetArg("--data", "def"));
            Assert.Empty(CommandLine.GetAllArgs("--data"));
        });

        [Fact]
        public void CommandLine_GetArgInt_parses_and_falls_back_on_a_non_number() => WithArgs(new[] { "--seed", "7", "--port", "abc" }, () =>
        {
            Assert.Equal(7, CommandLine.GetArgInt("--seed"));
            // "abc" is not a number, so the given default is returned.
            Assert.Equal(3, CommandLine.GetArgInt("--port", 3));
            Assert.Equal(5, CommandLine.GetArgInt("--missing", 5));
        });

        [Fact]
        public void CommandLine_GetAllEnumArgs_yields_known_values_then_throws_on_an_unknown_one() => WithArgs(new[] { "-mode", "server", "-mode", "CLIENT", "-mode", "host" }, () =>
        {
            // The values are yielded lazily: the first two come out before the unknown "host"
            // throws.
            Assert.Equal(new[] { Mode.Server, Mode.Client }, CommandLine.GetAllEnumArgs<Mode>("-mode").Take(2));
            Assert.Contains("Cannot convert host", Assert.Throws<Exception>(() => CommandLine.GetAllEnumArgs<Mode>("-mode").ToList()).Message);
            // A non-enum type argument is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => CommandLine.GetAllEnumArgs<int>("-mode").ToList());
        });

        // Hidden is unwritable in Destination, OnlyHere missing there and the indexers no member to copy: all are skipped without error.
        private class Source { public int Count = 3; public string Label { get; set; } = "L"; public int Hidden => 9; public float OnlyHere = 1f; public int this[int row, int column] => row; }
        private class DerivedSource : Source { public int Extra = 4; private string secret = "s"; }
        private class Destination { public int count; private string Secret; public string label; public int Hidden => 0; public int extra; public int this[int row, int column] { get => 0; set { } } }
        private struct Point { public int X; public int Y; }

        [Fact]
        public void CopyPropsTo_copies_members_by_name_ignoring_case_from_the_runtime_type_skipping_unwritable_ones()
        {
            // The static type is Source but the runtime type is DerivedSource, so Extra and the
            // private secret are copied too.
            Source source = new DerivedSource();
            var destination = new Destination();
            source.CopyPropsTo(ref destination);
            Assert.Equal(3, destination.count);
            // The private field secret lands in the private field Secret, the names matching
            // without case.
            Assert.Equal("s", destination.GetFieldValue<string>("Secret"));
            Assert.Equal("L", destination.label);
            Assert.Equal(4, destination.extra);

            var point = new Point();
            new { x = 1, Y = 2 }.CopyPropsTo(ref point); // a struct destination keeps the copied values through ref
            Assert.Equal((1, 2), (point.X, point.Y));
        }

        [Fact]
        public void Field_access_sets_and_gets_private_fields_and_throws_on_missing_or_mistyped_ones()
        {
            var destination = new Destination();
            destination.SetFieldValue("Secret", "x");
            Assert.Equal("x", destination.GetFieldValue<string>("Secret"));
            Assert.Throws<InvalidCastException>(() => destination.GetFieldValue<int>("Secret"));
            Assert.Throws<MissingFieldException>(() => destination.GetFieldValue<int>("nothing"));
            Assert.Null(typeof(Destination).FindField("label2", throwNotFound: false));
            Assert.Throws<ArgumentNullException>(() => ((Type)null).FindField("x"));
        }

        [Fact]
        public void MiscUtils_decibels_with_silence_at_minus_80_unclamped_lerp_and_slices()
        {
            Assert.Equal(0f, MiscUtils.DBVolume(1f));
            // 20 · log10(0.5) ≈ -6.02 dB.
            Assert.Equal(-6.02f, MiscUtils.DBVolume(0.5f), 2);
            Assert.Equal(-80f, MiscUtils.DBVolume(0f));
            // 20 · log10(0.00005) ≈ -86 dB, below the floor, so it gives -80 too.
            Assert.Equal(-80f, MiscUtils.DBVolume(0.00005f));
            // 0 + (10 - 0) · 1.5 = 15: t is not clamped to 0..1.
            Assert.Equal(15f, MiscUtils.LerpExtrapolate(0f, 10f, 1.5f));
            Assert.Equal(-5f, MiscUtils.LerpExtrapolate(0f, 10f, -0.5f));
            // Start index 1, length 2.
            Assert.Equal(new[] { 2, 3 }, MiscUtils.SubArray(new[] { 1, 2, 3, 4 }, 1, 2));
        }

        [Fact]
        public void SceneReference_SceneName_drops_folder_and_extension() =>
            Assert.Equal("MainScene", new SceneReference().Set("m_ScenePath", "Assets/Scenes/MainScene.unity").SceneName);

        [Fact]
        public void ColorExtensions_replace_only_their_own_channel()
        {
            var color = new Color(0.1f, 0.2f, 0.3f, 0.4f);
            Assert.Equal(new[] { new Color(1f, 0.2f, 0.3f, 0.4f), new Color(0.1f, 1f, 0.3f, 0.4f), new Color(0.1f, 0.2f, 1f, 0.4f), new Color(0.1f, 0.2f, 0.3f, 1f) },
                new[] { color.WithR(1f), color.WithG(1f), color.WithB(1f), color.WithA(1f) });
        }

        [Fact]
        public void UnitySerializedDictionary_restores_the_last_saved_contents()
        {
            var dictionary = new ConfigIntDictionary { ["a"] = 1, ["b"] = 2 };
            var receiver = (ISerializationCallbackReceiver)dictionary;
            // The first save holds a and b; the second, after the removal, holds only a.
            receiver.OnBeforeSerialize();
            dictionary.Remove("b");
            receiver.OnBeforeSerialize();
            // Added after the last save, so loading drops it again.
            dictionary["c"] = 3;
            receiver.OnAfterDeserialize();
            Assert.Equal(new Dictionary<string, int> { ["a"] = 1 }, dictionary);
        }

        [Fact]
        public void UnitySerializedDictionary_keeps_the_last_duplicate_and_only_paired_entries()
        {
            var dictionary = new ConfigIntDictionary();
            Type saved = typeof(ConfigIntDictionary).BaseType;
            // The saved key and value lists live on the base type and are filled directly.
            saved.FindField("keyData").SetValue(dictionary, new List<string> { "a", "a", "b" });
            saved.FindField("valueData").SetValue(dictionary, new List<int> { 1, 2 });
            ((ISerializationCallbackReceiver)dictionary).OnAfterDeserialize();
            // The later "a" wins with 2; "b" has no value at its index and is dropped.
            Assert.Equal(new Dictionary<string, int> { ["a"] = 2 }, dictionary);
        }

        private class Runner : MonoBehaviour { }

        /// <summary>
        /// The tick runs on each resume, not before the first yield, so a routine ticks once per
        /// frame after its start.
        /// </summary>
        private static IEnumerator Tick(Action tick) { for (; ; tick()) yield return null; }

        [Fact]
        public void Assign_stops_the_held_routine_only_with_a_behaviour_and_returns_the_new_one_unstarted()
        {
            var runner = Build.Object<Runner>("runner");
            int first = 0, second = 0, third = 0;
            IEnumerator slot = null;
            runner.StartCoroutine(runner.Assign(ref slot, Tick(() => first++)));
            runner.StartCoroutine(((MonoBehaviour)null).Assign(ref slot, Tick(() => second++))); // the first keeps running
            IEnumerator next = runner.Assign(ref slot, Tick(() => third++)); // stops the second, the one the slot held
            Engine.RunFrames(2);
            Assert.Same(next, slot);
            // Two frames give the first two ticks; the second was stopped before it ever ran, and
            // the third was never started.
            Assert.Equal((2, 0, 0), (first, second, third));
        }

        [Fact]
        public void CoroutineHelper_a_new_fade_on_the_same_group_replaces_the_running_one()
        {
            Build.Object<CoroutineHelper>("helper");
            var group = Build.Object<CanvasGroup>("group");
            group.alpha = 1f;
            group.Fade(0f, 1f);
            Engine.RunFrames(2);
            // This 0.1 s fade back to 1 replaces the 1 s fade to 0; had that one kept running,
            // alpha would end at 0.
            group.Fade(1f, 0.1f);
            Engine.RunSeconds(1.5f);
            Assert.Equal(1f, group.alpha);
        }

        [Fact]
        public void WaitUntilTimelineReachedEnd_on_a_held_timeline_waits_for_its_end_then_calls_the_action()
        {
            var director = Build.Object<PlayableDirector>("director");
            director.duration = 1;
            bool done = false;
            Build.Object<Runner>("runner").StartCoroutine(RoutineUtils.WaitUntilTimelineReachedEnd(director, () => done = true));
            Engine.RunFrames(2);
            Assert.False(done);
            // The director now stands at its duration, which is what the wait looks for.
            director.time = 1;
            Engine.RunFrames(2);
            Assert.True(done);
        }

        [Fact]
        public void LayoutObjectPool_after_Clear_hides_the_item_it_made_since()
        {
            var pool = new LayoutObjectPool<Runner>(Build.Object<Runner>("item").gameObject, Build.Object("parent").transform);
            pool.GetEnoughItems(1);
            pool.Clear();
            Runner item = pool.GetEnoughItems(1)[0];
            // Asking for no items after Clear hides the one made since.
            pool.GetEnoughItems(0);
            Assert.False(item.gameObject.activeSelf);
        }

        private class UtilitySingleton : Singleton<UtilitySingleton> { }
        private class FrameworkSingleton : SingletonBehaviour<FrameworkSingleton> { }

        // The first instance stays registered; a duplicate destroys its whole GameObject; destroying the first clears it.
        private static void AssertOneInstance<T>(Func<T> instance) where T : MonoBehaviour
        {
            T first = Build.Object<T>("first");
            T duplicate = Build.Object<T>("duplicate");
            // The duplicate's destruction takes effect at frame end, so a frame runs first.
            Engine.RunFrames(1);
            Assert.Same(first, instance());
            // Unity's == reports a destroyed object as null; Assert.Null would only see the
            // managed reference.
            Assert.True(duplicate.gameObject == null);
            UnityEngine.Object.Destroy(first.gameObject);
            Engine.RunFrames(1);
            Assert.Null(instance());
        }

        [Fact]
        public void Singleton_and_SingletonBehaviour_keep_the_first_instance_and_destroy_duplicates()
        {
            AssertOneInstance(() => UtilitySingleton.Instance);
            AssertOneInstance(() => FrameworkSingleton.Instance);
        }

        [Fact]
        public void ScriptableEnum_values_are_found_by_name_and_by_a_stable_GUID()
        {
            ItemData hammer = ItemData.Hammer;
            Assert.Equal("Hammer", hammer.name);
            Assert.Matches("^[0-9a-f]{32}$", hammer.GUID);
            Assert.Same(hammer, ScriptableEnum.GetValueFromGUID(hammer.GUID));
            Assert.Null(ScriptableEnum.GetValueFromGUID("unknown"));
            string[] guids = ItemData.AllItemDatas.Select(v => v.GUID).Concat(PillData.AllPillDatas.Select(v => v.GUID)).ToArray();
            // GUIDs are unique across both enum types, not just within each.
            Assert.Equal(guids.Length, guids.Distinct().Count());
        }

        [Fact]
        public void WrapIndex_wraps_negatives_and_ChooseRandom_on_an_empty_list_gives_default()
        {
            // -1 wraps to the last index: 3 - 1 = 2.
            Assert.Equal(2, (-1).WrapIndex(3));
            Assert.Equal(0, 3.WrapIndex(3));
            Assert.Null(new List<string>().ChooseRandom());
            Assert.Equal("a", new List<string> { "a" }.ChooseRandom());
        }

        private abstract class AbstractEnum : ScriptableEnum { }
        private class OwnEnum : AbstractEnum { }

        [Fact]
        public void GetAllSubtypesInUnityAssemblies_finds_subtypes_in_referencing_assemblies_ordered_by_full_name()
        {
            List<Type> concrete = typeof(ScriptableEnum).GetAllSubtypesInUnityAssemblies(false).ToList();
            // Ordinal order of full names, not culture order.
            Assert.Equal(concrete.OrderBy(t => t.FullName, StringComparer.Ordinal), concrete);
            Assert.Contains(typeof(ItemData), concrete);
            Assert.Contains(typeof(OwnEnum), concrete);
            Assert.DoesNotContain(typeof(AbstractEnum), concrete);
            // Passing true includes abstract subtypes as well.
            Assert.Contains(typeof(AbstractEnum), typeof(ScriptableEnum).GetAllSubtypesInUnityAssemblies(true));
        }
    }
}
