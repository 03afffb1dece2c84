// Stand-in for the survival game's inventory screen (global namespace): the bag and container grids, item
// tooltips and the container panel with its title, buttons and grid. Plain layout, no rendering. Not the game.
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Imitates the inventory screen as plain layout: InventoryGui.Awake builds the player grid, the
/// container panel with its name label, grid, take-all and stack-all buttons, and a repair button
/// with Text and Glow children; Show points the player grid at the local player's bag and, given a
/// container, the container grid at its inventory; Hide clears both the container and the tooltip;
/// hovering an item writes its localized name and description into the grid's tooltip.
/// </summary>
public class UITooltip : MonoBehaviour
{
    private static UITooltip m_current;
    public string m_text = "";

    internal void OnHoverStart() { m_current = this; }
    internal static void HideTooltip() { m_current = null; }
}

public class InventoryGrid : MonoBehaviour
{
    internal Inventory m_inventory;
    private UITooltip m_tooltip;

    private void Awake() { m_tooltip = gameObject.AddComponent<UITooltip>(); }

    public Inventory GetInventory() { return m_inventory; }

    /// <summary>The pointer rests on an item of this grid (null: on nothing): its tooltip is built and shown.</summary>
    public void Hover(ItemDrop.ItemData item)
    {
        if (item == null) { UITooltip.HideTooltip(); return; }
        CreateItemTooltip(item, m_tooltip);
        m_tooltip.OnHoverStart();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip)
    {
        tooltip.m_text = Localization.instance.Localize(item.m_shared.m_name + "\n" + item.m_shared.m_description);
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_container;
    public TMP_Text m_containerName;
    public Button m_repairButton, m_takeAllButton, m_stackAllButton;
    public InventoryGrid m_playerGrid;
    private InventoryGrid m_containerGrid;
    private Container m_currentContainer;
    private bool m_visible;

    // Panel 570x300 at the origin; the container grid ends at y 25, the take-all and stack-all buttons top at y -100.
    private void Awake()
    {
        instance = this;
        m_playerGrid = Child(transform, "PlayerGrid", 0f, 300f, 570f, 300f, typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        m_container = Child(transform, "Container", 0f, 0f, 570f, 300f).GetComponent<RectTransform>();
        m_containerName = Child(m_container, "container_name", 0f, 130f, 400f, 30f, typeof(TMP_Text)).GetComponent<TMP_Text>();
        m_containerGrid = Child(m_container, "ContainerGrid", 0f, 60f, 510f, 70f, typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        m_takeAllButton = Child(m_container, "TakeAll", -100f, -120f, 150f, 40f, typeof(Button)).GetComponent<Button>();
        m_stackAllButton = Child(m_container, "StackAll", 100f, -120f, 150f, 40f, typeof(Button)).GetComponent<Button>();
        GameObject repair = Child(m_container, "RepairButton", 240f, 130f, 60f, 60f, typeof(Button));
        Child(repair.transform, "Text", 0f, 0f, 60f, 20f, typeof(TMP_Text)).GetComponent<TMP_Text>().text = "Repair";
        Child(repair.transform, "Glow", 0f, 0f, 70f, 70f);
        m_repairButton = repair.GetComponent<Button>();
    }

    private static GameObject Child(Transform parent, string name, float x, float y, float w, float h, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        foreach (Type t in components) { go.AddComponent(t); }
        return go;
    }

    public static bool IsVisible() { return instance != null && instance.m_visible; }

    public void Show(Container container, int activeGroup)
    {
        m_visible = true;
        m_playerGrid.m_inventory = Player.m_localPlayer?.GetInventory();
        if (container == null) { return; }
        m_currentContainer = container;
        m_containerGrid.m_inventory = container.GetInventory();
        m_containerName.text = Localization.instance.Localize(container.m_name);
    }

    public void Hide()
    {
        m_visible = false;
        UITooltip.HideTooltip();
        CloseContainer();
    }

    public bool IsContainerOpen() { return m_currentContainer != null; }

    private void CloseContainer()
    {
        m_currentContainer = null;
        m_containerGrid.m_inventory = null;
    }
}
