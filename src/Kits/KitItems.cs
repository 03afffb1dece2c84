using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Linq;

namespace RepairKits.Kits
{
    // 다섯 가지 수리 키트 아이템. 바닐라 아이템을 복제해 Jotunn 으로 등록한다.
    internal static class KitItems
    {
        /// <summary>
        /// MaxDurability is the repair pool: a kit restores that much durability in all before it is
        /// used up.
        /// </summary>
        public static readonly KitDefinition[] All =
        {
            new KitDefinition(KitKind.WeaponRepairKit, "Iron", 600f, new RequirementConfig("Iron", 2), new RequirementConfig("Wood", 2)),
            new KitDefinition(KitKind.PolearmRepairKit, "Iron", 600f, new RequirementConfig("Iron", 2), new RequirementConfig("Wood", 4)),
            new KitDefinition(KitKind.OilJar, "Resin", 400f, new RequirementConfig("Resin", 5), new RequirementConfig("Wood", 1)),
            new KitDefinition(KitKind.MetalToolKit, "Iron", 800f, new RequirementConfig("Iron", 4), new RequirementConfig("LeatherScraps", 2)),
            new KitDefinition(KitKind.WoodToolKit, "Wood", 600f, new RequirementConfig("Wood", 6), new RequirementConfig("Resin", 2))
        };

        private static bool s_registered;

        // OnVanillaPrefabsAvailable 에서 호출. 키트마다 따로 try 해 하나가 실패해도 나머지는 등록된다.
        public static void RegisterAll()
        {
            if (s_registered)
            {
                return;
            }
            s_registered = true;

            foreach (KitDefinition def in All)
            {
                try
                {
                    Register(def);
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError($"[RepairKits] 키트 등록 실패: {def.PrefabId}\n{ex}");
                }
            }
            Plugin.Log.LogInfo($"[RepairKits] 키트 아이템 등록 완료: {string.Join(", ", All.Select(d => d.PrefabId))}");
        }

        private static void Register(KitDefinition def)
        {
            var item = new CustomItem(def.PrefabId, def.BasePrefab, new ItemConfig
            {
                Name = def.NameToken,
                Description = def.DescriptionToken,
                Amount = 1,
                Requirements = def.Requirements
            });
            // 한 칸에 하나, 내구도 사용. 최대 내구도가 곧 수리량이다.
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_maxStackSize = 1;
            shared.m_useDurability = true;
            shared.m_maxDurability = def.MaxDurability;
            ItemManager.Instance.AddItem(item);
        }

        public static bool IsKit(string prefabName, out KitDefinition def)
        {
            def = All.FirstOrDefault(d => d.PrefabId == prefabName);
            return def != null;
        }
    }
}
