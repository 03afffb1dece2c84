using HarmonyLib;
using RepairKits.Util;
using System;

namespace RepairKits.Repair
{
    // 로컬 플레이어 저장(Player.Save(ZPackage)) 직전에 열린 수리창을 강제로 정리해,
    // 수리창 상태가 저장 데이터에 남지 않도록 한다.
    [HarmonyPatch(typeof(Player), "Save", new Type[] { typeof(ZPackage) })]
    internal static class PlayerSaveFlushPatch
    {
        // Only the Save(ZPackage) overload is targeted. The window is closed for the local player
        // alone, before vanilla writes the save data.
        private static void Prefix(Player __instance)
        {
            try
            {
                if (__instance == Player.m_localPlayer)
                {
                    RepairWindow.ForceCloseIfOpen("저장(로그아웃/게임종료 전)");
                }
            }
            catch (Exception ex)
            {
                ErrorThrottle.Log("저장 전 수리창 정리 중 오류", ex);
            }
        }

    }
}
