/*
 * Binds the plug-in's settings to the BepInEx config file and turns the forced-classification text
 * into a map from prefab name to kit. Init must run once before any entry is read, because every
 * field stays null until then. ParseForcedClassification, the diagnostics and the overlay drag
 * handler all read or write these entries directly.
 */
using BepInEx.Configuration;
using RepairKits.Kits;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RepairKits.Config
{
    // BepInEx 구성 파일(TELVIVEL.RepairKits.cfg)에 묶인 설정 항목.
    internal static class RepairKitsConfig
    {
        public static ConfigEntry<float> ArmorDurabilityRate;
        public static ConfigEntry<float> ShieldDurabilityRate;
        public static ConfigEntry<KeyboardShortcut> OpenRepairWindowKey;
        /// <summary>
        /// Empty by default. RepairOverlayDragHandler writes invariant-culture "x,y" text here when
        /// a drag ends.
        /// </summary>
        public static ConfigEntry<string> RepairOverlayPosition;
        public static ConfigEntry<bool> EnableDiagnosticLogs;
        public static ConfigEntry<string> ForcedClassification;

        public static void Init(ConfigFile config)
        {
            ArmorDurabilityRate = config.Bind("1. 내구도", "ArmorDurabilityRate", 1f,
                "방어구 내구도 감소 배율 (1 = 바닐라, 0.5 = 절반, 2 = 두 배)");
            ShieldDurabilityRate = config.Bind("1. 내구도", "ShieldDurabilityRate", 1f,
                "막기 장비(방패) 내구도 감소 배율 (1 = 바닐라, 0.5 = 절반, 2 = 두 배)");
            OpenRepairWindowKey = config.Bind("2. 수리창", "OpenRepairWindowKey", new KeyboardShortcut(KeyCode.E),
                "인벤토리에서 키트 위에 마우스를 올리고 누르면 수리창을 여는 키");
            RepairOverlayPosition = config.Bind("2. 수리창", "RepairOverlayPosition", "",
                "수리창 표시(비율/수리 버튼) 위치 \"x,y\" — 비우면 자동 배치, 끌어서 옮기면 저장된다");
            // The kit list in the description is built from KitKind's names at bind time, so it
            // follows the enum.
            ForcedClassification = config.Bind("3. 분류", "ForcedClassification", "",
                "프리팹 이름 → 키트 강제 매핑 (예: SwordIron=OilJar, ShieldWood=WoodToolKit)\n"
                + "키트: " + string.Join(", ", Enum.GetNames(typeof(KitKind))));
            EnableDiagnosticLogs = config.Bind("9. 진단", "EnableDiagnosticLogs", false,
                "내구도 감소·수리창 상태를 로그로 남긴다");
        }

        /// <summary>
        /// Pairs are split on commas, then on '='. A pair without '=', with an empty name or with an
        /// unknown kit is skipped with a warning, and the rest still apply.
        /// </summary>
        public static Dictionary<string, KitKind> ParseForcedClassification()
        {
            var result = new Dictionary<string, KitKind>();
            string raw = ForcedClassification.Value;
            if (string.IsNullOrWhiteSpace(raw))
            {
                return result;
            }
            foreach (string pair in raw.Split(','))
            {
                if (string.IsNullOrWhiteSpace(pair))
                {
                    continue;
                }
                string[] parts = pair.Split('=');
                // Enum.TryParse ignores case and also accepts numbers. So "oiljar" matches OilJar,
                // while "99" parses to an undefined value that IsDefined then rejects. A pair such
                // as "A=B=C" gives three parts and is skipped.
                if (parts.Length != 2 || parts[0].Trim().Length == 0
                    || !Enum.TryParse(parts[1].Trim(), true, out KitKind kind) || !Enum.IsDefined(typeof(KitKind), kind))
                {
                    Plugin.Log.LogWarning($"[RepairKits] 강제 분류 항목을 건너뜀(형식: 프리팹=키트): \"{pair.Trim()}\"");
                    continue;
                }
                // A later pair overwrites an earlier one for the same name. Keys are trimmed but
                // compared case-sensitively, so "swordiron" and "SwordIron" become separate
                // entries.
                result[parts[0].Trim()] = kind;
            }
            return result;
        }
    }
}
