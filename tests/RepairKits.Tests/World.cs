using Jotunn.Managers;
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Harmony patches and the plug-in's statics live for the whole process: one load, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RepairKits.Tests
{
    /// <summary>The plug-in loaded once as the start does it, and the player's moves in the stand-in game.</summary>
    internal static class World
    {
        private static readonly StringWriter s_out = new StringWriter();
        public static readonly string CfgPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", Plugin.ModGuid + ".cfg");
        public static readonly string LoadLog;

        static World()
        {
            Console.SetOut(s_out);
            if (File.Exists(CfgPath)) { File.Delete(CfgPath); }
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            StandInGame.StartWorld();
            PrefabManager.RaiseVanillaPrefabsAvailable();
            StandInGame.Frame();
            LoadLog = Output();
        }

        public static Inventory Bag { get { return Player.m_localPlayer.GetInventory(); } }
        public static Transform Overlay { get { return InventoryGui.instance.m_container.Find("TELVIVEL_RepairOverlay"); } }
        public static TMP_Text Ratio { get { return Overlay.Find("RatioLabel").GetComponent<TMP_Text>(); } }

        /// <summary>Screen closed (so no window), empty bag, no output.</summary>
        public static void Reset()
        {
            InventoryGui.instance.Hide();
            StandInGame.Frame();
            Bag.GetAllItems().Clear();
            Output();
        }

        public static string Output()
        {
            string text = s_out.ToString();
            s_out.GetStringBuilder().Clear();
            return text;
        }

        public static ItemDrop.ItemData Give(string prefab, float durability)
        {
            ItemDrop.ItemData item = Bag.AddItem(prefab);
            item.m_durability = durability;
            return item;
        }

        /// <summary>Opens the bag, hovers the item and presses E for one frame; the repair box, if one opened.</summary>
        public static Inventory PressOpenKeyOver(ItemDrop.ItemData item)
        {
            InventoryGui.instance.Show(null, 1);
            InventoryGui.instance.m_playerGrid.Hover(item);
            Input.Press(KeyCode.E);
            StandInGame.Frame();
            return Box();
        }

        public static Inventory Box()
        {
            return UnityEngine.Object.FindObjectsOfType<Container>().FirstOrDefault(c => c.name == "TELVIVEL_RepairBox")?.GetInventory();
        }

        /// <summary>Moves an item from the bag into the open box, then one frame runs.</summary>
        public static void Put(ItemDrop.ItemData item)
        {
            Inventory box = Box();
            Bag.RemoveItem(item);
            box.AddItem(item);
            StandInGame.Frame();
        }

        public static void ClickRepair()
        {
            Overlay.Find("RepairButton").GetComponent<Button>().onClick.Invoke();
        }
    }
}
