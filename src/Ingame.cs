/*
 * Drives the in-game HUD: one component publishes its panel references into Global, and the menu
 * bar, quick bar and stat panel reach each other through that shared Global.IngameMenus. The menu
 * bar collapses or expands its entries and toggles the panels. The quick bar uses a spell or item
 * when a slot key is released. The stat panel fills its labels from the player's stat fields by
 * reflection.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;


/// <summary>
/// Holds the panel references; nothing can reach them through Global.IngameMenus until this
/// component's Start has run.
/// </summary>
public class IngameMenus : MonoBehaviour
{
    public SpellList SpellList;
    public QuickBar QuickBar;
    public Equipment InvEquip;
    public StatMenu StatMenu;
    public TargetPanel TargetPanel;

    void Start ()
    {
        Global.IngameMenus = this;
    }
}

public class MenuBar : MonoBehaviour
{
    public RectTransform MenuEntry;

    void Start ()
    {
        Menu_Click();
    }

    public void Logout_Click ()
    {
        Global.Network?.Disconnect();
        SceneSwitcher.LoadMenuScene();
    }

    bool show_menu = true;
    /// <summary>
    /// Flips show_menu, then sizes every child after the first: child 0 is the toggle button, and
    /// each other entry gets the button's height when shown or zero height when hidden. Start calls
    /// this once, so the initial true value leaves the menu collapsed.
    /// </summary>
    public void Menu_Click ()
    {
        RectTransform MenuButton = transform.GetChild(0).GetComponent<RectTransform>();
        show_menu = !show_menu;

        for (int i = 1; i < transform.childCount; i++)
        {
            var entry = transform.GetChild(i).GetComponent<RectTransform>();

            if (show_menu)
            {
                entry.sizeDelta = new Vector2(entry.sizeDelta.x, MenuButton.sizeDelta.y);
            } else {
                entry.sizeDelta = new Vector2(entry.sizeDelta.x, 0);
            }
        }
    }

    public void Inventory_Click ()
    {
        Global.IngameMenus.InvEquip.Toggle();
    }

    public void Stats_Click ()
    {
        Global.IngameMenus.StatMenu.Toggle();
    }

    public void Spells_Click ()
    {
        Global.IngameMenus.SpellList.Toggle();
    }
}

public class QuickBar : MonoBehaviour
{
    public static readonly byte NUM_SLOTS = 8;
    public Image[] Slots = new Image[NUM_SLOTS];

    private Spell[] spells = new Spell[NUM_SLOTS];
    private Item[] items = new Item[NUM_SLOTS];

    /// <summary>
    /// A slot holds either a spell or an item, so setting one clears the other at the same index.
    /// </summary>
    public void SetSlot (int slot, Spell spell)
    {
        Slots[slot].sprite = spell.Sprite;
        spells[slot] = spell;
        items[slot] = null;
    }

    public void SetSlot (int slot, Item item)
    {
        Slots[slot].sprite = item.Sprite.AwaitSprite(Slots[slot].sprite);
        items[slot] = item;
        spells[slot] = null;
    }

    public void UseSlot (InputAction.CallbackContext context)
    {
        // Acts only when the action is canceled, that is on key release, and not while the spell
        // list or inventory is open.
        if (!context.canceled)
            return;

        if (Global.IngameMenus.SpellList.gameObject.activeInHierarchy || Global.IngameMenus.InvEquip.gameObject.activeInHierarchy)
            return;

        // look up the number pressed
        int slot = ((KeyControl)context.control).scanCode - 59;
        if (spells[slot] != null)
        {
            Debug.Log("Spell: " + spells[slot].Name);
            return;
        }

        if (items[slot] != null)
        {
            items[slot].Apply();
        }
    }
}

public class StatMenu : MonoBehaviour
{
    public RectTransform ToggleButton;
    public GameObject MainStats;
    public Transform[] Subpanels;

    public void Show ()
    {
        gameObject.SetActive(true);
        // Show and Hide reparent the toggle button so it stays visible: under this panel while
        // open, under MainStats while closed, at the same anchored spot.
        ToggleButton.transform.SetParent(transform);
        ToggleButton.anchoredPosition = new Vector2(0, -1.5f);
    }

    public void Hide ()
    {
        gameObject.SetActive(false);
        ToggleButton.transform.SetParent(MainStats.transform);
        ToggleButton.anchoredPosition = new Vector2(0, -1.5f);
    }

    public void Toggle ()
    {
        if (gameObject.activeInHierarchy == true)
            Hide();
        else
            Show();
    }

    public void UpdateStats()
    {
        // Walks every public field of the player's stats and writes it into any subpanel child
        // named after that field; a field with no matching child is skipped. The label drops
        // "Resist" and turns underscores into spaces, so a field Max_HP of 30 reads "Max HP: 30".
        foreach (FieldInfo field in Global.Player.Stats.GetType().GetFields())
        {
            Transform child;
            string label;

            for (int i = 0; i < Subpanels.Length; i++)
            {
                if ((child = Subpanels[i].Find(field.Name)) != null)
                {
                    label = (field.Name.Replace("Resist", "")).Replace("_", " ");
                    child.GetComponent<TMP_Text>().text = label + ": " + field.GetValue(Global.Player.Stats).ToString();
                }
            }
        }
    }
}
