/*
 * Drives the RepairKits plug-in end to end through the StandInGame host. Each Fact gives items to
 * the bag, opens a kit's repair box with the open key and moves gear in with Put. It then checks
 * durability, bag contents, box state and console output. Give, Put, Box, Bag, Output and
 * PressOpenKeyOver are not declared in this class, so they resolve through the static using of
 * World. StandInGame.Frame advances one frame, and several effects only show after it. In these
 * numbers a full SwordIron holds 200 durability, as the repair results show.
 */
using HarmonyLib;
using RepairKits.Config;
using RepairKits.Kits;
using RepairKits.Repair;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static RepairKits.Tests.World;

namespace RepairKits.Tests
{
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new JobTests for every Fact, so Reset runs before each test.
        /// </summary>
        public JobTests() { Reset(); }

        [Fact]
        public void Load_AppliesEveryPatchClass_AndRegistersKitsBoxAndCommand()
        {
            // Comparing the two counts holds only while every patch class targets exactly one
            // method. A class patching two methods, or two classes sharing one target, would break
            // the equality even with every patch applied.
            int patchClasses = typeof(Plugin).Assembly.GetTypes().Count(t => Attribute.IsDefined(t, typeof(HarmonyPatch)));
            int patched = Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.ModGuid));
            Assert.Equal(patchClasses, patched);
            // The load log must report the same number as succeeded with zero failures, and all
            // five kits as checked.
            Assert.Contains($"성공 {patchClasses}개 / 실패 0개", LoadLog);
            Assert.Contains("키트 확인 완료: 정상 5/5", LoadLog);
            Assert.NotNull(ZNetScene.instance.GetPrefab("TELVIVEL_RepairBox"));
            // An unregistered command prints Unknown command, so its absence shows rk_kitdur is
            // known even when given no argument.
            StandInGame.Console.TryRunCommand("rk_kitdur");
            Assert.DoesNotContain("Unknown command", Output());

            // An oil jar added straight through the bag starts at 400 durability, and its name
            // token localizes to the English name.
            ItemDrop.ItemData kit = Bag.AddItem("TELVIVEL_OilJar");
            Assert.Equal(400f, kit.m_durability);
            Assert.Equal("Oil jar", global::Localization.instance.Localize(kit.m_shared.m_name));
        }

        [Fact]
        public void Tooltip_OfAKitOnly_GetsTheOpenHint()
        {
            ItemDrop.ItemData kit = Give("TELVIVEL_WeaponRepairKit", 600f);
            ItemDrop.ItemData sword = Give("SwordIron", 100f);
            // This is the UITooltip the grid added to itself in Awake, so its text holds whatever
            // the last Hover built.
            var tooltip = InventoryGui.instance.m_playerGrid.GetComponent<UITooltip>();
            InventoryGui.instance.m_playerGrid.Hover(kit);
            // The hint is appended after a newline to the localized name and description, and only
            // for a kit. The sword's tooltip must lack it.
            Assert.EndsWith("\nPress the repair key (default E) over this kit to open its repair box", tooltip.m_text);
            InventoryGui.instance.m_playerGrid.Hover(sword);
            Assert.DoesNotContain("repair key", tooltip.m_text);
        }

        [Fact]
        public void OpenKey_OverKit_OpensOneRowBox_RefusedWhileAnotherContainerIsOpen()
        {
            ItemDrop.ItemData kit = Give("TELVIVEL_WeaponRepairKit", 600f);
            // A sword is not a kit, so the open key over it gives no box.
            Assert.Null(PressOpenKeyOver(Give("SwordIron", 100f)));

            Inventory box = PressOpenKeyOver(kit);
            // The repair box is a single row of eight slots.
            Assert.Equal(8, box.GetWidth());
            Assert.True(Overlay.gameObject.activeInHierarchy);
            Assert.Equal("Repair box", InventoryGui.instance.m_containerName.text);

            Reset();
            kit = Give("TELVIVEL_WeaponRepairKit", 600f);
            var chest = new GameObject("chest").AddComponent<Container>();
            // Showing a chest sets InventoryGui's current container, so IsContainerOpen is true
            // and the kit refuses to open its box, printing a message.
            InventoryGui.instance.Show(chest, 1);
            Assert.Null(PressOpenKeyOver(kit));
            Assert.Contains("Close the open container before opening the repair box", Output());
        }

        [Fact]
        public void BoxFilter_ReturnsWrongKindAndUndamaged_KeepsDamagedOfKitsKind()
        {
            PressOpenKeyOver(Give("TELVIVEL_WeaponRepairKit", 600f));
            // At 200 the sword counts as undamaged, and at 120 as damaged.
            ItemDrop.ItemData shield = Give("ShieldWood", 50f), whole = Give("SwordIron", 200f), damaged = Give("SwordIron", 120f);
            // Put refuses the wrong kind and the undamaged sword, each with its own message, and
            // leaves them in the bag. Only the damaged sword ends up in the box.
            Put(shield);
            Assert.Contains("This kit cannot repair that item", Output());
            Put(whole);
            Assert.Contains("That item is not damaged", Output());
            Put(damaged);
            Assert.Equal(new[] { damaged }, Box().GetAllItems());
            Assert.Contains(shield, Bag.GetAllItems());
            Assert.Contains(whole, Bag.GetAllItems());

            Assert.Equal(KitKind.WeaponRepairKit, Classification.Classify(damaged));
            Assert.Equal(KitKind.PolearmRepairKit, Classification.Classify(Give("StaffFireball", 1f)));
            Assert.Equal(KitKind.OilJar, Classification.Classify(shield));
            Assert.Equal(KitKind.MetalToolKit, Classification.Classify(Give("ArmorIronChest", 1f)));
            Assert.Equal(KitKind.WoodToolKit, Classification.Classify(Give("ArmorLeatherLegs", 1f)));
            Assert.Null(Classification.Classify(Give("Wood", 1f)));
            // A forced pair overrides the built-in kind, so the same sword now maps to OilJar. The
            // entry is cleared right after.
            RepairKitsConfig.ForcedClassification.Value = "SwordIron=OilJar";
            Assert.Equal(KitKind.OilJar, Classification.Classify(damaged));
            RepairKitsConfig.ForcedClassification.Value = "";
        }

        [Fact]
        public void RatioLabel_IsMissingOverKit_RedWhenShort()
        {
            ItemDrop.ItemData kit = Give("TELVIVEL_WeaponRepairKit", 600f);
            PressOpenKeyOver(kit);
            // Missing durability is 50 plus 60.5, which is 110.5. It is shown rounded up as 111
            // against the kit's 600.
            Put(Give("SwordIron", 150f));
            Put(Give("SwordIron", 139.5f));
            Assert.Equal("111/600", Ratio.text);
            // The label refreshes on a frame, not when durability changes. The kit's 80.5 also
            // rounds up, to 81. That is short of the 111 needed, so the needed amount turns red.
            kit.m_durability = 80.5f;
            StandInGame.Frame();
            Assert.Equal("<color=red>111</color>/81", Ratio.text);
        }

        [Fact]
        public void Repair_WithEnoughKit_FillsAndReturnsGear_EmptyBoxLeavesKitAlone()
        {
            ItemDrop.ItemData kit = Give("TELVIVEL_WeaponRepairKit", 600f);
            PressOpenKeyOver(kit);
            // With an empty box the click only prints a message and spends nothing from the kit.
            ClickRepair();
            Assert.Contains("Nothing to repair", Output());
            Assert.Equal(600f, kit.m_durability);

            ItemDrop.ItemData a = Give("SwordIron", 150f), b = Give("SwordIron", 100f);
            Put(a);
            Put(b);
            // The click repairs 50 and 100, so the kit drops from 600 to 450. The box empties and
            // both swords go back to the bag.
            ClickRepair();
            Assert.Equal(new[] { 200f, 200f, 450f }, new[] { a.m_durability, b.m_durability, kit.m_durability });
            Assert.Empty(Box().GetAllItems());
            Assert.Contains(a, Bag.GetAllItems());
            Assert.Contains("All repaired", Output());

            // Exactly enough: 150 missing against a 150 kit. The sword is filled, and the kit, now
            // at zero, is removed from the bag even though everything was repaired.
            a.m_durability = 50f;
            kit.m_durability = 150f;
            Put(a);
            ClickRepair();
            Assert.Equal(200f, a.m_durability);
            Assert.DoesNotContain(kit, Bag.GetAllItems());
        }

        [Fact]
        public void Repair_WithShortKit_LeftmostFirst_KitRemovedAndWindowClosed()
        {
            ItemDrop.ItemData kit = Give("TELVIVEL_WeaponRepairKit", 60f);
            PressOpenKeyOver(kit);
            ItemDrop.ItemData left = Give("SwordIron", 150f), right = Give("SwordIron", 100f);
            Put(left);
            Put(right);
            // Slots are repaired from the left, in Put order. The left sword takes 50 of the 60,
            // leaving 10 that lift the right sword from 100 to 110. The empty kit is removed, the
            // box closes and the partly repaired sword returns to the bag.
            ClickRepair();
            Assert.Equal(200f, left.m_durability);
            Assert.Equal(110f, right.m_durability);
            Assert.DoesNotContain(kit, Bag.GetAllItems());
            Assert.Null(Box());
            Assert.Contains(right, Bag.GetAllItems());
            Assert.Contains("The kit ran out", Output());
        }

        [Fact]
        public void Closing_ReturnsGear_OrDropsItWhenBagIsFull()
        {
            ItemDrop.ItemData kit = Give("TELVIVEL_WeaponRepairKit", 600f), sword = Give("SwordIron", 100f);
            PressOpenKeyOver(kit);
            Put(sword);
            // Hide followed by one frame is enough to close the box and return the sword to the
            // bag.
            InventoryGui.instance.Hide();
            StandInGame.Frame();
            Assert.Null(Box());
            Assert.Contains(sword, Bag.GetAllItems());

            PressOpenKeyOver(kit);
            Put(sword);
            // The kit leaves the bag, and the Wood loop fills every free slot, the kit's old one
            // included, until AddItem returns null. The frame that follows closes the box with no
            // room for the sword, so the sword lands in the world as an ItemDrop and a message is
            // printed.
            Bag.RemoveItem(kit);
            while (Bag.AddItem("Wood") != null) { }
            StandInGame.Frame();
            Assert.Null(Box());
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<ItemDrop>(), d => d.m_itemData == sword);
            Assert.Contains("Your bag is full: some gear was dropped on the ground", Output());
        }

        [Fact]
        public void DeathAndSave_CloseTheWindowBeforeTheGamesWork()
        {
            ItemDrop.ItemData kit = Give("TELVIVEL_WeaponRepairKit", 600f);
            PressOpenKeyOver(kit);
            Put(Give("SwordIron", 100f));
            var pkg = new ZPackage();
            // Saving closes the box first, so the sword is back in the bag. The package therefore
            // holds two items, read back as a count followed by the item names.
            Player.m_localPlayer.Save(pkg);
            pkg.SetPos(0);
            Assert.Equal(2, pkg.ReadInt());
            Assert.Equal(new[] { "TELVIVEL_WeaponRepairKit", "SwordIron" }, new[] { pkg.ReadString(), pkg.ReadString() });
            Assert.Null(Box());

            PressOpenKeyOver(kit);
            Put(Give("SwordIron", 100f));
            // Dying likewise closes the box before the tombstone is filled. It gets all three
            // items: the kit, the first sword and the sword that was in the box.
            Player.m_localPlayer.CreateTombStone();
            Assert.Null(Box());
            // Live objects are listed in creation order, so Last picks the tombstone this test
            // just made.
            Inventory tomb = UnityEngine.Object.FindObjectsOfType<Container>().Last(c => c.name == "Player_tombstone").GetInventory();
            Assert.Equal(3, tomb.GetAllItems().Count);
        }

        [Fact]
        public void ArmorRate_ScalesArmorLoss()
        {
            ItemDrop.ItemData chest = Give("ArmorIronChest", 300f);
            Player.m_localPlayer.EquipItem(chest);
            // A rate of 0.5 halves the 10-point hit to 5, so 300 falls to 295. The rate is
            // restored before the assert, so a failing check does not leave it changed.
            RepairKitsConfig.ArmorDurabilityRate.Value = 0.5f;
            Player.m_localPlayer.DamageArmorDurability(10f);
            RepairKitsConfig.ArmorDurabilityRate.Value = 1f;
            Assert.Equal(295f, chest.m_durability);
        }

        [Fact]
        public void ShieldRate_ScalesBlockerLoss()
        {
            ItemDrop.ItemData shield = Give("ShieldWood", 100f);
            Player.m_localPlayer.EquipItem(shield);
            // The same halving on the block: 10 becomes 5, so 100 falls to 95.
            RepairKitsConfig.ShieldDurabilityRate.Value = 0.5f;
            Player.m_localPlayer.BlockAttack(10f);
            RepairKitsConfig.ShieldDurabilityRate.Value = 1f;
            Assert.Equal(95f, shield.m_durability);
        }

        [Fact]
        public void KitDurCommand_SetsKitsOnly_WithCheatsOnly_UsageOnBadValue()
        {
            ItemDrop.ItemData kit = Give("TELVIVEL_OilJar", 400f), sword = Give("SwordIron", 100f);
            // Without cheats the command leaves the kit at 400.
            StandInGame.Frame("rk_kitdur 30");
            Assert.Equal(400f, kit.m_durability);
            // devcommands turns cheats on. The command then changes only kits, so the sword keeps
            // 100.
            StandInGame.Frame("devcommands");
            StandInGame.Frame("rk_kitdur 30");
            Assert.Equal(new[] { 30f, 100f }, new[] { kit.m_durability, sword.m_durability });
            // This Output call is made only to take the text printed so far, so the count below
            // sees only the next lines.
            Output();
            StandInGame.Frame("rk_kitdur");
            StandInGame.Frame("rk_kitdur abc");
            StandInGame.Frame("devcommands");
            // A missing value and a non-number each print the usage line once, which makes exactly
            // two.
            Assert.Equal(2, Output().Split('\n').Count(l => l == "사용법: rk_kitdur <값>"));
        }

        [Fact]
        public void Overlay_DragIsSavedAndRestored_BadValueFallsBackToComputedPlace()
        {
            PressOpenKeyOver(Give("TELVIVEL_WeaponRepairKit", 600f));
            var rt = (RectTransform)Overlay;
            // Starting from (0,0) makes the dragged position equal the drag delta. Ending the drag
            // stores it as x,y with a dot decimal mark, both in the config entry and in the file.
            rt.anchoredPosition = new Vector2(0f, 0f);
            Overlay.GetComponent<IDragHandler>().OnDrag(new PointerEventData { delta = new Vector2(12.5f, -40f) });
            Overlay.GetComponent<IEndDragHandler>().OnEndDrag(new PointerEventData());
            Assert.Equal("12.5,-40", RepairKitsConfig.RepairOverlayPosition.Value);
            Assert.Contains("RepairOverlayPosition = 12.5,-40", File.ReadAllText(CfgPath));

            rt.anchoredPosition = new Vector2(0f, 0f);
            // Applying the stored value puts the overlay back at the dragged place.
            RepairWindow.ApplyOverlayPositionFromConfig();
            Assert.Equal((12.5f, -40f), (rt.anchoredPosition.x, rt.anchoredPosition.y));

            // With a comma as decimal mark the text is not a valid x,y pair, so the computed
            // default place, (0, -31.5), is used. The entry is cleared before the assert.
            RepairKitsConfig.RepairOverlayPosition.Value = "12,5,-40";
            RepairWindow.ApplyOverlayPositionFromConfig();
            RepairKitsConfig.RepairOverlayPosition.Value = "";
            Assert.Equal((0f, -31.5f), (rt.anchoredPosition.x, rt.anchoredPosition.y));
        }
    }
}
