/*
 * Unity's EventSystem calls OnDrag on each pointer move during a drag and OnEndDrag once on
 * release. Both methods work on the RectTransform of the same GameObject and do nothing without
 * one. The config is written only on release, so the file is not saved on every frame of the drag.
 */
using RepairKits.Config;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RepairKits.Repair
{
    // 수리창 표시(비율/수리 버튼)를 끌어서 옮긴다. 놓으면 위치를 "x,y"(InvariantCulture)로 RepairOverlayPosition 에 저장해
    // 다음 시작 때 ApplyOverlayPositionFromConfig 가 복원한다.
    internal sealed class RepairOverlayDragHandler : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        public void OnDrag(PointerEventData eventData)
        {
            var rt = GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.anchoredPosition += eventData.delta;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            try
            {
                var rt = GetComponent<RectTransform>();
                if (rt == null)
                {
                    return;
                }
                Vector2 pos = rt.anchoredPosition;
                // Example: a position of (120.5, -40) is stored as "120.5,-40". Invariant culture
                // keeps a comma decimal from clashing with the separator.
                RepairKitsConfig.RepairOverlayPosition.Value =
                    pos.x.ToString(CultureInfo.InvariantCulture) + "," + pos.y.ToString(CultureInfo.InvariantCulture);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"[RepairKits] 수리창 위치 저장 중 오류: {ex}");
            }
        }
    }
}
