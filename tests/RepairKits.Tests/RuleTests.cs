/*
 * Checks plug-in rules directly, without a repair window: RepairService's damage and depletion
 * thresholds and its clamping, ErrorThrottle's one line per window, and parsing of the
 * forced-classification setting.
 */
using RepairKits.Config;
using RepairKits.Kits;
using RepairKits.Repair;
using RepairKits.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static RepairKits.Tests.World;

namespace RepairKits.Tests
{
    public class RuleTests
    {
        public RuleTests() { Reset(); }

        [Fact]
        public void RepairService_Epsilon_And_Clamping()
        {
            // At 199.995 of 200 the sword counts as undamaged, and a kit at 0.005 counts as used
            // up. Repairing an undamaged item returns 0.
            ItemDrop.ItemData sword = Give("SwordIron", 199.995f), kit = Give("TELVIVEL_WeaponRepairKit", 0.005f);
            Assert.False(RepairService.IsDamaged(sword));
            Assert.True(RepairService.IsKitDepleted(kit));
            Assert.Equal(0f, RepairService.Repair(sword, Give("TELVIVEL_WeaponRepairKit", 600f)));

            sword.m_durability = 100f;
            // A negative kit repairs nothing and stays at -5.
            kit.m_durability = -5f;
            Assert.Equal(0f, RepairService.Repair(sword, kit));
            Assert.Equal(-5f, kit.m_durability);

            kit.m_durability = 500f;
            // Repair takes the smaller of missing and available: 100 missing against 500, leaving
            // the sword at 200 and the kit at 400.
            Assert.Equal(100f, RepairService.Repair(sword, kit));
            Assert.Equal((200f, 400f), (sword.m_durability, kit.m_durability));
        }

        [Fact]
        public void ErrorThrottle_OneLine_ThenASummaryAfterSixtySeconds()
        {
            var ex = new InvalidOperationException("boom");
            ErrorThrottle.Log("throttle test", ex);
            ErrorThrottle.Log("throttle test", ex);
            Assert.Single(Output().Split('\n'), l => l.Contains("throttle test"));
            // Moving the clock a full 60 seconds ends the window. The next call prints one summary
            // with the count and the last exception.
            Time.realtimeSinceStartup += 60f;
            ErrorThrottle.Log("throttle test", ex);
            Assert.Contains("throttle test: 최근 60초간 2회 발생(마지막: InvalidOperationException: boom)", Output());
        }

        [Fact]
        public void ForcedClassification_SkipsBadPairsWithAWarning()
        {
            // Three entries warn: one with no equals sign, one with an empty name and one with an
            // unknown kind. The trailing empty entry adds nothing, and spaces and letter case in a
            // valid pair are accepted.
            RepairKitsConfig.ForcedClassification.Value = "SwordIron=OilJar, bad, =WoodToolKit, ShieldWood=Nope, ArmorIronChest = woodtoolkit,";
            Dictionary<string, KitKind> map = RepairKitsConfig.ParseForcedClassification();
            RepairKitsConfig.ForcedClassification.Value = "";
            Assert.Equal(new Dictionary<string, KitKind> { { "SwordIron", KitKind.OilJar }, { "ArmorIronChest", KitKind.WoodToolKit } }, map);
            Assert.Equal(3, Output().Split('\n').Count(l => l.StartsWith("[Warning:RepairKits]")));
        }
    }
}
