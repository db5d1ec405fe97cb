/*
 * Keeps one item panel's items by tag, and three instances register themselves at start by
 * GameObject name as MainInventory, Below or Container. Selection is exclusive across them:
 * SelectItem in one clears the other two, then picks a single item, toggles one while MultiSelect
 * is held, or takes a range from the previous pick while BulkSelect is held. Each selected item
 * carries an overlay made from SelectionPrefab, which DeselectItem finds again by its clone name.
 * The action methods work on SelectedItems and open the quantity menu when a single stack of more
 * than one is chosen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

public class Inventory : MonoBehaviour, IEnumerable
{


    public GameObject InvPanel;
    public GameObject ItemPrefab;
    public GameObject SelectionPrefab;
    public QuantitySelect QuantitySelectMenu;

    public static bool BulkSelect;
    public static bool MultiSelect;
    public static int ContainerTag;

    Dictionary<int, Item> items = new Dictionary<int, Item>();
    [HideInInspector] public List<Item> SelectedItems = new List<Item>();

    public static Inventory Below;
    public static Inventory Container;
    public static Inventory MainInventory;
    
    Item last_selected;

    /// <summary>
    /// Returns null for an unknown tag instead of throwing.
    /// </summary>
    public Item this[int tag] {
        get {
            if (items.ContainsKey(tag))
                return items[tag];
            else
                return null;
        }
    }

    /// <summary>
    /// Range selection walks the items in this order.
    /// </summary>
    public IEnumerator GetEnumerator() {
        return items.Values.GetEnumerator();
    }

    // Start is called before the first frame update
    void Start()
    {
        if (gameObject.name == "Inventory") {
            MainInventory = this;
        } else if (gameObject.name == "Below") {
            Below = this;
        } else {
            Container = this;
        }
    }

    public void AddItem(int tag, Item item) {
        // Dictionary.Add throws on a tag that is already present; with worldPositionStays false,
        // the item keeps its local layout under the panel.
        items.Add(tag, item);
        item.transform.SetParent(InvPanel.transform, false);

        /* Select first item when entering new floor in inventory */
        if (this == Below && items.Count == 1)
            SelectItem(item);
    }

    public void RemoveItem(int tag) {

        // Deselecting first removes the overlay and the SelectedItems entry, so no selection
        // refers to a destroyed item; an unknown tag does nothing.
        if (items.ContainsKey(tag)) {

            if (SelectedItems.Contains(items[tag]))
                DeselectItem(items[tag]);

            Destroy(items[tag].gameObject);
            items.Remove(tag);
        }
    }

    public void Clear() {
        foreach (Item item in this)
            Destroy(item.gameObject);

        items.Clear();

        SelectedItems.Clear();
    }

    public bool Contains(int tag) {
        return items.ContainsKey(tag);
    }

    public void SelectItem(Item item) {

        List<Item> new_selections = new List<Item>();

        // Below is used without a null check in two branches, so it must be registered before
        // items are selected elsewhere.
        if (this == MainInventory) {
            Below.DeselectAll();
            Container?.DeselectAll();
        } else if (this == Below) {
            MainInventory?.DeselectAll();
            Container?.DeselectAll();
        } else {
            MainInventory?.DeselectAll();
            Below.DeselectAll();
        }

        // Collects from whichever of last_selected and item comes first up to the other, both
        // included; with A, B, C, D, last B and a click on D, it adds B, C and D. If last_selected
        // isn't in this inventory, the walk runs from item to the end. Earlier selections here are
        // kept.
        if (BulkSelect && last_selected != null) {

            bool selected = false;

            foreach (Item i in this) {

                if (!selected) {

                    if (i == last_selected) {
                        selected = true;
                        new_selections.Add(i);
                    }
                    else if (!selected && i == item) {
                        selected = true;
                        new_selections.Add(i);
                    }

                    // A click on the last selected item is a range of one
                    if (selected && item == last_selected)
                        break;
                }
                else {
                    if (i == last_selected || i == item) {
                        new_selections.Add(i);
                        break;
                    }

                    new_selections.Add(i);
                }
            }
            last_selected = item;

        }
        else if (MultiSelect) {

            // In multi mode, a click on a selected item unselects it and leaves last_selected
            // unchanged.
            if (SelectedItems.Contains(item)) {
                DeselectItem(item);
                return;
            }

            new_selections.Add(item);
            last_selected = item;
        }
        else {
            DeselectAll();
            new_selections.Add(item);
            last_selected = item;
        }

        foreach (Item i in new_selections) {
            add_selection(i);
        }
    }

    private void add_selection(Item item) {

        // Already selected items are skipped, so overlapping ranges get no second overlay.
        if (!SelectedItems.Contains(item)) {

            SelectedItems.Add(item);

            var selection = Instantiate(SelectionPrefab);
            selection.transform.SetParent(item.transform, false);
        
            var rect = selection.GetComponent<RectTransform>();
            // Zero offsets make the overlay's rect equal its anchors inside the item.
            rect.offsetMax = new Vector2(0, 0);
            rect.offsetMin = new Vector2(0, 0);

        }
    }

    public void DeselectItem(Item item) {
        if (SelectedItems.Contains(item)) {

            for (int i = 0; i < item.transform.childCount; i++) {
                // Instantiate names a copy after the prefab plus "(Clone)", which is how the
                // overlay is told apart from the item's other children.
                if (item.transform.GetChild(i).gameObject.name == SelectionPrefab.name + "(Clone)") {
                    Destroy(item.transform.GetChild(i).gameObject);
                    break;
                }
            }

            SelectedItems.Remove(item);
        }
    }

    public void DeselectAll() {
        // Runs backwards because DeselectItem removes from the list being walked.
        for (int i = SelectedItems.Count - 1; i >= 0; i--) {
            DeselectItem(SelectedItems[i]);
        }
    }

    public void DropSelected(InputAction.CallbackContext context) {

        /* Multi selection doesn't work with item amounts */
        if (SelectedItems.Count > 1) {
            foreach (Item item in SelectedItems)
                item.Drop(item.Nrof);
        }
        else if (SelectedItems.Count == 1) {
            Item item = SelectedItems[0];
            // A stack of one is dropped at once; larger stacks open the quantity menu with the
            // stack size as its limit and item.Drop as the action to run.
            if (item.Nrof == 1) {
                item.Drop(1);
                return;
            }
            
            QuantitySelectMenu.gameObject.SetActive(true);
            QuantitySelectMenu.Setup(item.Nrof, "drop", item.Drop);
        }
    }

    public void ApplySelected(InputAction.CallbackContext context) {
        foreach (Item item in SelectedItems) {
            item.Apply();
        }
    }

    public void GetSelected(InputAction.CallbackContext context) {

        /* Multi selection doesn't work with item amounts */
        if (SelectedItems.Count > 1) {
            foreach (Item item in SelectedItems)
                item.Get(Player.PlayerTag, item.Nrof);
        }
        else if (SelectedItems.Count == 1) {
            Item item = SelectedItems[0];
            if (item.Nrof == 1) {
                item.Get(Player.PlayerTag, 1);
                return;
            }

            QuantitySelectMenu.gameObject.SetActive(true);
            QuantitySelectMenu.Setup(item.Nrof, "pick up", item.Get, Player.PlayerTag);
        }
    }

    public void ExamineSelected(InputAction.CallbackContext context) {
        // Examining needs exactly one selected item.
        if (SelectedItems.Count != 1) {
            return;
        }

        var selected_item = SelectedItems[0];
        selected_item.Examine();
    }

    public void GetAll() {
        // Takes from Below, whichever inventory this is called on.
        foreach (Item item in Below) {
            item.Get(Player.PlayerTag, item.Nrof);
        }
    }

    public void BagSelected(InputAction.CallbackContext context) {
        foreach (Item item in SelectedItems) {
            item.Get(ContainerTag, item.Nrof);
        }
    }

    public void BagAll() {
        foreach (Item item in Below) {
            item.Get(ContainerTag, item.Nrof);
        }
    }

    public void SetQuickslot(InputAction.CallbackContext context) {

        // Acts on release of the key, and only while this panel is active.
        if (!this.gameObject.activeInHierarchy || !context.canceled)
            return;

        if (SelectedItems.Count == 0)
            return;

        // The slot number is the key's scan code minus 59, and the first selected item is placed
        // there.
        int num = ((KeyControl)context.control).scanCode - 59;

        Global.IngameMenus.QuickBar.SetSlot(num, SelectedItems[0]);
    }
}
