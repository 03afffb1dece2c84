/*
 * Boots the mod inside BepInEx. Awake stores the logger, logs a build fingerprint, loads
 * configuration and localization, applies the Harmony patch classes in the assembly one class at a
 * time, and subscribes to Jotunn's vanilla-prefabs event. Kit items, the repair window prefab,
 * console commands and a patch-order dump are registered only when that event fires, each in its
 * own try block so that one failure leaves the rest in place. Update then drives the window
 * hotkey, the window tick and kit verification every frame.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using RepairKits.Config;
using RepairKits.Diagnostics;
using RepairKits.Kits;
using RepairKits.Repair;
using RepairKits.Util;
using RepairKits.Localization;
using System;
using System.Reflection;

namespace RepairKits
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("com.jotunn.jotunn")]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "TELVIVEL.RepairKits";
        public const string ModName = "RepairKits";
        public const string ModVersion = "1.0.0";

        /// <summary>
        /// Shared logger that the other classes use through Plugin.Log. It stays null until Awake
        /// assigns it, so anything that logs must not run before that.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            LogBuildInfo();
            // Configuration is loaded before patches are applied because the durability patch
            // bodies read RepairKitsConfig values when they run.
            RepairKitsConfig.Init(Config);
            RepairKitsLocalization.Register();
            ApplyHarmonyPatchesIsolated();
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailable;
            Log.LogInfo($"[{ModName}] {ModName} v{ModVersion} 로드 완료");
        }

        private void LogBuildInfo()
        {
            // Any I/O or hashing failure is logged and swallowed, so the fingerprint can never
            // abort Awake.
            try
            {
                string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                DateTime modified = System.IO.File.GetLastWriteTime(path);
                string md5;
                using (var md5Calc = System.Security.Cryptography.MD5.Create())
                using (var fs = System.IO.File.OpenRead(path))
                {
                    byte[] hash = md5Calc.ComputeHash(fs);
                    var sb = new System.Text.StringBuilder();
                    // Only the first 4 of the 16 MD5 bytes are printed, giving an 8-character hex
                    // tag that is enough to tell builds apart in the log.
                    for (int i = 0; i < 4; i++) sb.Append(hash[i].ToString("x2"));
                    md5 = sb.ToString();
                }
                Log.LogInfo($"[{ModName}:빌드정보] 버전={ModVersion} dll수정시각={modified:yyyy-MM-dd HH:mm:ss} md5={md5}");
            }
            catch (Exception ex)
            {
                Log.LogError($"[{ModName}:빌드정보] 확인 중 오류: {ex}");
            }
        }

        private void ApplyHarmonyPatchesIsolated()
        {
            _harmony = new Harmony(ModGuid);
            int applied = 0, failed = 0;
            // Patching each [HarmonyPatch] class separately means a class whose target cannot be
            // patched throws alone and is counted in failed, while every other class is still
            // applied.
            foreach (Type type in AccessTools.GetTypesFromAssembly(Assembly.GetExecutingAssembly()))
            {
                if (!Attribute.IsDefined(type, typeof(HarmonyPatch)))
                {
                    continue;
                }

                try
                {
                    _harmony.CreateClassProcessor(type).Patch();
                    applied++;
                }
                catch (Exception ex)
                {
                    failed++;
                    Log.LogError($"[{ModName}] Harmony 패치 적용 실패: {type.FullName}\n{ex}");
                }
            }
            Log.LogInfo($"[{ModName}] Harmony 패치 적용 완료: 성공 {applied}개 / 실패 {failed}개");
        }

        /// <summary>
        /// Registration waits for this event rather than running in Awake. The order puts console
        /// commands after the prefab and kit registration and the patch-order dump last, so the
        /// dump sees everything registered before it.
        /// </summary>
        private void OnVanillaPrefabsAvailable()
        {
            try { KitItems.RegisterAll(); }
            catch (Exception ex) { Log.LogError($"[{ModName}] 키트 아이템 등록 중 오류: {ex}"); }

            try { RepairWindow.RegisterPrefab(); }
            catch (Exception ex) { Log.LogError($"[{ModName}] 수리창 상자 프리팹 등록 중 오류: {ex}"); }

            try { ConsoleCommands.Register(); }
            catch (Exception ex) { Log.LogError($"[{ModName}] 콘솔 명령 등록 중 오류: {ex}"); }

            try { PatchOrderDump.LogAll(); }
            catch (Exception ex) { Log.LogError($"[{ModName}] 패치 순서 기록 중 오류: {ex}"); }
        }

        /// <summary>
        /// This runs every frame, so errors go through ErrorThrottle. The open key and the two ticks
        /// are isolated so that one failing does not stop the others.
        /// </summary>
        private void Update()
        {
            try { RepairWindow.HandleOpenHotkey(); }
            catch (Exception ex) { ErrorThrottle.Log("수리창 열기 키 처리 중 오류", ex); }

            try { RepairWindow.Tick(); }
            catch (Exception ex) { ErrorThrottle.Log("수리창 Tick 중 오류", ex); }

            try { KitVerification.Tick(); }
            catch (Exception ex) { ErrorThrottle.Log("키트 검증 Tick 중 오류", ex); }
        }
    }
}
