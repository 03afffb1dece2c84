// The start: does the loader's and the game's part, then runs one frame per line of standard input, each line
// typed into the game's console, e.g. printf 'devcommands\nrk_kitdur 30\n' | dotnet run --project example
using Jotunn.Managers;
using RepairKits;
using UnityEngine;

// The loader: a new GameObject with the plug-in on it (Awake runs).
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
// The game: the world comes up, then Jotunn reports the vanilla prefabs.
StandInGame.StartWorld();
PrefabManager.RaiseVanillaPrefabsAvailable();

Inventory bag = Player.m_localPlayer.GetInventory();
bag.AddItem("TELVIVEL_WeaponRepairKit");
bag.AddItem("SwordIron").m_durability = 120f;
bag.AddItem("ArmorIronChest").m_durability = 150f;

string line;
while ((line = System.Console.ReadLine()) != null)
{
    StandInGame.Frame(line);
}
