/*
 * Hooks the game's social interaction code with Harmony once at startup and makes each hook read
 * the shared settings object. Two hooks act on single interactions through every InteractionWorker
 * type: Interacted is skipped and RandomSelectionWeight is forced to zero for disabled defNames.
 * Three hooks act on the pawn's interaction tracker. TryInteractWith refuses a disabled def, while
 * TryInteractRandomly and the tracker tick stop when every listed interaction is disabled, and
 * TryInteractRandomly also stops when the global random switch is on. When one of the prefixes
 * hits an exception it logs a warning and lets the original run, and the postfix leaves the
 * original weight.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;
using System.Linq;
using System;

namespace DisableSocialInteractions
{
    /// <summary>
    /// This attribute makes the game run the static constructor once during startup, so the patches
    /// are applied without any explicit call.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class HarmonyPatches
    {
        /// <summary>
        /// Set only after every patch step in ApplyPatches has completed; if one throws, it stays
        /// false.
        /// </summary>
        private static bool patchesApplied = false;
        
        static HarmonyPatches()
        {
            try
            {
                var harmony = new Harmony("com.DisableSocialInteractions");
                ApplyPatches(harmony);
                // ApplyPatches catches and logs its own errors and does not rethrow, so this
                // message appears even when patching failed.
                Log.Message("DisableSocialInteractions.ModName".Translate() + " - Harmony patches applied");
            }
            catch (Exception ex)
            {
                Log.Error("DisableSocialInteractions.LogInitializeFail".Translate() + ": " + ex.ToString());
            }
        }

        private static void ApplyPatches(Harmony harmony)
        {
            // Stops a second call from patching the same methods twice.
            if (patchesApplied) return;

            try
            {
                // 补丁 1: InteractionWorker.Interacted - 阻止交互执行，保留关系变化
                // A worker that overrides Interacted or RandomSelectionWeight does not run the base
                // method, so each override, in the game or another mod, is patched as well.
                var workerTypes = AccessTools.AllTypes()
                    .Where(type => typeof(InteractionWorker).IsAssignableFrom(type)).ToList();
                // The prefix is looked up by name. If it were renamed, GetMethod would return null
                // and the loop would patch nothing.
                var interactedPrefix = typeof(Patch_Interacted).GetMethod("Prefix");
                // With DeclaredOnly, GetMethod returns null for types that only inherit
                // Interacted, and those types are skipped. InteractionWorker itself is in the list
                // because IsAssignableFrom is true for a type and itself, so the base method is
                // patched too.
                foreach (var interactedMethod in workerTypes
                    .Select(type => type.GetMethod("Interacted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)))
                {
                    if (interactedMethod != null && interactedPrefix != null)
                    {
                        harmony.Patch(
                            original: interactedMethod,
                            prefix: new HarmonyMethod(interactedPrefix)
                        );
                    }
                }

                // 补丁 2: InteractionWorker.RandomSelectionWeight - 设置权重为0，阻止被选中
                var randomSelectionPostfix = typeof(Patch_RandomSelectionWeight).GetMethod("Postfix");
                // Walks the same types as above, so every declared override of the weight gets the
                // postfix, which runs after that override's own calculation.
                foreach (var randomSelectionMethod in workerTypes
                    .Select(type => type.GetMethod("RandomSelectionWeight", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)))
                {
                    if (randomSelectionMethod != null && randomSelectionPostfix != null)
                    {
                        harmony.Patch(
                            original: randomSelectionMethod,
                            postfix: new HarmonyMethod(randomSelectionPostfix)
                        );
                    }
                }

                // 补丁 3: Pawn_InteractionsTracker.TryInteractRandomly - 禁止随机互动
                var tryInteractRandomlyMethod = typeof(Pawn_InteractionsTracker).GetMethod("TryInteractRandomly");
                // These lookups call GetMethod without binding flags, so they find only public
                // methods; a method that is not found is left unpatched without any log entry.
                var tryInteractRandomlyPrefix = typeof(Patch_TryInteractRandomly).GetMethod("Prefix");
                if (tryInteractRandomlyMethod != null && tryInteractRandomlyPrefix != null)
                {
                    harmony.Patch(
                        original: tryInteractRandomlyMethod,
                        prefix: new HarmonyMethod(tryInteractRandomlyPrefix)
                    );
                }

                // 补丁 4: Pawn_InteractionsTracker.TryInteractWith - 阻止特定互动启动
                var tryInteractWithMethod = typeof(Pawn_InteractionsTracker).GetMethod("TryInteractWith");
                var tryInteractWithPrefix = typeof(Patch_TryInteractWith).GetMethod("Prefix");
                if (tryInteractWithMethod != null && tryInteractWithPrefix != null)
                {
                    harmony.Patch(
                        original: tryInteractWithMethod,
                        prefix: new HarmonyMethod(tryInteractWithPrefix)
                    );
                }

                // 补丁 5: Pawn_InteractionsTracker.InteractionsTrackerTickInterval
                var tickIntervalMethod = typeof(Pawn_InteractionsTracker).GetMethod("InteractionsTrackerTickInterval");
                var tickIntervalPrefix = typeof(Patch_InteractionsTrackerTickInterval).GetMethod("Prefix");
                if (tickIntervalMethod != null && tickIntervalPrefix != null)
                {
                    harmony.Patch(
                        original: tickIntervalMethod,
                        prefix: new HarmonyMethod(tickIntervalPrefix)
                    );
                }

                patchesApplied = true;
                // The appended value is always True, because the Instance getter creates a default
                // object and never returns null.
                Log.Message("DisableSocialInteractions.LogPatchSuccess".Translate() + " " + (DisableSocialInteractionsSettings.Instance != null));
            }
            catch (Exception ex)
            {
                Log.Error("DisableSocialInteractions.LogPatchFail".Translate() + ": " + ex.ToString());
            }
        }

        /// <summary>
        /// Wraps the settings lookup so that every hook gets false, meaning allow, for a null def
        /// or any exception, and no error escapes into game code.
        /// </summary>
        public static bool IsInteractionDisabledSafe(InteractionDef interactionDef)
        {
            try
            {
                var settings = DisableSocialInteractionsSettings.Instance;
                if (settings == null || interactionDef == null) return false;
                
                return settings.IsInteractionDisabled(interactionDef.defName);
            }
            catch
            {
                return false;
            }
        }
    }

    public static class Patch_Interacted
    {
        /// <summary>
        /// Harmony fills __instance with the worker, and fills initiator and recipient by matching
        /// the patched method's parameter names. Returning false skips Interacted itself, so
        /// nothing in that method runs. A null pawn or a worker without a def lets the original
        /// run.
        /// </summary>
        public static bool Prefix(InteractionWorker __instance, Pawn initiator, Pawn recipient)
        {
            try
            {
                if (__instance?.interaction != null && initiator != null && recipient != null)
                {
                    if (HarmonyPatches.IsInteractionDisabledSafe(__instance.interaction))
                    {
                        var settings = DisableSocialInteractionsSettings.Instance;
                        if (settings?.enableDebugLogging ?? false)
                        {
                            Log.Message("DisableSocialInteractions.LogBlockedInteraction".Translate(initiator.LabelShort, recipient.LabelShort, __instance.interaction.defName));
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("[禁用社交互动] Interacted补丁异常: " + ex.Message);
            }
            return true;
        }
    }

    public static class Patch_RandomSelectionWeight
    {
        /// <summary>
        /// As a postfix this runs after the original has computed its weight. Setting __result to 0
        /// keeps a weighted random pick from choosing the def. If an exception is thrown, the
        /// original weight stays in place.
        /// </summary>
        public static void Postfix(ref float __result, InteractionWorker __instance)
        {
            try
            {
                if (__instance?.interaction == null) return;
                
                if (HarmonyPatches.IsInteractionDisabledSafe(__instance.interaction))
                {
                    var settings = DisableSocialInteractionsSettings.Instance;
                    if (settings?.enableDebugLogging ?? false)
                    {
                        Log.Message("DisableSocialInteractions.LogSetWeightZero".Translate(__instance.interaction.defName));
                    }
                    __result = 0f;
                }
            }
            catch
            {
                // 忽略异常
            }
        }
    }

    public static class Patch_TryInteractRandomly
    {
        /// <summary>
        /// ___pawn is Harmony's injection of the tracker's private pawn field. Setting __result to
        /// false and returning false skips the original and tells the caller that no interaction
        /// happened.
        /// </summary>
        public static bool Prefix(ref bool __result, Pawn ___pawn)
        {
            try
            {
                var settings = DisableSocialInteractionsSettings.Instance;
                if (settings == null || ___pawn == null) return true;
                
                // This switch is true by default, so no pawn starts random interactions, whatever
                // the per-type switches say.
                if (settings.disableAllRandomInteractions)
                {
                    if (settings.enableDebugLogging)
                    {
                        Log.Message("DisableSocialInteractions.LogDisableAllRandom".Translate(___pawn.LabelShort));
                    }
                    __result = false;
                    return false;
                }
                
                var disabled = settings.GetDisabledInteractions();
                // Nine is the number of base names GetDisabledInteractions can return, plus 2 for
                // Biotech and 1 for Ideology, following the same DLC conditions. Example: with
                // only Ideology active the total is 10, so all nine base switches and the Ideology
                // switch must be on before this blocks.
                int totalDefs = 9;
                try 
                {
                    if (ModsConfig.BiotechActive) totalDefs += 2;
                    if (ModsConfig.IdeologyActive) totalDefs += 1;
                }
                catch { }
                
                // Both counts use the same DLC flags, so the list can reach the total but cannot
                // exceed it, and equality is what triggers the block.
                if (disabled.Count >= totalDefs)
                {
                    if (settings.enableDebugLogging)
                    {
                        Log.Message("DisableSocialInteractions.LogAllInteractionsDisabled".Translate(___pawn.LabelShort, disabled.Count, totalDefs));
                    }
                    __result = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("[禁用社交互动] TryInteractRandomly补丁异常: " + ex.Message);
                return true;
            }
            return true;
        }
    }

    public static class Patch_TryInteractWith
    {
        /// <summary>
        /// intDef is injected by parameter name. Setting __result to false and returning false
        /// makes the call report failure without starting the interaction.
        /// </summary>
        public static bool Prefix(InteractionDef intDef, ref bool __result)
        {
            try
            {
                if (intDef == null) return true;
                
                if (HarmonyPatches.IsInteractionDisabledSafe(intDef))
                {
                    var settings = DisableSocialInteractionsSettings.Instance;
                    if (settings?.enableDebugLogging ?? false)
                    {
                        // This prefix does not take the pawns, so fixed text fills the initiator
                        // and recipient slots of the log message.
                        Log.Message("DisableSocialInteractions.LogBlockedInteraction".Translate("->", "unknown target", intDef.defName));
                    }
                    __result = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("[禁用社交互动] TryInteractWith补丁异常: " + ex.Message);
            }
            return true;
        }
    }

    public static class Patch_InteractionsTrackerTickInterval
    {
        /// <summary>
        /// Returning false skips the whole tracker tick for that pawn while every listed
        /// interaction is disabled. Unlike the random-interaction prefix, this one ignores
        /// disableAllRandomInteractions and sets no result.
        /// </summary>
        public static bool Prefix(Pawn_InteractionsTracker __instance, Pawn ___pawn)
        {
            try
            {
                var settings = DisableSocialInteractionsSettings.Instance;
                if (settings == null || ___pawn == null || __instance == null) 
                    return true;
                
                // 检查是否有任何活动的 InteractionDef
                var disabled = settings.GetDisabledInteractions();
                // This is the same total as in Patch_TryInteractRandomly. Both must change
                // together if an interaction is added to the settings.
                int totalDefs = 9;
                try 
                {
                    if (ModsConfig.BiotechActive) totalDefs += 2;
                    if (ModsConfig.IdeologyActive) totalDefs += 1;
                }
                catch { }
                
                // 如果所有定义都被禁用，阻止 tick 方法
                if (disabled.Count >= totalDefs)
                {
                    if (settings.enableDebugLogging)
                    {
                        Log.Message("DisableSocialInteractions.LogSkipTick".Translate(___pawn.LabelShort));
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("[禁用社交互动] InteractionsTrackerTickInterval补丁异常: " + ex.Message);
                return true;
            }
            return true;
        }
    }
}
