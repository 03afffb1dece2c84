/*
 * Takes every method Harmony has patched and keeps those whose owners include this plug-in's GUID.
 * Each kept method is logged with all of its prefixes and postfixes, including other owners'
 * patches, so this plug-in's place in the chain shows. An exception while reading one method is
 * caught and logged, and the loop goes on to the next.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RepairKits.Diagnostics
{
    // 이 플러그인(Plugin.ModGuid)이 패치한 메서드마다 Prefix/Postfix 를 실행 순서대로 소유자·우선순위와 함께 기록한다.
    internal static class PatchOrderDump
    {
        public static void LogAll()
        {
            foreach (MethodBase method in Harmony.GetAllPatchedMethods().ToList())
            {
                try
                {
                    Patches info = Harmony.GetPatchInfo(method);
                    if (info == null || !info.Owners.Contains(Plugin.ModGuid))
                    {
                        continue;
                    }
                    Plugin.Log.LogInfo($"[RepairKits:패치순서] {method.DeclaringType?.Name}.{method.Name}");
                    LogPatches("Prefix", info.Prefixes);
                    LogPatches("Postfix", info.Postfixes);
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError($"[RepairKits:패치순서] {method.DeclaringType?.Name}.{method.Name} 기록 중 오류: {ex}");
                }
            }
        }

        /// <summary>
        /// Patch compares as Harmony orders it: higher priority first, then the order applied.
        /// </summary>
        private static void LogPatches(string kind, IEnumerable<Patch> patches)
        {
            int order = 0;
            // Numbering starts at 1. For example, prefixes with priorities 600 and 400 are listed
            // as 1 and 2.
            foreach (Patch patch in patches.OrderBy(p => p))
            {
                order++;
                Plugin.Log.LogInfo($"[RepairKits:패치순서]   {kind} {order}. {patch.PatchMethod.DeclaringType?.FullName}.{patch.PatchMethod.Name} 소유자={patch.owner} 우선순위={patch.priority}");
            }
        }
    }
}
