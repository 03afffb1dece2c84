/*
 * Runs after the inventory grid builds an item tooltip. It records the tooltip, the item and
 * whether the grid shows the local player's inventory in KitHoverTracker. For repair kits it also
 * appends one localized hint line to the tooltip text.
 */
using HarmonyLib;
using RepairKits.Kits;
using RepairKits.Localization;
using System;

namespace RepairKits.Repair
{
    // 바닐라 CreateItemTooltip 실행 후(Postfix) 오버 중인 아이템을 기록하고,
    // 키트 툴팁에는 열기 방법 안내 문구 한 줄을 덧붙인다.
    [HarmonyPatch(typeof(InventoryGrid), "CreateItemTooltip")]
    internal static class KitTooltipHintPatch
    {
        private static void Postfix(InventoryGrid __instance, ItemDrop.ItemData item, UITooltip tooltip)
        {
            try
            {
                // Ownership is decided by comparing inventory references, so container and other
                // grids are recorded as not the player's.
                bool isPlayerInventoryItem = __instance != null
                    && Player.m_localPlayer != null
                    && __instance.GetInventory() == Player.m_localPlayer.GetInventory();
                KitHoverTracker.Record(tooltip, item, isPlayerInventoryItem);

                if (item?.m_dropPrefab != null && KitItems.IsKit(item.m_dropPrefab.name, out _))
                {
                    // Appended after vanilla has filled m_text, so the hint becomes the last line
                    // of the tooltip.
                    tooltip.m_text += "\n" + RepairKitsLocalization.Get("telvivel_repairkit_open_hint");
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RepairKits] 키트 툴팁 안내 추가 중 오류: {ex}");
            }
        }
    }
}
