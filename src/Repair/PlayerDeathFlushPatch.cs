/*
 * Before Player.CreateTombStone runs for the local player, this forces any open repair window
 * closed with a death reason. Other players' tombstones are ignored, and errors go through
 * ErrorThrottle.
 */
using HarmonyLib;
using RepairKits.Util;
using System;

namespace RepairKits.Repair
{
    // 로컬 플레이어의 묘비가 생성되기 전에 열린 수리창을 강제로 정리한다.
    [HarmonyPatch(typeof(Player), "CreateTombStone")]
    internal static class PlayerDeathFlushPatch
    {
        private static void Prefix(Player __instance)
        {
            try
            {
                if (__instance == Player.m_localPlayer)
                {
                    RepairWindow.ForceCloseIfOpen("사망(묘비 생성 전)");
                }
            }
            catch (Exception ex)
            {
                ErrorThrottle.Log("사망 전 수리창 정리 중 오류", ex);
            }
        }
    }
}
