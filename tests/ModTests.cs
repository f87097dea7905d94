/*
 * Checks the mod's settings page, its saved settings, its Harmony patches and its blocking of
 * interactions. The constructor builds fresh shared state for each test. DrawPage then draws the
 * page with labels queued as clicks, and Output captures what reaches the console. Tests assert on
 * settings fields, random weights, return values and logged lines. Settings is read through the
 * static Instance, so a newly constructed mod changes what every later line sees. The patches are
 * applied once per process, so every test after the first runs against the same patched methods.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace DisableSocialInteractions.Tests
{
    /// <summary>
    /// Instance, the patches and the stand-in's state are process-wide, so the tests share one
    /// class and run one at a time. Each starts as the host does: a fresh config folder, the mod
    /// created with its content pack, and HarmonyPatches' static constructor run.
    /// </summary>
    public class ModTests
    {
        /// <summary>
        /// Four levels up from the test output folder, the root the content pack is built from.
        /// </summary>
        private static readonly string ModRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        private readonly DisableSocialInteractionsMod mod;
        private readonly Pawn alice = new Pawn("Alice");
        private readonly Pawn bob = new Pawn("Bob");
        /// <summary>
        /// Chitchat has a switch that is on by default, and Nuzzle is expected to run with neither
        /// expansion on; the tests use them as the blocked case and the free case.
        /// </summary>
        private readonly InteractionDef chitchat = new InteractionDef { defName = "Chitchat" };
        private readonly InteractionDef nuzzle = new InteractionDef { defName = "Nuzzle" };

        public ModTests()
        {
            // The expansion flags are static, so one test turning them on would otherwise leak
            // into the next.
            ModsConfig.BiotechActive = ModsConfig.IdeologyActive = false;
            Listing_Standard.Clicks.Clear();
            // A new, unique folder means the constructor below finds no settings file and starts
            // from the defaults.
            Mod.ConfigFolder = Path.Combine(Path.GetTempPath(), "dsi-tests-" + Guid.NewGuid().ToString("N"));
            // Constructing the mod sets the settings Instance, which
            // LoadingTheModRegistersItsSettingsAsInstance checks.
            mod = new DisableSocialInteractionsMod(new ModContentPack(ModRoot));
            // This runs HarmonyPatches' static constructor only in the first test; later calls do
            // nothing and the patches stay applied.
            RuntimeHelpers.RunClassConstructor(typeof(HarmonyPatches).TypeHandle);
            Find.Pawns.Clear();
            Find.Pawns.AddRange(new[] { alice, bob });
            Find.InteractionDefs.Clear();
            Find.InteractionDefs.AddRange(new[] { chitchat, nuzzle });
        }

        /// <summary>
        /// Read on every use, so after a second mod is constructed it returns that mod's settings.
        /// </summary>
        private static DisableSocialInteractionsSettings Settings => DisableSocialInteractionsSettings.Instance;

        /// <summary>
        /// Swaps Console.Out for a StringWriter and returns everything written meanwhile, including
        /// Log.Message output. The finally restores the console even when an assertion inside the
        /// action throws.
        /// </summary>
        private static string Output(Action action)
        {
            var output = new StringWriter();
            TextWriter before = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(before);
            }
            return output.ToString();
        }

        /// <summary>
        /// Takes keys such as "DisableChitchat", expands each to the full key
        /// "DisableSocialInteractions.DisableChitchat" and translates it, because clicks are
        /// matched by label. Every queued click applies to this one draw.
        /// </summary>
        private string DrawPage(params string[] clicks)
        {
            foreach (string key in clicks)
                Listing_Standard.Clicks.Add(("DisableSocialInteractions." + key).Translate());
            return Output(() => mod.DoSettingsWindowContents(new Rect(0, 0, 800, 600)));
        }

        /// <summary>
        /// Overrides both patched InteractionWorker methods. The tests expect weight 0 in place of
        /// its 2 while chitchat is switched off, and expect its message to be suppressed.
        /// </summary>
        private class OverridingWorker : InteractionWorker
        {
            public override float RandomSelectionWeight(Pawn initiator, Pawn recipient) => 2f;

            public override void Interacted(Pawn initiator, Pawn recipient) => Log.Message("overridden " + interaction.defName);
        }

        [Fact]
        public void TheSettingsPageAndTheLogReadAsEnglishText()
        {
            Assert.Equal("Disable Social Interactions", mod.SettingsCategory());
            ModsConfig.BiotechActive = ModsConfig.IdeologyActive = true;
            // With both expansions on every section is drawn, so any key left untranslated would
            // show up here.
            Assert.DoesNotContain("DisableSocialInteractions.", DrawPage());

            Settings.enableDebugLogging = true;
            string log = Output(() => alice.interactions.TryInteractWith(bob, chitchat));
            Assert.Contains("Blocked Chitchat", log);
            Assert.DoesNotContain("DisableSocialInteractions.", log);
        }

        [Fact]
        public void LoadingTheModRegistersItsSettingsAsInstance()
        {
            Assert.Same(mod.GetSettings<DisableSocialInteractionsSettings>(), Settings);
        }

        [Fact]
        public void StartupPatchesTheFiveMethodsUnderTheModsId()
        {
            // The five methods HarmonyPatches patches; each must list the mod's Harmony id among
            // its owners.
            var targets = new[]
            {
                AccessTools.Method(typeof(InteractionWorker), "Interacted"),
                AccessTools.Method(typeof(InteractionWorker), "RandomSelectionWeight"),
                AccessTools.Method(typeof(Pawn_InteractionsTracker), "TryInteractRandomly"),
                AccessTools.Method(typeof(Pawn_InteractionsTracker), "TryInteractWith"),
                AccessTools.Method(typeof(Pawn_InteractionsTracker), "InteractionsTrackerTickInterval"),
            };
            foreach (var target in targets)
                Assert.Contains("com.DisableSocialInteractions", Harmony.GetPatchInfo(target).Owners);
        }

        [Fact]
        public void AClickedSwitchChangesInstanceAtOnceAndResetRestoresTheDefaults()
        {
            // Both switches are on by default, so these clicks turn them off. Instance changes
            // during the draw, with no save, which is why chitchat gets a weight above zero at
            // once.
            DrawPage("DisableChitchat", "DisableAllRandomInteractions");
            Assert.False(Settings.disableChitchat);
            Assert.True(chitchat.Worker.RandomSelectionWeight(alice, bob) > 0f);

            // The test expects the page drawn with the reset click to show chitchat's row as "[ ]
            // ", and both switches back on.
            string page = DrawPage("ResetToDefaults");
            Assert.Contains("[ ] " + "DisableSocialInteractions.DisableChitchat".Translate(), page);
            Assert.True(Settings.disableChitchat);
            Assert.True(Settings.disableAllRandomInteractions);
        }

        [Fact]
        public void ExpansionSectionsShowOnlyWithTheirExpansion()
        {
            string biotech = "DisableSocialInteractions.BiotechInteractions".Translate();
            string ideology = "DisableSocialInteractions.IdeologyInteractions".Translate();
            // Expansion sections follow ModsConfig at each draw, with no reload of the mod.
            string page = DrawPage();
            Assert.DoesNotContain(biotech, page);
            Assert.DoesNotContain(ideology, page);

            ModsConfig.BiotechActive = true;
            page = DrawPage();
            Assert.Contains(biotech, page);
            Assert.DoesNotContain(ideology, page);

            ModsConfig.IdeologyActive = true;
            Assert.Contains(ideology, DrawPage());
        }

        [Fact]
        public void SavedSettingsAreReadBackByTheNextStartWithDefaultsLeftOut()
        {
            Settings.disableChitchat = false;
            // Only the changed switch is written: disableChitchat appears in the file, while
            // disableDeepTalk, left at its default, does not.
            mod.WriteSettings();
            string file = Directory.GetFiles(Mod.ConfigFolder).Single();
            Assert.Contains("disableChitchat", File.ReadAllText(file));
            Assert.DoesNotContain("disableDeepTalk", File.ReadAllText(file));

            // Constructing a second mod reads the file back into Instance, so the saved false
            // returns and the unsaved switch keeps its default.
            new DisableSocialInteractionsMod(new ModContentPack(ModRoot));
            Assert.False(Settings.disableChitchat);
            Assert.True(Settings.disableDeepTalk);
            // This test deletes its config folder; the other tests leave theirs in the temp
            // folder.
            Directory.Delete(Mod.ConfigFolder, true);
        }

        [Fact]
        public void ASwitchedOffInteractionIsBlockedAndOthersRun()
        {
            string log = Output(() =>
            {
                // A blocked call returns false, and calling Interacted directly, on the base
                // worker or on an override, writes nothing about Chitchat either.
                Assert.False(alice.interactions.TryInteractWith(bob, chitchat));
                chitchat.Worker.Interacted(alice, bob);
                new OverridingWorker { interaction = chitchat }.Interacted(alice, bob);
                Assert.True(alice.interactions.TryInteractWith(bob, nuzzle));
            });
            Assert.DoesNotContain("Chitchat", log);
            // Nuzzle is not blocked, so the interaction runs and logs its line.
            Assert.Contains("Alice -> Bob: Nuzzle", log);
        }

        [Fact]
        public void OnlySwitchedOffInteractionsWeighZero()
        {
            Assert.Equal(0f, chitchat.Worker.RandomSelectionWeight(alice, bob));
            // An interaction that is not switched off keeps the base weight of 1.
            Assert.Equal(1f, nuzzle.Worker.RandomSelectionWeight(alice, bob));
            InteractionWorker overriding = new OverridingWorker { interaction = chitchat };
            Assert.Equal(0f, overriding.RandomSelectionWeight(alice, bob));
        }

        [Fact]
        public void RandomInteractionsStopWhileAllRandomIsOffOrEveryInteractionIsOff()
        {
            // Random interactions are off by default, so the first attempt fails.
            Assert.False(alice.interactions.TryInteractRandomly());

            Settings.disableAllRandomInteractions = false;
            // With random interactions allowed, the test still expects failure while chitchat is
            // off, although Nuzzle is not blocked; turning chitchat back on lets a random
            // interaction through.
            Assert.False(alice.interactions.TryInteractRandomly());

            Settings.disableChitchat = false;
            Assert.True(alice.interactions.TryInteractRandomly());
        }

        [Fact]
        public void TheTickIsSkippedOnlyWithEveryInteractionOff()
        {
            Settings.enableDebugLogging = true;
            string skipped = "DisableSocialInteractions.LogSkipTick".Translate("Alice");
            string randomStopped = "DisableSocialInteractions.LogDisableAllRandom".Translate("Alice");

            // With every switch at its default the tick is skipped, and only the skip is logged.
            string log = Output(() => alice.interactions.InteractionsTrackerTickInterval(1));
            Assert.Contains(skipped, log);
            Assert.DoesNotContain(randomStopped, log);

            Settings.disableChitchat = false;
            // Once chitchat is allowed the tick runs, and the debug line now reports that random
            // interactions are stopped.
            log = Output(() => alice.interactions.InteractionsTrackerTickInterval(1));
            Assert.DoesNotContain(skipped, log);
            Assert.Contains(randomStopped, log);
        }

        [Fact]
        public void DisabledListsCountExpansionInteractionsOnlyWhileTheirExpansionIsActive()
        {
            // The default disabled count grows as expansions turn on: 9 with none, 11 with
            // Biotech, 12 with Ideology too. BabyPlay counts as disabled only from the Biotech
            // step on.
            Assert.Equal(9, Settings.GetDisabledInteractions().Count);
            Assert.False(Settings.IsInteractionDisabled("BabyPlay"));
            ModsConfig.BiotechActive = true;
            Assert.Equal(11, Settings.GetDisabledInteractions().Count);
            Assert.True(Settings.IsInteractionDisabled("BabyPlay"));
            ModsConfig.IdeologyActive = true;
            Assert.Equal(12, Settings.GetDisabledInteractions().Count);
            // The Safe form takes a whole def and gives the same answer for an Ideology name.
            Assert.True(HarmonyPatches.IsInteractionDisabledSafe(new InteractionDef { defName = "SparkSlaveRebellion" }));
        }

        [Fact]
        public void NoNameAndNoDefAreNeverSwitchedOff()
        {
            // A missing name or def is never treated as switched off, so these checks return false
            // instead of throwing.
            Assert.False(Settings.IsInteractionDisabled(null));
            Assert.False(Settings.IsInteractionDisabled(""));
            Assert.False(HarmonyPatches.IsInteractionDisabledSafe(null));
        }

        [Fact]
        public void ABlockIsLoggedOnlyWithTheDebugSwitchOn()
        {
            // The expected line is built from the same key and arguments the patch is expected to
            // log with: "->", "unknown target" and the def name.
            string blocked = "DisableSocialInteractions.LogBlockedInteraction".Translate("->", "unknown target", "Chitchat");
            Assert.DoesNotContain(blocked, Output(() => alice.interactions.TryInteractWith(bob, chitchat)));

            Settings.enableDebugLogging = true;
            Assert.Contains(blocked, Output(() => alice.interactions.TryInteractWith(bob, chitchat)));
        }
    }
}
