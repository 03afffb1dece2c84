/*
 * Applies the configured ShieldDurabilityRate to wear from blocking. The prefix records the
 * current blocker's durability before Humanoid.BlockAttack. The postfix replaces any loss vanilla
 * applied with that loss times the rate. Unlike the armor patch, it logs every block that had a
 * blocker, including blocks with no loss.
 */
using HarmonyLib;
using RepairKits.Config;
using RepairKits.Diagnostics;
using RepairKits.Util;
using System;
using UnityEngine;

namespace RepairKits.Repair
{
    // Humanoid.BlockAttack 전후로 현재 막기 장비의 내구도를 비교해, 감소량에 설정 배율을 적용하고 로그로 남긴다.
    [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
    internal static class ShieldDurabilityRatePatch
    {
        private static void Prefix(Humanoid __instance, out float __state)
        {
            try
            {
                ItemDrop.ItemData shield = HumanoidAccess.GetCurrentBlocker(__instance);
                // -1 stands for no blocker or a failed read, and makes Postfix return at once.
                __state = shield != null ? shield.m_durability : -1f;
            }
            catch (Exception ex)
            {
                ErrorThrottle.Log("방패 내구도 배율 Prefix 오류", ex);
                __state = -1f;
            }
        }

        private static void Postfix(Humanoid __instance, float __state)
        {
            if (__state < 0f)
            {
                return;
            }
            try
            {
                ItemDrop.ItemData shield = HumanoidAccess.GetCurrentBlocker(__instance);
                if (shield == null)
                {
                    return;
                }
                float rate = RepairKitsConfig.ShieldDurabilityRate.Value;
                // Example: 50 before, 47 after vanilla, rate 2 gives loss 3 and scaled 6, so
                // durability becomes 44. A rate of 0 restores the full 50.
                float loss = __state - shield.m_durability;
                float scaled = 0f;
                if (loss > 0f)
                {
                    scaled = loss * rate;
                    shield.m_durability = Mathf.Max(0f, __state - scaled);
                }
                string raw = shield.m_shared?.m_name;
                string label = string.IsNullOrEmpty(raw) ? "?" : (global::Localization.instance != null ? global::Localization.instance.Localize(raw) : raw);
                // A durability gain gives negative loss, which is logged as 0 and leaves
                // durability untouched.
                DurabilityDebugLog.Log("막기", label, Mathf.Max(0f, loss), scaled, rate, __state, shield.m_durability);
            }
            catch (Exception ex)
            {
                ErrorThrottle.Log("방패 내구도 배율 Postfix 오류", ex);
            }
        }
    }
}
