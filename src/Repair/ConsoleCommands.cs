/*
 * Registers one debug console command, rk_kitdur, which sets the durability of every repair kit in
 * the local player's inventory to a given number for testing. The static flag turns later calls to
 * Register into no-ops. Both the registration and each run of the command are wrapped so that
 * errors are only logged.
 */
using System;

namespace RepairKits.Repair
{
    // DEBUG/테스트 전용 콘솔 명령(debugmode 권한 필요). 일반 플레이어는 사용할 수 없다.
    internal static class ConsoleCommands
    {
        /// <summary>
        /// Set before the try block, so a registration that throws is not retried on a later call.
        /// </summary>
        private static bool s_registered;

        // OnVanillaPrefabsAvailable 에서, 다른 프리팹/UI 등록 이후에 호출해 등록 순서 기록에 포함시킨다.
        public static void Register()
        {
            if (s_registered)
            {
                return;
            }
            s_registered = true;

            try
            {
                new Terminal.ConsoleCommand("rk_kitdur",
                    "rk_kitdur <값> — 인벤토리의 모든 수리 키트 내구도를 <값>으로 설정(테스트용, debugmode 전용)",
                    args =>
                    {
                        try
                        {
                            // Length 는 명령어 이름 자체를 포함(예: "rk_kitdur 30" → Length 2, [0]="rk_kitdur", [1]="30").
                            if (args.Length < 2 || !float.TryParse(args[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value))
                            {
                                args.Context?.AddString("사용법: rk_kitdur <값>");
                                return;
                            }
                            Player player = Player.m_localPlayer;
                            if (player == null)
                            {
                                return;
                            }
                            int changed = 0;
                            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
                            {
                                if (item?.m_dropPrefab != null && RepairKits.Kits.KitItems.IsKit(item.m_dropPrefab.name, out _))
                                {
                                    item.m_durability = value;
                                    changed++;
                                }
                            }
                            // Reports the count back to the console that ran the command; 0 means
                            // no kits were found in the inventory.
                            args.Context?.AddString($"키트 {changed}개 내구도를 {value.ToString(System.Globalization.CultureInfo.InvariantCulture)}로 설정했습니다.");
                        }
                        catch (Exception ex)
                        {
                            Plugin.Log.LogError($"[RepairKits] rk_kitdur 실행 중 오류: {ex}");
                        }
                    },
                    true, false, false, false, false, false, null, false, false, false);
                Plugin.Log.LogInfo("[RepairKits] 콘솔 명령 등록 완료 — rk_kitdur <값> (debugmode 전용)");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RepairKits] rk_kitdur 콘솔 명령 등록 실패: {ex}");
            }
        }
    }
}
