/*
 * Picks the repair kit kind that fits an item, or null when none does. A forced mapping from
 * configuration, keyed by drop prefab name, wins first. Then weapons, bows, crossbows and tools
 * get WeaponRepairKit, except elemental or blood magic weapons, which get PolearmRepairKit.
 * Shields get OilJar, and the four armor slots are split between MetalToolKit and WoodToolKit by
 * scanning their crafting recipe for metal names.
 */
using RepairKits.Config;
using RepairKits.Kits;

namespace RepairKits.Repair
{
    // 100% 바닐라 공개 API 기반 분류. 우선순위 ① 강제 매핑 → ② ItemType → ③ SkillType → ④ 레시피.
    internal static class Classification
    {
        /// <summary>
        /// Matched as case-insensitive substrings of resource prefab names, so any resource whose
        /// name merely contains one of these words counts as metal.
        /// </summary>
        private static readonly string[] MetalKeywords = { "Copper", "Bronze", "Iron", "Silver", "BlackMetal", "Flametal", "Needle" };

        public static KitKind? Classify(ItemDrop.ItemData item)
        {
            // Items without shared data or a drop prefab cannot be looked up by prefab name or
            // recipe, so they get no kit.
            if (item?.m_shared == null || item.m_dropPrefab == null)
            {
                return null;
            }

            // ① 내부 프리팹 이름 강제 매핑 (분류 오류 대비)
            if (RepairKitsConfig.ParseForcedClassification().TryGetValue(item.m_dropPrefab.name, out KitKind forced))
            {
                return forced;
            }

            ItemDrop.ItemData.ItemType itemType = item.m_shared.m_itemType;
            Skills.SkillType skill = item.m_shared.m_skillType;
            bool isMagicWeapon = skill == Skills.SkillType.ElementalMagic || skill == Skills.SkillType.BloodMagic;

            // ② ItemType / ③ SkillType 기준 무기·도구
            if (itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon
                || itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || itemType == ItemDrop.ItemData.ItemType.Bow
                || itemType == ItemDrop.ItemData.ItemType.Tool
                || skill == Skills.SkillType.Bows
                || skill == Skills.SkillType.Crossbows)
            {
                // The magic check only matters inside this branch. For example, a weapon using
                // ElementalMagic typed as two-handed gets PolearmRepairKit.
                return isMagicWeapon ? KitKind.PolearmRepairKit : KitKind.WeaponRepairKit;
            }

            if (itemType == ItemDrop.ItemData.ItemType.Shield)
            {
                return KitKind.OilJar;
            }

            // ④ 방어구 — 레시피에 금속 재료가 있는지로 구분
            if (itemType == ItemDrop.ItemData.ItemType.Helmet
                || itemType == ItemDrop.ItemData.ItemType.Chest
                || itemType == ItemDrop.ItemData.ItemType.Legs
                || itemType == ItemDrop.ItemData.ItemType.Shoulder)
            {
                // Example: a helmet whose recipe has a resource named with "Bronze" gets
                // MetalToolKit. Armor with no metal resource, or with no recipe at all, gets
                // WoodToolKit.
                return RecipeContainsMetal(item) ? KitKind.MetalToolKit : KitKind.WoodToolKit;
            }

            // Any other item type gets no kit.
            return null;
        }

        private static bool RecipeContainsMetal(ItemDrop.ItemData item)
        {
            try
            {
                // A missing ObjectDB or a missing recipe falls through to false, so such armor is
                // treated as non-metal.
                Recipe recipe = ObjectDB.instance?.GetRecipe(item);
                if (recipe?.m_resources == null)
                {
                    return false;
                }
                foreach (Piece.Requirement req in recipe.m_resources)
                {
                    string resName = req?.m_resItem?.gameObject?.name;
                    if (string.IsNullOrEmpty(resName))
                    {
                        continue;
                    }
                    foreach (string keyword in MetalKeywords)
                    {
                        if (resName.IndexOf(keyword, System.StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged as warnings and also end in false (non-metal).
                Plugin.Log.LogWarning($"[RepairKits] 레시피 금속 여부 확인 중 오류({item?.m_shared?.m_name}): {ex}");
            }
            return false;
        }
    }
}
