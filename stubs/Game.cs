// Stand-in for the survival game's own classes (global namespace): items, inventories, containers, the player,
// the object database, networking shells, localization and the console. Each does a plain version of the
// game's work so the plug-in's code runs against it. Not the game itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class Skills
{
    public enum SkillType { None, Swords, Axes, Polearms, Blocking, Bows, Crossbows, ElementalMagic, BloodMagic }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    // A prefab copy gets its own item data, as the engine's serialized copy does.
    internal override Component Copy()
    {
        var copy = (ItemDrop)base.Copy();
        copy.m_itemData = m_itemData.Clone();
        copy.m_itemData.m_shared = (ItemData.SharedData)m_itemData.m_shared.Clone();
        return copy;
    }

    /// <summary>Puts the item on the ground: a copy of its prefab at the position, holding the item.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        // In this stub the drop holds the very ItemData passed in, and its m_stack is overwritten.
        // The game's DropItem puts a clone of the item into the drop and leaves the caller's item
        // unchanged.
        ItemDrop drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData = item;
        item.m_stack = amount;
        return drop;
    }

    public class ItemData
    {
        public enum ItemType { None, Material, OneHandedWeapon, TwoHandedWeapon, Bow, Tool, Shield, Helmet, Chest, Legs, Shoulder }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public int m_maxStackSize = 1;
            public bool m_useDurability;
            public float m_maxDurability = 100f;

            internal object Clone() { return MemberwiseClone(); }
        }

        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public float m_durability = 100f;
        public int m_stack = 1;
        public Vector2i m_gridPos;

        public float GetMaxDurability() { return m_shared.m_maxDurability; }

        public ItemData Clone() { return (ItemData)MemberwiseClone(); }
    }
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() { instance = this; }

    public GameObject GetItemPrefab(string name) { return m_items.FirstOrDefault(i => i.name == name); }

    public Recipe GetRecipe(ItemDrop.ItemData item)
    {
        return m_recipes.FirstOrDefault(r => r.m_item != null && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
    }
}

/// <summary>A width x height grid of items, filled row by row.</summary>
public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width, m_height;

    public Inventory(string name, int w, int h) { m_width = w; m_height = h; }

    public int GetWidth() { return m_width; }
    internal int GetHeight() { return m_height; }
    public List<ItemDrop.ItemData> GetAllItems() { return m_inventory; }

    public bool AddItem(ItemDrop.ItemData item)
    {
        // This stub only places an item in the first free cell, row by row. It never merges the
        // item into a matching stack, as the game's inventory does.
        for (int i = 0; i < m_width * m_height; i++)
        {
            var pos = new Vector2i(i % m_width, i / m_width);
            if (m_inventory.Any(o => o.m_gridPos.x == pos.x && o.m_gridPos.y == pos.y)) { continue; }
            item.m_gridPos = pos;
            m_inventory.Add(item);
            return true;
        }
        return false;
    }

    /// <summary>A new item from the prefab of that name, at full durability; null when it does not fit.</summary>
    public ItemDrop.ItemData AddItem(string name, int stack = 1)
    {
        // An unknown prefab name throws a NullReferenceException in this stub. The game logs the
        // missing prefab and returns null.
        GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = stack;
        item.m_durability = item.GetMaxDurability();
        return AddItem(item) ? item : null;
    }

    public bool RemoveItem(ItemDrop.ItemData item) { return m_inventory.Remove(item); }

    public void MoveAll(Inventory fromInventory)
    {
        foreach (ItemDrop.ItemData item in fromInventory.GetAllItems().ToList())
        {
            if (AddItem(item)) { fromInventory.RemoveItem(item); }
        }
    }
}

public class Container : MonoBehaviour
{
    public enum PrivacySetting { Private, Group, Public }

    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Private;
    public bool m_autoDestroyEmpty;
    private Inventory m_inventory;

    private void Awake() { m_inventory = new Inventory(m_name, m_width, m_height); }

    public Inventory GetInventory() { return m_inventory; }
}

public class ZNetView : MonoBehaviour
{
    public bool m_persistent = true;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() { instance = this; }

    public GameObject GetPrefab(string name) { return m_prefabs.FirstOrDefault(p => p.name == name); }

    public void Destroy(GameObject go) { UnityEngine.Object.Destroy(go); }
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() { m_writer = new BinaryWriter(m_stream); m_reader = new BinaryReader(m_stream); }

    public void Write(int data) { m_writer.Write(data); }
    public void Write(string data) { m_writer.Write(data); }
    public int ReadInt() { return m_reader.ReadInt32(); }
    public string ReadString() { return m_reader.ReadString(); }
    public void SetPos(int pos) { m_stream.Position = pos; }
}

public static class ZInput
{
    private static readonly Dictionary<string, KeyCode> s_buttons = new Dictionary<string, KeyCode> { { "Use", KeyCode.E } };

    /// <summary>Consumes the button for this frame.</summary>
    public static void ResetButtonStatus(string name)
    {
        if (s_buttons.TryGetValue(name, out KeyCode key)) { Input.Release(key); }
    }
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Character : MonoBehaviour { }

public class Humanoid : Character
{
    protected Inventory m_inventory;
    protected ItemDrop.ItemData m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem;

    protected virtual void Awake() { m_inventory = new Inventory("Inventory", 8, 4); }

    public Inventory GetInventory() { return m_inventory; }

    public bool EquipItem(ItemDrop.ItemData item)
    {
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Chest: m_chestItem = item; break;
            case ItemDrop.ItemData.ItemType.Legs: m_legItem = item; break;
            case ItemDrop.ItemData.ItemType.Helmet: m_helmetItem = item; break;
            case ItemDrop.ItemData.ItemType.Shoulder: m_shoulderItem = item; break;
            case ItemDrop.ItemData.ItemType.Shield: m_leftItem = item; break;
            default: m_rightItem = item; break;
        }
        return true;
    }

    public ItemDrop.ItemData GetCurrentBlocker() { return m_leftItem ?? m_rightItem; }

    /// <summary>Blocks a hit: the blocker loses durability equal to the damage.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool BlockAttack(float damage)
    {
        ItemDrop.ItemData blocker = GetCurrentBlocker();
        if (blocker == null) { return false; }
        if (blocker.m_shared.m_useDurability) { blocker.m_durability = Mathf.Max(0f, blocker.m_durability - damage); }
        return true;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public void Message(MessageHud.MessageType type, string msg) { Console.WriteLine($"[{type}] {msg}"); }

    /// <summary>A hit wears each worn armor piece by the damage.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DamageArmorDurability(float damage)
    {
        // In this stub every worn piece loses the full damage. The game picks one worn armor piece
        // at random for each hit.
        foreach (ItemDrop.ItemData item in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem })
        {
            if (item != null && item.m_shared.m_useDurability) { item.m_durability = Mathf.Max(0f, item.m_durability - damage); }
        }
    }

    /// <summary>Death: the bag moves into a tombstone container at the player's place.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateTombStone()
    {
        var go = new GameObject("Player_tombstone");
        go.SetActive(false);
        go.transform.position = transform.position;
        var tomb = go.AddComponent<Container>();
        tomb.m_width = m_inventory.GetWidth();
        tomb.m_height = m_inventory.GetHeight();
        go.SetActive(true);
        tomb.GetInventory().MoveAll(m_inventory);
    }

    /// <summary>Writes the bag into the package: its item count, then each item's prefab name.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.GetAllItems().Count);
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems()) { pkg.Write(item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name); }
    }
}

/// <summary>Words per language; Localize replaces each $token with the current language's word.</summary>
public class Localization
{
    private static Localization s_instance;
    internal readonly Dictionary<string, Dictionary<string, string>> m_words = new Dictionary<string, Dictionary<string, string>>();
    private readonly string m_language = "English";

    public static Localization instance { get { return s_instance ?? (s_instance = new Localization()); } }

    public string Localize(string text)
    {
        // The language stays "English" in this stub, while the game's Localization follows the
        // language the player picked.
        m_words.TryGetValue(m_language, out Dictionary<string, string> words);
        return Regex.Replace(text, @"\$(\w+)", m => words != null && words.TryGetValue(m.Groups[1].Value, out string w) ? w : m.Value);
    }
}

/// <summary>The game's console: splits a typed line and runs its command; cheat commands only after devcommands.</summary>
public class Terminal
{
    private static readonly Dictionary<string, ConsoleCommand> s_commands = new Dictionary<string, ConsoleCommand>();
    private static bool s_cheat;

    public delegate void ConsoleEvent(ConsoleEventArgs args);
    public delegate List<string> ConsoleOptionsFetcher();

    public class ConsoleCommand
    {
        internal readonly ConsoleEvent m_action;
        internal readonly bool m_isCheat;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false, bool isNetwork = false,
            bool onlyServer = false, bool isSecret = false, bool allowInDevBuild = false, bool remoteCommand = false,
            ConsoleOptionsFetcher optionsFetcher = null, bool alwaysRefreshTabOptions = false, bool onlyAdmin = false, bool hidden = false)
        {
            m_action = action;
            m_isCheat = isCheat;
            s_commands[command.ToLowerInvariant()] = this;
        }
    }

    public void TryRunCommand(string text)
    {
        var args = new ConsoleEventArgs(text, this);
        if (args.Length == 0) { return; }
        AddString("> " + text);
        string name = args[0].ToLowerInvariant();
        if (name == "devcommands")
        {
            s_cheat = !s_cheat;
            AddString("Dev commands: " + s_cheat);
        }
        else if (!s_commands.TryGetValue(name, out ConsoleCommand command)) { AddString("Unknown command " + name); }
        else if (command.m_isCheat && !s_cheat) { AddString("Cheats are not enabled: type devcommands first"); }
        else { command.m_action(args); }
    }

    public void AddString(string text) { Console.WriteLine(text); }
}

public class ConsoleEventArgs
{
    private readonly string[] m_args;

    public ConsoleEventArgs(string line, Terminal context)
    {
        m_args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        Context = context;
    }

    public Terminal Context { get; }
    public int Length { get { return m_args.Length; } }
    public string this[int i] { get { return m_args[i]; } }
}
