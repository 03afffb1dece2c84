// Stand-in for the game's start-up and main loop: a small world (vanilla items with recipes in ObjectDB, the
// inventory screen, a local player with a bag) and frames that run the console, Update and the clock. Not the game.
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;
using SkillType = Skills.SkillType;

public static class StandInGame
{
    public static Terminal Console { get; } = new Terminal();

    public static void StartWorld()
    {
        var main = new GameObject("_GameMain");
        main.AddComponent<ZNetScene>();
        main.AddComponent<ObjectDB>();
        foreach (string material in new[] { "Wood", "Resin", "Iron", "LeatherScraps", "DeerHide" })
        {
            AddItem(material, ItemType.Material, SkillType.None, 0f).m_maxStackSize = 50;
        }
        AddItem("SwordIron", ItemType.OneHandedWeapon, SkillType.Swords, 200f, "Wood", "Iron", "LeatherScraps");
        AddItem("StaffFireball", ItemType.TwoHandedWeapon, SkillType.ElementalMagic, 150f, "Wood", "Resin");
        AddItem("ShieldWood", ItemType.Shield, SkillType.Blocking, 100f, "Wood", "Resin");
        AddItem("ArmorIronChest", ItemType.Chest, SkillType.None, 300f, "Iron", "DeerHide");
        AddItem("ArmorLeatherLegs", ItemType.Legs, SkillType.None, 200f, "DeerHide", "LeatherScraps");

        new GameObject("InventoryGui").AddComponent<InventoryGui>();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
    }

    private static ItemDrop.ItemData.SharedData AddItem(string name, ItemType type, SkillType skill, float maxDurability, params string[] recipe)
    {
        var go = new GameObject(name);
        ItemDrop drop = go.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLowerInvariant();
        shared.m_itemType = type;
        shared.m_skillType = skill;
        shared.m_useDurability = maxDurability > 0f;
        shared.m_maxDurability = maxDurability;
        drop.m_itemData.m_dropPrefab = go;
        ObjectDB.instance.m_items.Add(go);
        if (recipe.Length > 0)
        {
            var requirements = new Piece.Requirement[recipe.Length];
            for (int i = 0; i < recipe.Length; i++)
            {
                requirements[i] = new Piece.Requirement { m_resItem = ObjectDB.instance.GetItemPrefab(recipe[i]).GetComponent<ItemDrop>(), m_amount = 5 };
            }
            ObjectDB.instance.m_recipes.Add(new Recipe { m_item = drop, m_resources = requirements });
        }
        return shared;
    }

    /// <summary>One frame: the typed console line (if any), then every Update, then the clock moves on.</summary>
    public static void Frame(string consoleLine = null)
    {
        if (!string.IsNullOrWhiteSpace(consoleLine)) { Console.TryRunCommand(consoleLine); }
        Object.RunUpdates();
        Input.EndFrame();
        Time.realtimeSinceStartup += 1f / 60f;
    }
}
