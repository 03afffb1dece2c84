/*
 * Writes one line for each durability change, or for a hit that caused none, but only while
 * EnableDiagnosticLogs is on. The flag is read on every call, so a changed value applies at once,
 * and RepairKitsConfig.Init must have run first.
 */
using RepairKits.Config;

namespace RepairKits.Diagnostics
{
    // 내구도 배율 패치의 진단 로그. EnableDiagnosticLogs 가 켜져 있을 때만 남긴다.
    internal static class DurabilityDebugLog
    {
        public static void Log(string category, string itemLabel, float loss, float scaled, float rate, float before, float after)
        {
            if (!RepairKitsConfig.EnableDiagnosticLogs.Value)
            {
                return;
            }
            Plugin.Log.LogInfo($"[RepairKits:내구도] {category} {itemLabel} 감소={loss:F2} 배율={rate:F2} 적용감소={scaled:F2} 내구도 {before:F2}→{after:F2}");
        }

        public static void LogNoLoss(string category)
        {
            if (!RepairKitsConfig.EnableDiagnosticLogs.Value)
            {
                return;
            }
            Plugin.Log.LogInfo($"[RepairKits:내구도] {category} 감소 없음");
        }
    }
}
