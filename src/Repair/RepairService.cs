/*
 * Holds the durability arithmetic for kit repairs: damage and depletion tests with a 0.01
 * tolerance, a repair step that moves durability from kit to target, and removal of a spent kit
 * from an inventory.
 */
using RepairKits.Kits;
using UnityEngine;

namespace RepairKits.Repair
{
    internal static class RepairService
    {
        /// <summary>
        /// Example: an item at 99.995 of 100 is not below 99.99, so it does not count as damaged. A
        /// kit at 0.005 counts as depleted.
        /// </summary>
        public const float Epsilon = 0.01f;

        public static bool IsDamaged(ItemDrop.ItemData item)
        {
            return item?.m_shared != null
                && item.m_shared.m_useDurability
                && item.m_durability < item.GetMaxDurability() - Epsilon;
        }

        public static bool IsKitDepleted(ItemDrop.ItemData kit)
        {
            return kit == null || kit.m_durability <= Epsilon;
        }

        // 실제 회복량을 반환한다. 총 회복량 = target(최대 - 현재) 와 kit(현재) 중 작은 값.
        // m_durability 에 직접 반영하므로 m_maxDurability/MaxQuality 등 원본 데이터는 변경하지 않는다.
        public static float Repair(ItemDrop.ItemData target, ItemDrop.ItemData kit)
        {
            if (target?.m_shared == null || kit == null)
            {
                return 0f;
            }

            float missing = target.GetMaxDurability() - target.m_durability;
            if (missing <= Epsilon)
            {
                return 0f;
            }

            float available = Mathf.Max(0f, kit.m_durability);
            if (available <= Epsilon)
            {
                return 0f;
            }

            // Example: target max 200 at 150 with the kit at 30 gives missing 50 and restored 30,
            // so the target ends at 180 and the kit at 0. With the kit at 80, the target reaches
            // 200 and the kit keeps 30.
            float restored = Mathf.Min(missing, available);
            target.m_durability = Mathf.Min(target.GetMaxDurability(), target.m_durability + restored);
            kit.m_durability = Mathf.Max(0f, kit.m_durability - restored);
            return restored;
        }

        /// <summary>
        /// Removes the kit only once Repair has left it at 0.01 or less; a kit above that stays in
        /// the inventory.
        /// </summary>
        public static void RemoveIfDepleted(Inventory inventory, ItemDrop.ItemData kit)
        {
            if (inventory != null && IsKitDepleted(kit))
            {
                inventory.RemoveItem(kit);
            }
        }
    }
}
