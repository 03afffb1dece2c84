/*
 * Remembers, for each tooltip the inventory grid builds, which item it describes and whether the
 * grid was the local player's inventory. KitTooltipHintPatch fills the map through Record. Lookups
 * read the currently shown tooltip from UITooltip's private static m_current by reflection and
 * return that tooltip's entry. The reflection getter is built on the first lookup and only once.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RepairKits.Repair
{
    // 툴팁별로 마우스 오버 중인 아이템과 플레이어 인벤토리 여부를 기록해 두고,
    // 현재 표시 중인 툴팁(UITooltip.m_current)으로 오버 중인 아이템을 찾는다.
    internal static class KitHoverTracker
    {
        private readonly struct Entry
        {
            public readonly ItemDrop.ItemData Item;
            public readonly bool IsPlayerInventory;
            public Entry(ItemDrop.ItemData item, bool isPlayerInventory)
            {
                Item = item; IsPlayerInventory = isPlayerInventory;
            }
        }

        /// <summary>
        /// Keyed by tooltip object. A new Record for the same tooltip overwrites the old entry, so
        /// the entry reflects the latest CreateItemTooltip call for that tooltip.
        /// </summary>
        private static readonly Dictionary<UITooltip, Entry> s_tooltipItem = new Dictionary<UITooltip, Entry>();

        // UITooltip.m_current 는 바닐라 비공개 정적 필드라 리플렉션으로 접근한다.
        private static Func<UITooltip> s_getCurrent;
        /// <summary>
        /// Set before the build attempt, so a failed reflection setup is not retried; lookups then
        /// simply return false.
        /// </summary>
        private static bool s_getCurrentBuilt;

        public static ItemDrop.ItemData GetHoveredItem()
        {
            return TryGetHoveredEntry(out Entry entry) ? entry.Item : null;
        }

        // 플레이어 인벤토리 그리드를 거친 경우에만 true 를 반환한다.
        public static bool TryGetHoveredPlayerInventoryItem(out ItemDrop.ItemData item)
        {
            // An entry recorded with a null item is rejected here as well, so a true result always
            // carries an item.
            if (TryGetHoveredEntry(out Entry entry) && entry.IsPlayerInventory && entry.Item != null)
            {
                item = entry.Item;
                return true;
            }
            item = null;
            return false;
        }

        private static bool TryGetHoveredEntry(out Entry entry)
        {
            entry = default;
            EnsureGetCurrentBuilt();
            if (s_getCurrent == null)
            {
                return false;
            }
            UITooltip current;
            try
            {
                current = s_getCurrent();
            }
            catch
            {
                // An exception while reading the field counts as nothing hovered.
                return false;
            }
            // A current tooltip with no recorded entry also yields false.
            return current != null && s_tooltipItem.TryGetValue(current, out entry);
        }

        public static void Record(UITooltip tooltip, ItemDrop.ItemData item, bool isPlayerInventory)
        {
            if (tooltip != null)
            {
                s_tooltipItem[tooltip] = new Entry(item, isPlayerInventory);
            }
        }

        private static void EnsureGetCurrentBuilt()
        {
            if (s_getCurrentBuilt)
            {
                return;
            }
            s_getCurrentBuilt = true;
            try
            {
                FieldInfo field = AccessTools.Field(typeof(UITooltip), "m_current");
                // GetValue(null) reads the static field. The lambda captures the FieldInfo, so
                // later calls skip the name lookup.
                s_getCurrent = () => (UITooltip)field.GetValue(null);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RepairKits] UITooltip.m_current 리플렉션 접근 실패: {ex}");
                s_getCurrent = null;
            }
        }
    }
}
