// The start: does the game's part as the host of this mod, on the stand-in in stubs/. It loads the
// mod, opens its settings page with the labels the user clicked, and lets pawns interact.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse;

namespace DisableSocialInteractions.Example
{
    public static class Program
    {
        /// <summary>
        /// Interaction names the play phase turns into defs, each tried once from Alice to Bob; the
        /// settings count some of them only while Biotech or Ideology is on, so the flags change
        /// which ones are blocked.
        /// </summary>
        private static readonly string[] DefNames =
        {
            "Chitchat", "DeepTalk", "Insult", "KindWords", "Slight", "MarriageProposal", "Breakup",
            "RomanceAttempt", "SparkJailbreak", "BabyPlay", "SanguophageChat", "SparkSlaveRebellion", "Nuzzle",
        };

        public static void Main(string[] args)
        {
            // --biotech and --ideology set the expansion flags before the mod loads. --click
            // queues a label for the settings page to treat as clicked, and --config sets the
            // folder settings are saved in. Both valued flags read the next argument by advancing
            // i, so the loop does not treat that value as a flag.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--biotech": ModsConfig.BiotechActive = true; break;
                    case "--ideology": ModsConfig.IdeologyActive = true; break;
                    case "--click": Listing_Standard.Clicks.Add(args[++i]); break;
                    case "--config": Mod.ConfigFolder = args[++i]; break;
                    default: throw new ArgumentException("Unknown argument: " + args[i]);
                }
            }

            // As the game loads a mod: its content pack, each Mod subclass made with it, then the
            // static constructors of its [StaticConstructorOnStartup] classes.
            var content = new ModContentPack(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../..")));
            // Every concrete Mod subclass in the assembly is built through a constructor taking
            // the content pack, the same pack for all of them.
            Assembly assembly = Assembly.Load("DisableSocialInteractions");
            List<Mod> mods = assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(Mod)) && !type.IsAbstract)
                .Select(type => (Mod)Activator.CreateInstance(type, content)).ToList();
            // Static constructors run only after the mods exist, in the game's order;
            // RunClassConstructor runs each one at most once per process.
            foreach (Type type in assembly.GetTypes().Where(type => type.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);

            foreach (Mod mod in mods)
            {
                // The page is drawn twice into the same rect: the first draw applies the queued
                // clicks, and the second prints the state they left. WriteSettings then saves that
                // state in the config folder.
                var window = new Rect(0f, 0f, 860f, 640f);
                Console.WriteLine("== Settings: " + mod.SettingsCategory() + " ==");
                mod.DoSettingsWindowContents(window);
                Console.WriteLine("== After the clicks ==");
                mod.DoSettingsWindowContents(window);
                mod.WriteSettings();
            }

            Console.WriteLine("== Play ==");
            // Alice is always the initiator and Bob the recipient; Carol takes part only in the
            // tick and random loop below.
            Find.Pawns.AddRange(new[] { new Pawn("Alice"), new Pawn("Bob"), new Pawn("Carol") });
            Find.InteractionDefs.AddRange(DefNames.Select(name => new InteractionDef { defName = name }));
            Pawn initiator = Find.Pawns[0], recipient = Find.Pawns[1];
            foreach (InteractionDef def in Find.InteractionDefs)
            {
                bool done = initiator.interactions.TryInteractWith(recipient, def);
                Console.WriteLine(initiator.LabelShort + " -> " + recipient.LabelShort + ", " + def.defName + ": " + (done ? "done" : "blocked"));
            }
            foreach (Pawn pawn in Find.Pawns)
            {
                // Each pawn gets three ticks with interval 1, then one random attempt whose result
                // shows whether the mod let it through.
                for (int tick = 0; tick < 3; tick++)
                    pawn.interactions.InteractionsTrackerTickInterval(1);
                Console.WriteLine(pawn.LabelShort + ", random interaction: " + (pawn.interactions.TryInteractRandomly() ? "done" : "blocked"));
            }
        }
    }
}
