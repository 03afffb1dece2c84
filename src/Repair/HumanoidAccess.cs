/*
 * Gives the durability patches access to a Humanoid's four armor slot fields and its
 * GetCurrentBlocker method. The Harmony reflection helpers are built once in static initializers.
 * When a field or method cannot be bound, its accessor stays null, the failure is logged once, and
 * the matching getter returns null, which the callers treat as an empty slot.
 */
using HarmonyLib;
using System;
using System.Reflection;

namespace RepairKits.Repair
{
    // 방어구 슬롯(chest/leg/helmet/shoulder) 및 현재 막기 장비 접근자.
    // 리플렉션 접근자는 한 번만 만들어 캐시한다.
    internal static class HumanoidAccess
    {
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> s_chestItem = BuildFieldRef("m_chestItem");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> s_legItem = BuildFieldRef("m_legItem");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> s_helmetItem = BuildFieldRef("m_helmetItem");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> s_shoulderItem = BuildFieldRef("m_shoulderItem");
        private static readonly Func<Humanoid, ItemDrop.ItemData> s_getCurrentBlocker = BuildGetCurrentBlocker();

        /// <summary>
        /// The null checks stop a failed binding from becoming a NullReferenceException on every
        /// call.
        /// </summary>
        public static ItemDrop.ItemData GetChestItem(Humanoid h) => s_chestItem == null ? null : s_chestItem(h);
        public static ItemDrop.ItemData GetLegItem(Humanoid h) => s_legItem == null ? null : s_legItem(h);
        public static ItemDrop.ItemData GetHelmetItem(Humanoid h) => s_helmetItem == null ? null : s_helmetItem(h);
        public static ItemDrop.ItemData GetShoulderItem(Humanoid h) => s_shoulderItem == null ? null : s_shoulderItem(h);
        public static ItemDrop.ItemData GetCurrentBlocker(Humanoid h) => s_getCurrentBlocker == null ? null : s_getCurrentBlocker(h);

        /// <summary>
        /// FieldRefAccess yields a by-reference delegate, so each read goes straight to the private
        /// field without a per-call reflection lookup.
        /// </summary>
        private static AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> BuildFieldRef(string fieldName)
        {
            try
            {
                return AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>(fieldName);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RepairKits] Humanoid.{fieldName} 리플렉션 접근 실패: {ex}");
                return null;
            }
        }

        private static Func<Humanoid, ItemDrop.ItemData> BuildGetCurrentBlocker()
        {
            try
            {
                // Bound as an open-instance delegate that takes the Humanoid as its first
                // argument. A method that is not found gives null instead of an exception.
                MethodInfo method = AccessTools.Method(typeof(Humanoid), nameof(Humanoid.GetCurrentBlocker));
                return method == null ? null : AccessTools.MethodDelegate<Func<Humanoid, ItemDrop.ItemData>>(method);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RepairKits] Humanoid.GetCurrentBlocker 리플렉션 접근 실패: {ex}");
                return null;
            }
        }
    }
}
