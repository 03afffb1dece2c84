/*
 * Runs a repair window that borrows the game's container UI: RegisterPrefab builds an inactive
 * 8-by-1 container template, and Open spawns a copy at the local player and shows it through
 * InventoryGui with an overlay holding a ratio label and a repair button. While open, each Tick
 * call checks that the GUI still shows this box and the player still holds the kit. It also moves
 * the box to the player, sends back items that fail the category or damage check, and refreshes
 * the label. Clicking the button repairs box items in slot order from the kit's durability. All
 * state lives in static fields, and CloseInternal returns or drops the box's items before
 * resetting them; RegisterPrefab must run before Open does anything.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RepairKits.Repair
{
    /// <summary>공식 수리대와 동일한 전용 채우기 상자(1줄 8칸)를 연결한 커스텀 수리창.</summary>
    internal static class RepairWindow
    {
        /// <summary>
        /// Inactive template made once by RegisterPrefab; Open returns early while it is still
        /// null.
        /// </summary>
        private static GameObject s_boxTemplate;
        /// <summary>
        /// Spawned copy of the template and its Container; IsOpen is derived from s_box alone, so
        /// CloseInternal must null it.
        /// </summary>
        private static GameObject s_boxInstance;
        private static Container s_box;
        /// <summary>
        /// Kit whose durability pays for repairs. It is set to null when the kit leaves the
        /// player's inventory or is used up, and after that repair clicks do nothing.
        /// </summary>
        private static ItemDrop.ItemData s_kit;
        /// <summary>
        /// Category that every accepted item must classify as, set per opening from the kit
        /// definition.
        /// </summary>
        private static Kits.KitKind s_kind;
        /// <summary>
        /// Overlay, label and button are built once and reused by later openings; closing only
        /// hides the overlay.
        /// </summary>
        private static GameObject s_overlay;
        private static TMP_Text s_ratioLabel;
        private static Button s_repairButton;
        /// <summary>
        /// Box items that already passed the filter, compared by reference, so each arriving item
        /// is checked once instead of on every Tick.
        /// </summary>
        private static readonly HashSet<ItemDrop.ItemData> s_knownItems = new HashSet<ItemDrop.ItemData>();
        /// <summary>
        /// Set by Open so that button diagnostics are written once on the following Tick rather
        /// than inside Open.
        /// </summary>
        private static bool s_pendingButtonLog;

        // InventoryGui 멤버: 쓰기는 클래스 내부에서 이루어지는데, 읽기보다 멤버가 먼저 선언됐다는 사실에 의존하지 않도록 직접 FieldRef를 구성한다.
        private static readonly AccessTools.FieldRef<InventoryGui, Container> s_currentContainerRef =
            BuildCurrentContainerRef();
        /// <summary>
        /// Null when reflection fails; ComputeDefaultOverlayPosition then measures from the panel
        /// bottom instead of the grid.
        /// </summary>
        private static readonly AccessTools.FieldRef<InventoryGui, InventoryGrid> s_containerGridRef =
            BuildContainerGridRef();
        /// <summary>
        /// Null when the method is missing or binding fails, which turns CloseVanillaContainerView
        /// into a no-op.
        /// </summary>
        private static readonly Action<InventoryGui> s_closeContainer =
            BuildCloseContainer();

        /// <summary>
        /// Failures are logged and turned into null so the static initializers above never throw.
        /// With a null ref, GetCurrentContainer returns null, which Tick treats as a mismatch and
        /// closes the window.
        /// </summary>
        private static AccessTools.FieldRef<InventoryGui, Container> BuildCurrentContainerRef()
        {
            try
            {
                return AccessTools.FieldRefAccess<InventoryGui, Container>("m_currentContainer");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[RepairKits] InventoryGui.m_currentContainer 리플렉션 접근 실패: {e}");
                return null;
            }
        }

        /// <summary>
        /// Returns null when the field ref could not be built.
        /// </summary>
        private static Container GetCurrentContainer(InventoryGui gui)
        {
            if (s_currentContainerRef == null) { return null; }
            return s_currentContainerRef(gui);
        }

        private static AccessTools.FieldRef<InventoryGui, InventoryGrid> BuildContainerGridRef()
        {
            try
            {
                return AccessTools.FieldRefAccess<InventoryGui, InventoryGrid>("m_containerGrid");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[RepairKits] InventoryGui.m_containerGrid 리플렉션 접근 실패: {e}");
                return null;
            }
        }

        /// <summary>
        /// Also guards a null gui, since ComputeDefaultOverlayPosition may pass one.
        /// </summary>
        private static InventoryGrid GetContainerGrid(InventoryGui gui)
        {
            if (s_containerGridRef == null || gui == null) { return null; }
            return s_containerGridRef(gui);
        }

        /// <summary>
        /// The instance method is bound as an open delegate whose single argument is the
        /// InventoryGui to act on. AccessTools.Method yielding null also gives a null delegate.
        /// </summary>
        private static Action<InventoryGui> BuildCloseContainer()
        {
            try
            {
                var method = AccessTools.Method(typeof(InventoryGui), "CloseContainer");
                return method != null ? AccessTools.MethodDelegate<Action<InventoryGui>>(method) : null;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[RepairKits] InventoryGui.CloseContainer 리플렉션 접근 실패: {e}");
                return null;
            }
        }

        /// <summary>
        /// Used only on the partial-repair path, where the game's own container view must be
        /// released before the box is destroyed.
        /// </summary>
        private static void CloseVanillaContainerView()
        {
            if (InventoryGui.instance != null && s_closeContainer != null)
            {
                s_closeContainer(InventoryGui.instance);
            }
        }

        /// <summary>
        /// True exactly while a spawned box is tracked.
        /// </summary>
        public static bool IsOpen { get { return s_box != null; } }

        /// <summary>
        /// Registers the template once; later calls return at the first check. The object is
        /// deactivated before components are added so they do not start up on the template itself.
        /// </summary>
        public static void RegisterPrefab()
        {
            if (s_boxTemplate != null) { return; }
            try
            {
                var go = new GameObject("TELVIVEL_RepairBox");
                go.SetActive(false);
                var netView = go.AddComponent<ZNetView>();
                // Not persistent, so spawned boxes are not kept as saved network objects.
                netView.m_persistent = false;

                var container = go.AddComponent<Container>();
                // One row of eight slots, so the row-major order used by OnRepairClicked is plain
                // left-to-right.
                container.m_width = 8;
                container.m_height = 1;
                container.m_privacy = Container.PrivacySetting.Public;
                // Kept alive when emptied, since repairs and returns empty it while the window is
                // still open.
                container.m_autoDestroyEmpty = false;
                container.m_name = "$telvivel_repairkit_window_title";

                // Registering with the Jotunn PrefabManager makes the template available to the
                // game's network scene like other prefabs.
                Jotunn.Managers.PrefabManager.Instance.AddPrefab(go);
                s_boxTemplate = go;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[RepairKits] 수리창 전용 상자 프리팹 등록 실패: {e}");
            }
        }

        /// <summary>
        /// Requires a registered template, a local player and the inventory GUI. An already open
        /// window is closed first, which returns its items, before a new box replaces it.
        /// </summary>
        public static void Open(ItemDrop.ItemData kit, Kits.KitKind kind)
        {
            if (s_boxTemplate == null || Player.m_localPlayer == null || InventoryGui.instance == null) { return; }
            if (IsOpen) { CloseInternal("새 창 열기"); }

            try
            {
                var player = Player.m_localPlayer;
                // Spawned at the player; Tick keeps moving it there while open.
                var go = UnityEngine.Object.Instantiate(s_boxTemplate, player.transform.position, Quaternion.identity);
                go.SetActive(true);

                var container = go.GetComponent<Container>();
                // A box without a Container or inventory is destroyed right away, and the static
                // state is left untouched.
                if (container == null || container.GetInventory() == null)
                {
                    Plugin.Log.LogError("[RepairKits] 수리창 상자 초기화 실패(Container/Inventory 없음).");
                    UnityEngine.Object.Destroy(go);
                    return;
                }

                // State is set before Show so that the container the GUI reports afterwards
                // matches s_box on the next Tick.
                s_boxInstance = go;
                s_box = container;
                s_kit = kit;
                s_kind = kind;
                s_knownItems.Clear();

                // Hands the box to the game's inventory GUI as its current container; Tick later
                // compares against this.
                InventoryGui.instance.Show(container, 1);
                // The overlay is built on the first successful open, then only re-shown.
                EnsureOverlay();
                s_overlay.SetActive(true);
                s_pendingButtonLog = true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[RepairKits] 수리창 열기 실패: {e}");
                // CloseInternal only cleans up when s_box was already assigned before the failure.
                CloseInternal("열기 실패");
            }
        }

        /// <summary>인벤토리 창이 열려 있고 대상 행위 추가 조건을 만족할 때만 키트 위 E(수리창 열기)를 소비한다.</summary>
        public static void HandleOpenHotkey()
        {
            // Gate order: inventory visible, hotkey pressed this frame, no repair window already
            // open.
            if (!InventoryGui.IsVisible()) { return; }
            if (!Config.RepairKitsConfig.OpenRepairWindowKey.Value.IsDown()) { return; }
            if (IsOpen) { return; }

            ItemDrop.ItemData item;
            Kits.KitDefinition def;
            // The hovered item must be in the player's inventory, and its drop prefab name must be
            // registered as a kit, which also yields its definition.
            if (!KitHoverTracker.TryGetHoveredPlayerInventoryItem(out item)) { return; }
            if (item?.m_dropPrefab == null || !Kits.KitItems.IsKit(item.m_dropPrefab.name, out def)) { return; }

            InventoryGui gui = InventoryGui.instance;
            // With another container showing, the key press is consumed and refused with a
            // message, so the game does not act on the same press.
            if (gui != null && gui.IsContainerOpen())
            {
                // 다른 상자가 열려 있으면 E 입력을 소비해 공식 경로(저장고)를 열지 않고 거부 메시지를 띄운다.
                ConsumeUseInput();
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, Localization.RepairKitsLocalization.Get("telvivel_repairkit_other_container_open"));
                if (Config.RepairKitsConfig.EnableDiagnosticLogs.Value)
                {
                    Plugin.Log.LogInfo($"[RepairKits:수리창] 열기 요청 키트={def.PrefabId} 결과=거부(다른 상자 열림)");
                }
                return;
            }

            // Input is consumed before Open so the same press cannot also reach the game's
            // nearby-container use.
            ConsumeUseInput();
            Open(item, def.Kind);
            if (Config.RepairKitsConfig.EnableDiagnosticLogs.Value)
            {
                Plugin.Log.LogInfo($"[RepairKits:수리창] 열기 요청 키트={def.PrefabId} 결과=열림");
            }
        }

        private static void ConsumeUseInput()
        {
            // 사용(E) 버튼을 현재 프레임에서 소비해 공식 가까운 컨테이너가 같은 입력으로 열리는 것을 막는다.
            ZInput.ResetButtonStatus("Use");
        }

        /// <summary>
        /// Does nothing while closed; otherwise validates the window, then filters and relabels.
        /// </summary>
        public static void Tick()
        {
            if (!IsOpen) { return; }

            // One-shot diagnostics requested by Open.
            if (s_pendingButtonLog)
            {
                s_pendingButtonLog = false;
                LogButtonDiagnostics();
            }

            var player = Player.m_localPlayer;
            // Closes when the player or GUI is gone, or the GUI's current container is no longer
            // this box, for example after the inventory was closed or another container shown.
            if (player == null || InventoryGui.instance == null || GetCurrentContainer(InventoryGui.instance) != s_box)
            {
                CloseInternal("GUI 닫힘/불일치");
                return;
            }
            // Reference membership check. If the kit was dropped, moved or destroyed, the window
            // closes and its items come back.
            if (s_kit != null && !player.GetInventory().GetAllItems().Contains(s_kit))
            {
                s_kit = null;
                CloseInternal("키트 사라짐");
                return;
            }

            // 창을 연 존재가 움직이면 상자 오브젝트(view source)도 같은 존재 위치로 따라가도록 동기화한다.
            if (s_boxInstance != null)
            {
                s_boxInstance.transform.position = player.transform.position;
            }

            // Filtering runs before the label so the displayed total counts only accepted items.
            EnforceFilter(player);
            UpdateRatioLabel();
        }

        /// <summary>
        /// 인벤토리 참조를 직접 비교해 직전 인식과 달라진 아이템만 새 추가로 판정한다.
        /// </summary>
        private static void EnforceFilter(Player player)
        {
            // Iterates over a snapshot because rejected items are removed from the box during the
            // loop. The category is tested before damage, so a damaged item of another category
            // gets the wrong-category message.
            foreach (var item in s_box.GetInventory().GetAllItems().ToList())
            {
                if (s_knownItems.Contains(item)) { continue; }
                string reason = null;
                if (Classification.Classify(item) != s_kind)
                {
                    reason = "telvivel_repairkit_wrong_category";
                }
                else if (!RepairService.IsDamaged(item))
                {
                    reason = "telvivel_repairkit_not_damaged";
                }
                if (reason != null)
                {
                    s_box.GetInventory().RemoveItem(item);
                    // A rejected item goes back to the player's inventory, and a centered message
                    // gives the reason.
                    player.GetInventory().AddItem(item);
                    player.Message(MessageHud.MessageType.Center, Localization.RepairKitsLocalization.Get(reason));
                }
                else
                {
                    s_knownItems.Add(item);
                }
            }

            // Drops known items that have left the box, so an item taken out and put back is
            // checked again.
            var currentSet = new HashSet<ItemDrop.ItemData>(s_box.GetInventory().GetAllItems());
            s_knownItems.RemoveWhere(i => !currentSet.Contains(i));
        }

        /// <summary>
        /// Shows missing durability summed over box items against the kit's remaining durability,
        /// each rounded up. Example: items missing 12.3 and 5.0 give 17.3, shown as 18; a kit at
        /// 15.2 shows 16; since 18 &gt; 16 the label reads "18/16" with 18 in red.
        /// </summary>
        private static void UpdateRatioLabel()
        {
            if (s_ratioLabel == null) { return; }
            float missingTotal = 0f;
            foreach (var item in s_box.GetInventory().GetAllItems())
            {
                missingTotal += Mathf.Max(0f, item.GetMaxDurability() - item.m_durability);
            }
            float kitHp = s_kit != null ? Mathf.Max(0f, s_kit.m_durability) : 0f;
            int missingDisplay = Mathf.CeilToInt(missingTotal);
            int kitHpDisplay = Mathf.CeilToInt(kitHp);
            s_ratioLabel.text = missingDisplay > kitHpDisplay
                ? $"<color=red>{missingDisplay}</color>/{kitHpDisplay}"
                : $"{missingDisplay}/{kitHpDisplay}";
        }

        /// <summary>
        /// Ignores clicks while either Ctrl key is held and clicks with no open window or no kit.
        /// </summary>
        private static void OnRepairClicked()
        {
            // Ctrl 키가 눌린 클릭은 게임 메뉴 단축키로 보고 수리하지 않는다.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                return;
            }
            if (!IsOpen || s_kit == null) { return; }

            // Sorts by row-major slot index x + y * width; with width 8, slot (3,0) gets 3 and is
            // repaired before slot (5,0).
            int gridWidth = s_box.GetInventory().GetWidth();
            var items = s_box.GetInventory().GetAllItems()
                .OrderBy(i => i.m_gridPos.x + i.m_gridPos.y * gridWidth).ToList();

            // With an empty box or nothing damaged, a message is shown and the kit is not touched.
            if (items.Count == 0 || !items.Any(RepairService.IsDamaged))
            {
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, Localization.RepairKitsLocalization.Get("telvivel_repairkit_nothing_to_repair"));
                return;
            }

            // Every item is passed to RepairService in slot order, so earlier slots draw on the
            // kit first.
            foreach (var item in items)
            {
                RepairService.Repair(item, s_kit);
            }

            // Anything still damaged after the pass is taken to mean the kit ran out. The kit is
            // removed from the player's inventory, the game's container view is released, and
            // CloseInternal returns the items.
            if (items.Any(RepairService.IsDamaged))
            {
                if (Player.m_localPlayer != null)
                {
                    Player.m_localPlayer.GetInventory().RemoveItem(s_kit);
                }
                s_kit = null;
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, Localization.RepairKitsLocalization.Get("telvivel_repairkit_partial_kit_depleted"));
                // 공식 `CloseContainer`로 현재 컨테이너 뷰를 직접 해제한다.
                CloseVanillaContainerView();
                CloseInternal("키트 소진(부분 수리)");
                return;
            }

            // 완전 수리만 상자를 연 채로 둔다. 부분 수리 뒤 남은 장비는 강제 반환(닫기 경로)에 맡긴다.
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, Localization.RepairKitsLocalization.Get("telvivel_repairkit_all_repaired"));
            // On full repair the items are moved from the box back into the player's inventory.
            // Items that do not fit stay in the box, and the known set is trimmed to them.
            if (Player.m_localPlayer != null)
            {
                Player.m_localPlayer.GetInventory().MoveAll(s_box.GetInventory());
                var remaining = new HashSet<ItemDrop.ItemData>(s_box.GetInventory().GetAllItems());
                s_knownItems.RemoveWhere(i => !remaining.Contains(i));
            }

            // 키트가 소진되었으면 즉시 소멸시킨다.
            if (s_kit != null && RepairService.IsKitDepleted(s_kit) && Player.m_localPlayer != null)
            {
                Player.m_localPlayer.GetInventory().RemoveItem(s_kit);
                s_kit = null;
            }

            // Refreshes right away instead of waiting for the next Tick.
            UpdateRatioLabel();
        }

        /// <summary>플레이어 사망 등 외부 이벤트로 열려 있는 수리창 상자를 강제로 닫는다(아이템 반환 포함).</summary>
        public static void ForceCloseIfOpen(string reason)
        {
            // Entry point for other code; a no-op when no window is open.
            if (IsOpen) { CloseInternal(reason); }
        }

        /// <summary>
        /// Safe to call repeatedly, since it returns once s_box is null. It returns or drops every
        /// box item, destroys the instance and resets all window state.
        /// </summary>
        private static void CloseInternal(string reason)
        {
            if (s_box == null) { return; }

            // Captured locally because the statics are cleared at the end.
            var box = s_box;
            var boxInstance = s_boxInstance;
            // Drops land at the player; without one, at the box, and without that, at the world
            // origin.
            var dropPos = Player.m_localPlayer != null
                ? Player.m_localPlayer.transform.position
                : (boxInstance != null ? boxInstance.transform.position : Vector3.zero);
            int returned = 0, dropped = 0;

            try
            {
                // 여유가 있으면 플레이어 가방으로 되돌리고,
                // 가방이 가득 차서 되돌리지 못한 장비는 떨어뜨려 어떤 경우에도 소실을 막는다.
                var boxInv = box.GetInventory();
                var playerInv = Player.m_localPlayer != null ? Player.m_localPlayer.GetInventory() : null;
                foreach (var item in boxInv.GetAllItems().ToList())
                {
                    // AddItem reports whether the item fit. Only on success is it removed from the
                    // box and counted as returned.
                    bool movedBack = playerInv != null && playerInv.AddItem(item);
                    if (movedBack)
                    {
                        boxInv.RemoveItem(item);
                        returned++;
                        continue;
                    }

                    // Items that did not fit are dropped at dropPos, then removed from the box.
                    DropItemSafely(item, dropPos);
                    boxInv.RemoveItem(item);
                    dropped++;
                }

                // Second pass for anything the box still lists after the first loop; it is logged
                // as an error and dropped too.
                var stragglers = boxInv.GetAllItems().ToList();
                if (stragglers.Count > 0)
                {
                    Plugin.Log.LogError($"[RepairKits] 수리창 상자에 아이템 {stragglers.Count}개가 남아 있어 강제로 바닥에 떨어뜨립니다.");
                    foreach (var item in stragglers)
                    {
                        DropItemSafely(item, dropPos);
                        boxInv.RemoveItem(item);
                        dropped++;
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[RepairKits] 수리창 닫기(반환/드랍) 처리 중 오류: {e}");
            }

            // The player is told only when at least one item ended up on the ground.
            if (dropped > 0)
            {
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, Localization.RepairKitsLocalization.Get("telvivel_repairkit_inventory_full_dropped"));
            }

            try
            {
                // Uses ZNetScene.Destroy when a network scene exists, otherwise a plain Unity
                // destroy.
                if (boxInstance != null)
                {
                    // ZNetScene이 있으면 공식 ZNetScene.Destroy로 제거한다.
                    if (ZNetScene.instance != null) { ZNetScene.instance.Destroy(boxInstance); }
                    else { UnityEngine.Object.Destroy(boxInstance); }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[RepairKits] 수리창 상자 파괴 중 오류: {e}");
            }

            // The count reflects what the captured box's inventory still reports after cleanup.
            if (Config.RepairKitsConfig.EnableDiagnosticLogs.Value)
            {
                int restCount = box.GetInventory()?.GetAllItems()?.Count ?? 0;
                Plugin.Log.LogInfo($"[RepairKits:수리창] 닫힘 이유={reason} 돌려줌={returned}개 바닥={dropped}개 남음={restCount}개");
            }

            // Clearing s_box here is what makes IsOpen false; the overlay is hidden, not
            // destroyed, for reuse.
            s_boxInstance = null;
            s_box = null;
            s_kit = null;
            s_knownItems.Clear();
            if (s_overlay != null) { s_overlay.SetActive(false); }
        }

        /// <summary>
        /// Drops the whole stack. Items without a drop prefab are skipped, and exceptions are
        /// logged so one bad item does not stop the caller's loop.
        /// </summary>
        private static void DropItemSafely(ItemDrop.ItemData item, Vector3 position)
        {
            try
            {
                if (item?.m_dropPrefab == null) { return; }
                ItemDrop.DropItem(item, item.m_stack, position, Quaternion.identity);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[RepairKits] 장비를 바닥에 떨어뜨리는 중 오류({item?.m_shared?.m_name}): {e}");
            }
        }

        /// <summary>
        /// Builds the overlay once under the GUI's container panel as a 260 by 70 box centered on
        /// the panel, with a RepairOverlayDragHandler attached.
        /// </summary>
        private static void EnsureOverlay()
        {
            if (s_overlay != null) { return; }
            var ig = InventoryGui.instance;
            RectTransform panel = ig.m_container;
            if (panel == null) { return; }

            s_overlay = new GameObject("TELVIVEL_RepairOverlay", typeof(RectTransform));
            s_overlay.transform.SetParent(panel.transform, false);
            var overlayRt = s_overlay.GetComponent<RectTransform>();
            overlayRt.anchorMin = new Vector2(0.5f, 0.5f);
            overlayRt.anchorMax = new Vector2(0.5f, 0.5f);
            overlayRt.pivot = new Vector2(0.5f, 0.5f);
            overlayRt.sizeDelta = new Vector2(260f, 70f);
            s_overlay.AddComponent<RepairOverlayDragHandler>();

            if (ig.m_containerName != null)
            {
                // The label is cloned from the container title so it keeps the game's text style;
                // it spans the overlay's top edge, 4 units down and 30 tall.
                var labelGo = UnityEngine.Object.Instantiate(ig.m_containerName.gameObject, s_overlay.transform);
                labelGo.name = "RatioLabel";
                labelGo.SetActive(true);
                var labelRt = labelGo.GetComponent<RectTransform>();
                labelRt.anchorMin = new Vector2(0f, 1f);
                labelRt.anchorMax = new Vector2(1f, 1f);
                labelRt.pivot = new Vector2(0.5f, 1f);
                labelRt.anchoredPosition = new Vector2(0f, -4f);
                labelRt.sizeDelta = new Vector2(0f, 30f);
                s_ratioLabel = labelGo.GetComponent<TMP_Text>();
                if (s_ratioLabel != null)
                {
                    s_ratioLabel.alignment = TextAlignmentOptions.Center;
                    s_ratioLabel.text = "0/0";
                }
            }

            if (ig.m_repairButton != null)
            {
                // The button is cloned from the game's repair button and pinned 40 units below the
                // overlay's top center.
                var btnGo = UnityEngine.Object.Instantiate(ig.m_repairButton.gameObject, s_overlay.transform);
                btnGo.name = "RepairButton";
                btnGo.SetActive(true);
                var btnRt = btnGo.GetComponent<RectTransform>();
                btnRt.anchorMin = new Vector2(0.5f, 1f);
                btnRt.anchorMax = new Vector2(0.5f, 1f);
                btnRt.pivot = new Vector2(0.5f, 1f);
                btnRt.anchoredPosition = new Vector2(0f, -40f);
                s_repairButton = btnGo.GetComponent<Button>();
                if (s_repairButton != null)
                {
                    // 복제한 버튼에는 원래 창이 연결한 클릭 리스너가 그대로 남아 같은 핸들러가 두 번 실행된다. 전체 교체로 중복을 제거한다.
                    s_repairButton.onClick = new Button.ButtonClickedEvent();
                    s_repairButton.onClick.AddListener(OnRepairClicked);
                    s_repairButton.interactable = true;
                }
                // The cloned caption is replaced with the localized repair text.
                var btnText = btnGo.GetComponentInChildren<TMP_Text>();
                if (btnText != null) { btnText.text = Localization.RepairKitsLocalization.Get("telvivel_repairkit_repair_button"); }

                // 원본 버튼의 빛(Glow)은 커스텀 수리창에서 의미가 없으므로 비활성화한다.
                var glow = btnGo.transform.Find("Glow");
                if (glow != null) { glow.gameObject.SetActive(false); }
            }

            // Placement runs last, after the children are laid out inside the overlay.
            ApplyOverlayPositionFromConfig();
        }

        /// <summary>구성 값이 있으면 복원하고 없거나 잘못되었으면 계산한 기본값으로 배치한다(창 이동 유지).</summary>
        public static void ApplyOverlayPositionFromConfig()
        {
            // Does nothing until EnsureOverlay has built the overlay.
            if (s_overlay == null) { return; }
            var rt = s_overlay.GetComponent<RectTransform>();
            if (rt == null) { return; }

            string raw = Config.RepairKitsConfig.RepairOverlayPosition.Value;
            Vector2 saved;
            // A saved value such as "12.5,-40" restores anchoredPosition (12.5, -40); an empty or
            // unparsable value falls back to the computed default.
            if (!string.IsNullOrEmpty(raw) && TryParsePosition(raw, out saved))
            {
                rt.anchoredPosition = saved;
                return;
            }

            rt.anchoredPosition = ComputeDefaultOverlayPosition();
        }

        /// <summary>
        /// Needs exactly two comma-separated invariant-culture floats. "1,2,3" and "1.5" both fail,
        /// leaving value at zero and returning false.
        /// </summary>
        private static bool TryParsePosition(string raw, out Vector2 value)
        {
            value = default(Vector2);
            var parts = raw.Split(',');
            if (parts.Length != 2) { return false; }
            float x, y;
            if (!float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                return false;
            }
            value = new Vector2(x, y);
            return true;
        }

        /// <summary>
        /// 컨테이너 패널 내부 로컬 좌표로 계산하되 중앙(X=0) 정렬한다.
        /// 세로는 인벤토리 격자(또는 미러 영역) 하단부터 "모두 모으기" 버튼(또는 패널) 상단까지의 빈 공간 정중앙에 둔다.
        /// </summary>
        private static Vector2 ComputeDefaultOverlayPosition()
        {
            // Without a panel the default is (0,0).
            var gui = InventoryGui.instance;
            RectTransform panel = gui != null ? gui.m_container : null;
            if (panel == null) { return Vector2.zero; }

            InventoryGrid grid = GetContainerGrid(gui);
            RectTransform gridRt = grid != null ? grid.GetComponent<RectTransform>() : null;
            // The bottom of the container grid, or the panel bottom when the grid cannot be
            // reached.
            float gridBottomY = gridRt != null ? GetWorldBottomY(gridRt) : GetWorldBottomY(panel);

            // 두 버튼(`m_takeAllButton`, `m_stackAllButton`) 중 더 높은 상단 기준점을 사용한다.
            var buttonTopYs = new List<float>();
            RectTransform takeAll = (gui.m_takeAllButton != null) ? gui.m_takeAllButton.GetComponent<RectTransform>() : null;
            RectTransform stackAll = (gui.m_stackAllButton != null) ? gui.m_stackAllButton.GetComponent<RectTransform>() : null;
            if (takeAll != null) { buttonTopYs.Add(GetWorldTopY(takeAll)); }
            if (stackAll != null) { buttonTopYs.Add(GetWorldTopY(stackAll)); }
            // Ceiling is the highest button top plus 12, else the panel bottom plus 12. Example:
            // grid bottom 300 and ceiling 200 + 12 = 212 give worldY = 256.
            float ceilingY = (buttonTopYs.Count > 0) ? buttonTopYs.Max() + 12f : GetWorldBottomY(panel) + 12f;

            float worldY = (gridBottomY + ceilingY) * 0.5f;
            float worldX = GetWorldCenterX(panel);
            // The world point is converted into the panel's local space, which is what
            // anchoredPosition is compared against here.
            var worldPoint = new Vector3(worldX, worldY, panel.position.z);
            Vector3 local = panel.InverseTransformPoint(worldPoint);
            return new Vector2(local.x, local.y);
        }

        /// <summary>
        /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0 gives
        /// the bottom edge.
        /// </summary>
        private static float GetWorldBottomY(RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return corners[0].y;
        }

        /// <summary>
        /// Index 1 is the top-left corner, giving the top edge.
        /// </summary>
        private static float GetWorldTopY(RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return corners[1].y;
        }

        /// <summary>
        /// Midpoint of the bottom-left and top-right x values.
        /// </summary>
        private static float GetWorldCenterX(RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return (corners[0].x + corners[2].x) * 0.5f;
        }

        /// <summary>
        /// Only logs when diagnostic logging is on. Without a RectTransform the corners stay zero,
        /// so the size is reported as 0x0.
        /// </summary>
        private static void LogButtonDiagnostics()
        {
            if (!Config.RepairKitsConfig.EnableDiagnosticLogs.Value) { return; }
            if (s_repairButton == null)
            {
                Plugin.Log.LogWarning($"[RepairKits:수리창] 버튼 상태 — 버튼 오브젝트가 없습니다.");
                return;
            }
            var go = s_repairButton.gameObject;
            var rt = go.GetComponent<RectTransform>();
            var corners = new Vector3[4];
            if (rt != null) { rt.GetWorldCorners(corners); }
            float w = corners[2].x - corners[0].x, h = corners[1].y - corners[0].y;
            Plugin.Log.LogInfo($"[RepairKits:수리창] 버튼 상태 켜짐={go.activeInHierarchy} 부모={GetHierarchyPath(go.transform)} "
                + $"화면좌표=({corners[0].x:F0},{corners[0].y:F0})-({corners[2].x:F0},{corners[2].y:F0}) "
                + $"크기={w:F0}x{h:F0} 클릭가능={s_repairButton.interactable}");
        }

        /// <summary>
        /// Builds a root-first path by prepending each parent's name, for example
        /// "A/B/RepairButton".
        /// </summary>
        private static string GetHierarchyPath(Transform t)
        {
            var sb = new StringBuilder(t.name);
            Transform p = t.parent;
            while (p != null) { sb.Insert(0, p.name + "/"); p = p.parent; }
            return sb.ToString();
        }
    }
}
