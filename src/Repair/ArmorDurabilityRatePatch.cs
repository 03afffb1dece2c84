/*
 * Rescales armor wear. A Harmony prefix snapshots the durability of the chest, leg, helmet and
 * shoulder slots before Player.DamageArmorDurability runs. The postfix then compares each slot and
 * multiplies only the amount actually lost by the configured ArmorDurabilityRate. The snapshot
 * passes from prefix to postfix through Harmony's __state array, indexed in the same slot order in
 * both.
 */
using HarmonyLib;
using RepairKits.Config;
using RepairKits.Diagnostics;
using RepairKits.Util;
using System;
using UnityEngine;

namespace RepairKits.Repair
{
    // Player.DamageArmorDurability 전후로 전 슬롯(chest/leg/helmet/shoulder)의 내구도를 비교해,
    // 줄어든 슬롯만 감소량에 설정 배율을 적용하고 로그로 남긴다.
    [HarmonyPatch(typeof(Player), "DamageArmorDurability")]
    internal static class ArmorDurabilityRatePatch
    {
        /// <summary>
        /// -1 marks an empty slot so that RescaleLoss skips it. If the prefix throws, the null
        /// state makes the postfix do nothing.
        /// </summary>
        private static void Prefix(Player __instance, out float[] __state)
        {
            try
            {
                __state = new[]
                {
                    HumanoidAccess.GetChestItem(__instance)?.m_durability ?? -1f,
                    HumanoidAccess.GetLegItem(__instance)?.m_durability ?? -1f,
                    HumanoidAccess.GetHelmetItem(__instance)?.m_durability ?? -1f,
                    HumanoidAccess.GetShoulderItem(__instance)?.m_durability ?? -1f
                };
            }
            catch (Exception ex)
            {
                ErrorThrottle.Log("방어구 내구도 배율 Prefix 오류", ex);
                // A null state tells Postfix to leave the vanilla result untouched.
                __state = null;
            }
        }

        private static void Postfix(Player __instance, float[] __state)
        {
            bool any = false;
            if (__state == null)
            {
                return;
            }
            try
            {
                float rate = RepairKitsConfig.ArmorDurabilityRate.Value;
                any |= RescaleLoss(HumanoidAccess.GetChestItem(__instance), __state[0], rate);
                any |= RescaleLoss(HumanoidAccess.GetLegItem(__instance), __state[1], rate);
                any |= RescaleLoss(HumanoidAccess.GetHelmetItem(__instance), __state[2], rate);
                any |= RescaleLoss(HumanoidAccess.GetShoulderItem(__instance), __state[3], rate);
                // When no slot lost durability, the call is still recorded as a no-loss event for
                // the debug log.
                if (!any)
                {
                    DurabilityDebugLog.LogNoLoss("방어구");
                }
            }
            catch (Exception ex)
            {
                ErrorThrottle.Log("방어구 내구도 배율 Postfix 오류", ex);
            }
        }

        private static bool RescaleLoss(ItemDrop.ItemData item, float before, float rate)
        {
            // A slot that was empty at snapshot time (before = -1) or is empty now is skipped.
            if (item == null || before < 0f)
            {
                return false;
            }
            // Example: before 100, after vanilla 96, rate 0.5 gives delta 4 and scaled 2, so
            // durability is set to 98. A rate above 1 increases wear, and the result is clamped at
            // 0.
            float delta = before - item.m_durability;
            if (delta <= 0f)
            {
                return false;
            }
            float scaled = delta * rate;
            // The new value is computed from the snapshot, not the current value, so vanilla's own
            // loss is replaced rather than added to.
            item.m_durability = Mathf.Max(0f, before - scaled);
            DurabilityDebugLog.Log("방어구", ItemLabel(item), delta, scaled, rate, before, item.m_durability);
            return true;
        }

        private static string ItemLabel(ItemDrop.ItemData item)
        {
            string raw = item.m_shared?.m_name;
            if (string.IsNullOrEmpty(raw)) return "?";
            // Uses the localized name when the localization instance exists, otherwise the raw
            // name token.
            return global::Localization.instance != null ? global::Localization.instance.Localize(raw) : raw;
        }
    }
}
