// Stand-in for the Jotunn modding library: the vanilla-prefabs event, prefab, item and localization
// registration, each putting its result into the stand-in game (ZNetScene, ObjectDB, Localization). Not Jotunn itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount) { Item = item; Amount = amount; }
        public string Item { get; set; }
        public int Amount { get; set; }
    }

    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Amount { get; set; } = 1;
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }
}

namespace Jotunn.Entities
{
    /// <summary>An item cloned from a vanilla prefab, with the config's name, description and recipe applied.</summary>
    public class CustomItem
    {
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            GameObject basePrefab = ObjectDB.instance.GetItemPrefab(basePrefabName);
            // This stub clones with no parent, so an active base prefab's copy is live and wakes
            // at once. Jotunn parents clones under an inactive holder.
            ItemPrefab = UnityEngine.Object.Instantiate(basePrefab, Vector3.zero, Quaternion.identity);
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            if (itemConfig.Name != null) { ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name; }
            if (itemConfig.Description != null) { ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description; }
            Recipe = new Recipe
            {
                m_item = ItemDrop,
                m_amount = itemConfig.Amount,
                m_resources = itemConfig.Requirements.Select(r => new Piece.Requirement
                {
                    m_resItem = ObjectDB.instance.GetItemPrefab(r.Item)?.GetComponent<ItemDrop>(),
                    m_amount = r.Amount
                }).ToArray()
            };
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        internal Recipe Recipe { get; }
    }

    public class CustomLocalization
    {
        public void AddTranslation(string language, Dictionary<string, string> tokens)
        {
            if (!Localization.instance.m_words.TryGetValue(language, out Dictionary<string, string> words))
            {
                words = Localization.instance.m_words[language] = new Dictionary<string, string>();
            }
            foreach (KeyValuePair<string, string> pair in tokens) { words[pair.Key.TrimStart('$')] = pair.Value; }
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        /// <summary>Called by the stand-in host once the game's prefabs are loaded.</summary>
        public static void RaiseVanillaPrefabsAvailable() { OnVanillaPrefabsAvailable?.Invoke(); }

        /// <summary>
        /// This stub adds with no duplicate check, unlike Jotunn, which refuses a prefab name
        /// already registered.
        /// </summary>
        public void AddPrefab(GameObject prefab) { ZNetScene.instance.m_prefabs.Add(prefab); }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        /// <summary>The item joins ObjectDB's items and its recipe the recipes.</summary>
        public bool AddItem(CustomItem customItem)
        {
            // This stub always adds at once and returns true, unlike Jotunn, which returns false
            // for a name already added.
            ObjectDB.instance.m_items.Add(customItem.ItemPrefab);
            ObjectDB.instance.m_recipes.Add(customItem.Recipe);
            return true;
        }
    }

    public class LocalizationManager
    {
        private readonly CustomLocalization m_localization = new CustomLocalization();

        public static LocalizationManager Instance { get; } = new LocalizationManager();

        public CustomLocalization GetLocalization() { return m_localization; }
    }
}
