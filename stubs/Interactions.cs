// Stand-in for the game: defs, pawns and the social interactions between them.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace Verse
{
    public class Def
    {
        public string defName;
    }

    public class Pawn
    {
        public Pawn_InteractionsTracker interactions;

        public Pawn(string label)
        {
            LabelShort = label;
            interactions = new Pawn_InteractionsTracker(this);
        }

        public string LabelShort { get; }
    }

    /// <summary>
    /// What the host has put in play: its pawns and its interaction defs.
    /// </summary>
    public static class Find
    {
        public static readonly List<Pawn> Pawns = new List<Pawn>();
        public static readonly List<InteractionDef> InteractionDefs = new List<InteractionDef>();
    }
}

namespace RimWorld
{
    public class InteractionDef : Def
    {
        private InteractionWorker worker;

        public InteractionWorker Worker => worker ?? (worker = new InteractionWorker { interaction = this });
    }

    public class InteractionWorker
    {
        public InteractionDef interaction;

        /// <summary>
        /// The def's weight in the random pick; every def weighs the same here.
        /// </summary>
        public virtual float RandomSelectionWeight(Pawn initiator, Pawn recipient) => 1f;

        /// <summary>
        /// The interaction's effect: here, a line in the log.
        /// </summary>
        public virtual void Interacted(Pawn initiator, Pawn recipient)
        {
            Log.Message(initiator.LabelShort + " -> " + recipient.LabelShort + ": " + interaction.defName);
        }
    }

    public class Pawn_InteractionsTracker
    {
        private static readonly System.Random random = new System.Random();
        private readonly Pawn pawn;

        public Pawn_InteractionsTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public bool TryInteractWith(Pawn recipient, InteractionDef intDef)
        {
            intDef.Worker.Interacted(pawn, recipient);
            return true;
        }

        /// <summary>
        /// Picks another pawn, then a def by weight among those weighted above 0.
        /// </summary>
        public bool TryInteractRandomly()
        {
            List<Pawn> others = Find.Pawns.Where(p => p != pawn).ToList();
            if (others.Count == 0) return false;
            Pawn recipient = others[random.Next(others.Count)];
            var weighted = Find.InteractionDefs
                .Select(def => (def, weight: def.Worker.RandomSelectionWeight(pawn, recipient)))
                .Where(w => w.weight > 0f).ToList();
            if (weighted.Count == 0) return false;
            float roll = (float)random.NextDouble() * weighted.Sum(w => w.weight);
            InteractionDef chosen = weighted.Last().def;
            foreach (var w in weighted)
            {
                if (roll < w.weight)
                {
                    chosen = w.def;
                    break;
                }
                roll -= w.weight;
            }
            return TryInteractWith(recipient, chosen);
        }

        public void InteractionsTrackerTickInterval(int delta)
        {
            TryInteractRandomly();
        }
    }
}
