/*
 * After one pass, repeated calls to Tick do nothing until s_checked is cleared, which happens
 * whenever the local player or ObjectDB is missing. A kit counts as good only if its prefab
 * carries an ItemDrop and ObjectDB returns a recipe for that item's data. Any other kit logs an
 * error, and the summary reports the good count against the total.
 */
using RepairKits.Kits;

namespace RepairKits.Diagnostics
{
    // 월드가 뜨면(로컬 플레이어와 ObjectDB 가 있을 때) 한 번, 모든 키트의 프리팹과 레시피가 ObjectDB 에 있는지 확인한다.
    // 플레이어가 나가면 다시 확인할 수 있도록 초기화한다.
    internal static class KitVerification
    {
        private static bool s_checked;

        public static void Tick()
        {
            if (Player.m_localPlayer == null || ObjectDB.instance == null)
            {
                s_checked = false;
                return;
            }
            if (s_checked)
            {
                return;
            }
            s_checked = true;

            int ok = 0;
            foreach (KitDefinition def in KitItems.All)
            {
                var prefab = ObjectDB.instance.GetItemPrefab(def.PrefabId);
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop == null)
                {
                    Plugin.Log.LogError($"[RepairKits:검증] 키트 프리팹 없음: {def.PrefabId}");
                    continue;
                }
                if (ObjectDB.instance.GetRecipe(drop.m_itemData) == null)
                {
                    Plugin.Log.LogError($"[RepairKits:검증] 키트 레시피 없음: {def.PrefabId}");
                    continue;
                }
                ok++;
            }
            // Example: with one of five kits missing its recipe, this logs 4/5.
            Plugin.Log.LogInfo($"[RepairKits:검증] 키트 확인 완료: 정상 {ok}/{KitItems.All.Length}");
        }
    }
}
