/*
 * Holds the mod's per-interaction on/off switches, saves and loads them through the game's Scribe
 * system, and draws the options window where players change them. The mod class loads the saved
 * settings with GetSettings and publishes that object through the static Instance, so the Harmony
 * patches can read it without a reference to the mod; WriteSettings publishes it again after
 * saving. IsInteractionDisabled answers for one defName at a time, while GetDisabledInteractions
 * builds the full list that the patches count. The three DLC-specific switches only take effect
 * while Biotech or Ideology is active.
 */
using UnityEngine;
using Verse;
using System.Collections.Generic;

namespace DisableSocialInteractions
{
    public class DisableSocialInteractionsSettings : ModSettings
    {
        // 静态缓存实例
        private static DisableSocialInteractionsSettings _instance;
        /// <summary>
        /// Lazily creates a settings object with the field defaults if nothing has been published
        /// yet, so the getter never returns null. The second null test inside the lock stops a
        /// thread that waited on the lock from replacing an object another thread has just created.
        /// </summary>
        public static DisableSocialInteractionsSettings Instance
        {
            get 
            { 
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new DisableSocialInteractionsSettings();
                        }
                    }
                }
                return _instance;
            }
        }

        // 锁对象
        private static readonly object _lock = new object();
        
        // 设置静态实例
        public static void SetInstance(DisableSocialInteractionsSettings newInstance)
        {
            // Uses the same lock as the getter. The mod calls this with the loaded settings, so
            // later reads see the saved values and not a default object.
            lock (_lock)
            {
                _instance = newInstance;
            }
        }
        
        /// <summary>
        /// Every switch defaults to true, so the interaction is blocked until the player turns it
        /// on. These defaults match the ones given to Scribe_Values.Look in ExposeData and the ones
        /// set by the reset button.
        /// </summary>
        public bool disableChitchat = true;
        public bool disableDeepTalk = true;
        public bool disableInsult = true;
        public bool disableKindWords = true;
        public bool disableSlight = true;
        public bool disableMarriageProposal = true;
        public bool disableBreakup = true;
        public bool disableRomanceAttempt = true;
        public bool disableSparkJailbreak = true;
        public bool disableBabyPlay = true;
        public bool disableSanguophageChat = true;
        public bool disableSparkSlaveRebellion = true;
        /// <summary>
        /// Neither IsInteractionDisabled nor GetDisabledInteractions reads this switch; only the
        /// TryInteractRandomly prefix uses it.
        /// </summary>
        public bool disableAllRandomInteractions = true;
        /// <summary>
        /// Only controls the Log.Message calls in the patches; it has no effect on what gets
        /// blocked.
        /// </summary>
        public bool enableDebugLogging = false;

        // 检查特定互动是否被禁用（直接字符串匹配，不访问任何对象的defName）
        public bool IsInteractionDisabled(string interactionDefName)
        {
            // Null or empty names count as enabled, so a caller without a defName lets the
            // interaction through.
            if (string.IsNullOrEmpty(interactionDefName))
                return false;
                
            // Matching is exact and case-sensitive. Any defName not listed here, including
            // interactions added by other mods, falls to default and is never blocked.
            switch (interactionDefName)
            {
                case "Chitchat": return disableChitchat;
                case "DeepTalk": return disableDeepTalk;
                case "Insult": return disableInsult;
                case "KindWords": return disableKindWords;
                case "Slight": return disableSlight;
                case "MarriageProposal": return disableMarriageProposal;
                case "Breakup": return disableBreakup;
                case "RomanceAttempt": return disableRomanceAttempt;
                case "SparkJailbreak": return disableSparkJailbreak;
                // While the DLC is inactive these cases return false even if the stored switch is
                // true.
                case "BabyPlay": return ModsConfig.BiotechActive && disableBabyPlay;
                case "SanguophageChat": return ModsConfig.BiotechActive && disableSanguophageChat;
                case "SparkSlaveRebellion": return ModsConfig.IdeologyActive && disableSparkSlaveRebellion;
                default: return false;
            }
        }

        /// <summary>
        /// Builds the list in a fixed order: the nine base names, then the Biotech pair and the
        /// Ideology name only when those DLCs are active, so it holds 0 to 12 entries. Example:
        /// with only Biotech active and every switch on, it returns 11 names. The patches compare
        /// this count with their own total to decide whether everything is disabled.
        /// </summary>
        public List<string> GetDisabledInteractions()
        {
            var disabled = new List<string>();
            
            if (disableChitchat) disabled.Add("Chitchat");
            if (disableDeepTalk) disabled.Add("DeepTalk");
            if (disableInsult) disabled.Add("Insult");
            if (disableKindWords) disabled.Add("KindWords");
            if (disableSlight) disabled.Add("Slight");
            if (disableMarriageProposal) disabled.Add("MarriageProposal");
            if (disableBreakup) disabled.Add("Breakup");
            if (disableRomanceAttempt) disabled.Add("RomanceAttempt");
            if (disableSparkJailbreak) disabled.Add("SparkJailbreak");
            
            // An exception while reading the DLC flags is swallowed, so the list keeps only the
            // entries added up to that point.
            try
            {
                if (ModsConfig.BiotechActive)
                {
                    if (disableBabyPlay) disabled.Add("BabyPlay");
                    if (disableSanguophageChat) disabled.Add("SanguophageChat");
                }
                if (ModsConfig.IdeologyActive && disableSparkSlaveRebellion)
                {
                    disabled.Add("SparkSlaveRebellion");
                }
            }
            catch { }
            
            return disabled;
        }

        /// <summary>
        /// Runs for both saving and loading. The third argument of each call is the value used when
        /// the key is missing from the file. Renaming a key string makes an existing saved choice
        /// fall back to that default.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref disableChitchat, "disableChitchat", true);
            Scribe_Values.Look(ref disableDeepTalk, "disableDeepTalk", true);
            Scribe_Values.Look(ref disableInsult, "disableInsult", true);
            Scribe_Values.Look(ref disableKindWords, "disableKindWords", true);
            Scribe_Values.Look(ref disableSlight, "disableSlight", true);
            Scribe_Values.Look(ref disableMarriageProposal, "disableMarriageProposal", true);
            Scribe_Values.Look(ref disableBreakup, "disableBreakup", true);
            Scribe_Values.Look(ref disableRomanceAttempt, "disableRomanceAttempt", true);
            Scribe_Values.Look(ref disableSparkJailbreak, "disableSparkJailbreak", true);
            Scribe_Values.Look(ref disableBabyPlay, "disableBabyPlay", true);
            Scribe_Values.Look(ref disableSanguophageChat, "disableSanguophageChat", true);
            Scribe_Values.Look(ref disableSparkSlaveRebellion, "disableSparkSlaveRebellion", true);
            Scribe_Values.Look(ref disableAllRandomInteractions, "disableAllRandomInteractions", true);
            Scribe_Values.Look(ref enableDebugLogging, "enableDebugLogging", false);
        }
    }

    public class DisableSocialInteractionsMod : Mod
    {
        private DisableSocialInteractionsSettings settings;

        /// <summary>
        /// The order matters: GetSettings first loads the saved values, and only then is that
        /// object published. Instance therefore returns the player's settings and not an object the
        /// getter created itself.
        /// </summary>
        public DisableSocialInteractionsMod(ModContentPack content) : base(content)
        {
            settings = GetSettings<DisableSocialInteractionsSettings>();
            DisableSocialInteractionsSettings.SetInstance(settings);
        }

        /// <summary>
        /// Publishes the same object again after saving, so Instance keeps pointing at the object
        /// this window edits.
        /// </summary>
        public override void WriteSettings()
        {
            base.WriteSettings();
            DisableSocialInteractionsSettings.SetInstance(settings);
        }

        /// <summary>
        /// Each checkbox is bound by ref to a settings field, so a click changes what the patches
        /// read at once, before anything is written to disk.
        /// </summary>
        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);

            listing.Label("DisableSocialInteractions.SettingsTitle".Translate());
            listing.GapLine();

            // 全局选项
            listing.CheckboxLabeled("DisableSocialInteractions.DisableAllRandomInteractions".Translate(), 
                ref settings.disableAllRandomInteractions, 
                "DisableSocialInteractions.DisableAllRandomInteractionsDesc".Translate()); 
            
            listing.GapLine();
            
            // 基础社交互动组
            listing.CheckboxLabeled("DisableSocialInteractions.DisableChitchat".Translate(), ref settings.disableChitchat);
            listing.CheckboxLabeled("DisableSocialInteractions.DisableDeepTalk".Translate(), ref settings.disableDeepTalk);
            listing.CheckboxLabeled("DisableSocialInteractions.DisableInsult".Translate(), ref settings.disableInsult);
            listing.CheckboxLabeled("DisableSocialInteractions.DisableKindWords".Translate(), ref settings.disableKindWords);
            listing.CheckboxLabeled("DisableSocialInteractions.DisableSlight".Translate(), ref settings.disableSlight);
            
            // 求爱关系组
            listing.CheckboxLabeled("DisableSocialInteractions.DisableMarriageProposal".Translate(), ref settings.disableMarriageProposal);
            listing.CheckboxLabeled("DisableSocialInteractions.DisableBreakup".Translate(), ref settings.disableBreakup);
            listing.CheckboxLabeled("DisableSocialInteractions.DisableRomanceAttempt".Translate(), ref settings.disableRomanceAttempt);
            listing.CheckboxLabeled("DisableSocialInteractions.DisableSparkJailbreak".Translate(), ref settings.disableSparkJailbreak);
            
            // 生物科技DLC组
            if (ModsConfig.BiotechActive)
            {
                // The DLC switches are hidden while their DLC is inactive, and
                // IsInteractionDisabled ignores them in that case too.
                listing.GapLine();
                listing.Label("DisableSocialInteractions.BiotechInteractions".Translate());
                listing.CheckboxLabeled("DisableSocialInteractions.DisableBabyPlay".Translate(), ref settings.disableBabyPlay);
                listing.CheckboxLabeled("DisableSocialInteractions.DisableSanguophageChat".Translate(), ref settings.disableSanguophageChat);
            }
            
            // 意识形态DLC组
            if (ModsConfig.IdeologyActive)
            {
                listing.GapLine();
                listing.Label("DisableSocialInteractions.IdeologyInteractions".Translate());
                listing.CheckboxLabeled("DisableSocialInteractions.DisableSparkSlaveRebellion".Translate(), ref settings.disableSparkSlaveRebellion);
            }

            listing.GapLine();
            listing.Label("DisableSocialInteractions.DebugOptions".Translate());
            listing.CheckboxLabeled("DisableSocialInteractions.EnableDebugLogging".Translate(), 
                ref settings.enableDebugLogging); 

            // Recomputed every time the window is drawn. The list leaves out inactive DLC entries
            // and ignores disableAllRandomInteractions, so this count can be lower than the number
            // of stored switches that are on.
            int disabledCount = settings.GetDisabledInteractions().Count;
            listing.Label("DisableSocialInteractions.CurrentDisabledCount".Translate(disabledCount));
            
            // ButtonText returns true only on the frame of the click. The reset restores the field
            // initializer values in memory, and they are saved only when settings are next
            // written.
            if (listing.ButtonText("DisableSocialInteractions.ResetToDefaults".Translate()))
            {
                settings.disableChitchat = true;
                settings.disableDeepTalk = true;
                settings.disableInsult = true;
                settings.disableKindWords = true;
                settings.disableSlight = true;
                settings.disableMarriageProposal = true;
                settings.disableBreakup = true;
                settings.disableRomanceAttempt = true;
                settings.disableSparkJailbreak = true;
                settings.disableBabyPlay = true;
                settings.disableSanguophageChat = true;
                settings.disableSparkSlaveRebellion = true;
                settings.disableAllRandomInteractions = true;
                settings.enableDebugLogging = false;
            }

            listing.End();
        }

        /// <summary>
        /// The translated name labels this mod's entry in the game's mod settings list.
        /// </summary>
        public override string SettingsCategory()
        {
            return "DisableSocialInteractions.ModName".Translate();
        }
    }
}
