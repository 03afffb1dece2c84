/*
 * Keeps two fixed token tables, pushes them into Jotunn's localization through Register, and reads
 * text back through Get. Get puts "$" in front of a token and lets the game's Localization replace
 * it. The tables store tokens without "$" and hold the same keys, so every token has both an
 * English and a Korean text. Get can return these texts only once Register has added them.
 */
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Collections.Generic;

namespace RepairKits.Localization
{
    // 코드가 쓰는 telvivel_repairkit_* 문구와 키트 이름·설명을 영어/한국어로 Jotunn 에 등록한다.
    internal static class RepairKitsLocalization
    {
        /// <summary>
        /// Maps each token, without "$", to its English text. Register hands the whole table to
        /// Jotunn under the language name "English".
        /// </summary>
        private static readonly Dictionary<string, string> s_english = new Dictionary<string, string>
        {
            { "telvivel_repairkit_open_hint", "Press the repair key (default E) over this kit to open its repair box" },
            { "telvivel_repairkit_other_container_open", "Close the open container before opening the repair box" },
            { "telvivel_repairkit_wrong_category", "This kit cannot repair that item" },
            { "telvivel_repairkit_not_damaged", "That item is not damaged" },
            { "telvivel_repairkit_nothing_to_repair", "Nothing to repair" },
            { "telvivel_repairkit_partial_kit_depleted", "The kit ran out: the rest was only partly repaired" },
            { "telvivel_repairkit_all_repaired", "All repaired" },
            { "telvivel_repairkit_inventory_full_dropped", "Your bag is full: some gear was dropped on the ground" },
            { "telvivel_repairkit_repair_button", "Repair" },
            { "telvivel_repairkit_window_title", "Repair box" },
            { "telvivel_repairkit_weaponrepairkit", "Weapon repair kit" },
            { "telvivel_repairkit_weaponrepairkit_desc", "Repairs weapons, bows and tools." },
            { "telvivel_repairkit_polearmrepairkit", "Polearm repair kit" },
            { "telvivel_repairkit_polearmrepairkit_desc", "Repairs magic weapons." },
            { "telvivel_repairkit_oiljar", "Oil jar" },
            { "telvivel_repairkit_oiljar_desc", "Repairs shields." },
            { "telvivel_repairkit_metaltoolkit", "Metal tool kit" },
            { "telvivel_repairkit_metaltoolkit_desc", "Repairs armor made with metal." },
            { "telvivel_repairkit_woodtoolkit", "Wood tool kit" },
            { "telvivel_repairkit_woodtoolkit_desc", "Repairs armor made without metal." }
        };

        /// <summary>
        /// Holds the same keys as s_english. A key missing here would leave that token without
        /// Korean text.
        /// </summary>
        private static readonly Dictionary<string, string> s_korean = new Dictionary<string, string>
        {
            { "telvivel_repairkit_open_hint", "이 키트 위에서 수리 키(기본 E)를 누르면 수리창이 열립니다" },
            { "telvivel_repairkit_other_container_open", "다른 상자를 닫은 뒤 수리창을 여세요" },
            { "telvivel_repairkit_wrong_category", "이 키트로는 수리할 수 없는 장비입니다" },
            { "telvivel_repairkit_not_damaged", "손상되지 않은 장비입니다" },
            { "telvivel_repairkit_nothing_to_repair", "수리할 장비가 없습니다" },
            { "telvivel_repairkit_partial_kit_depleted", "키트가 소진되어 나머지는 일부만 수리되었습니다" },
            { "telvivel_repairkit_all_repaired", "모두 수리했습니다" },
            { "telvivel_repairkit_inventory_full_dropped", "가방이 가득 차 일부 장비를 바닥에 떨어뜨렸습니다" },
            { "telvivel_repairkit_repair_button", "수리" },
            { "telvivel_repairkit_window_title", "수리 상자" },
            { "telvivel_repairkit_weaponrepairkit", "무기 수리 키트" },
            { "telvivel_repairkit_weaponrepairkit_desc", "무기, 활, 도구를 수리합니다." },
            { "telvivel_repairkit_polearmrepairkit", "장병기 수리 키트" },
            { "telvivel_repairkit_polearmrepairkit_desc", "마법 무기를 수리합니다." },
            { "telvivel_repairkit_oiljar", "기름 단지" },
            { "telvivel_repairkit_oiljar_desc", "방패를 수리합니다." },
            { "telvivel_repairkit_metaltoolkit", "금속 공구 키트" },
            { "telvivel_repairkit_metaltoolkit_desc", "금속 재료로 만든 방어구를 수리합니다." },
            { "telvivel_repairkit_woodtoolkit", "목재 공구 키트" },
            { "telvivel_repairkit_woodtoolkit_desc", "금속 없이 만든 방어구를 수리합니다." }
        };

        // 언어마다 따로 try 해 하나가 실패해도 다른 언어는 등록된다.
        public static void Register()
        {
            // Both languages are added to the single CustomLocalization that Jotunn's
            // LocalizationManager hands out.
            CustomLocalization localization = LocalizationManager.Instance.GetLocalization();

            try { localization.AddTranslation("English", s_english); }
            catch (Exception ex) { Plugin.Log.LogError($"[RepairKits] 영어 문구 등록 중 오류: {ex}"); }

            try { localization.AddTranslation("Korean", s_korean); }
            catch (Exception ex) { Plugin.Log.LogError($"[RepairKits] 한국어 문구 등록 중 오류: {ex}"); }
        }

        /// <summary>The game's text for $key in its current language, or the key itself without a localization.</summary>
        public static string Get(string key)
        {
            // Example: Get("telvivel_repairkit_repair_button") localizes
            // "$telvivel_repairkit_repair_button". Once Register has run, that gives "Repair" in
            // English or "수리" in Korean.
            return global::Localization.instance != null ? global::Localization.instance.Localize("$" + key) : key;
        }
    }
}
