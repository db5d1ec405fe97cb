/*
 * Loads spell definitions from text into a static name-keyed table that every instance shares, and
 * shows the known spells of each category in its own tab. Server data marks spells as known or
 * unknown, which refreshes the open tab; other tabs refresh when they are activated. Releasing a
 * bound key copies the selected spell into a quick bar slot. LoadSpells has to run before
 * UpdateKnownSpells, because names that are not yet in the table are ignored.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using TMPro;


public class SpellList : MonoBehaviour
{
    public GameObject ListBoxPrefab;
    public TabControl TabControl;
    static Dictionary<string, Spell> spells = new();
    /// <summary>
    /// Each name must match a Spell.SpellCategory member once uppercased (for example "Life"
    /// becomes "LIFE"), since update_tab_known_spells parses the tab name into that enum.
    /// </summary>
    static readonly string[] spell_categories = new[] { "Life", "Death", "Elemental", "Energy", "Spirit", "Protection", "Light", "Nether", "Nature", "Shadow", "Chaos", "Earth", "Conjuration", "Abjuration", "Transmutation", "Arcane" };

    public static void LoadSpells(string defs)
    {
        // Blank lines are skipped, so a record is simply the next six non-empty lines, with or
        // without blank lines between records.
        string[] lines = Regex.Split(defs, "\r\n|\r|\n");
        // The same buffer is refilled for every record and passed to each new Spell.
        string[] line_buf = new string[6];

        int line = 0;

        for (int i = 0; i < lines.Length; i++)
        {

            if (!string.IsNullOrEmpty(lines[i]))
            {
                line_buf[line] = lines[i];
                line++;

                // Fewer than six leftover lines at the end never form a spell and are dropped.
                if (line == 6)
                {
                    Spell spell = new Spell(line_buf);
                    // A name loaded again, as on the next connection, replaces the old spell; a
                    // record whose name could not be read is skipped.
                    if (spell.Name != null)
                        spells[spell.Name] = spell;
                    line = 0;
                }
            }
        }
    }

    private void Start()
    {
        TabControl.PopulateTab += populate_tab;
        TabControl.ActivateTab += activate_tab;

        foreach (string category in spell_categories)
            TabControl.AddTab(category);
    }

    public void UpdateKnownSpells(byte[] data)
    {
        var b = new SockBuf(data);
        // A flag of 0x30 marks each listed spell known, and any other value marks it unknown.
        var flag = b.GetByte();
        // The count is read only to step past it; the slash-separated name string that follows
        // drives the loop.
        b.GetShort(); // total spells

        foreach (string spell in b.GetString().Split('/'))
        {
            if (flag == 0x30)
            {
                if (spells.ContainsKey(spell))
                    spells[spell].Known = true;
            }
            else
            {
                if (spells.ContainsKey(spell))
                    spells[spell].Known = false;
            }
        }

        // Only the active tab is rebuilt here.
        update_tab_known_spells(TabControl.GetActiveTabName());
    }

    public void Hide()
    {
        TabControl.DeactivateTab();
        gameObject.SetActive(false);
    }

    public void Show() => gameObject.SetActive(true);
    public void Toggle()
    {
        if (gameObject.activeInHierarchy) Hide();
        else Show();
    }

    void populate_tab(object sender, System.EventArgs e)
    {
        GameObject list_box = Instantiate(ListBoxPrefab);
        // The sender is the tab's GameObject, which must have a child named Viewport.
        GameObject viewport = ((GameObject)sender).transform.Find("Viewport").gameObject;

        list_box.transform.SetParent(viewport.transform, false);

        // A top-left pivot at position zero pins the list box to the top of the viewport.
        list_box.GetComponent<RectTransform>().pivot = new(0f, 1f);
        list_box.GetComponent<RectTransform>().anchoredPosition = new(0f, 0f);
    }

    void activate_tab(object sender, System.EventArgs e)
    {
        // For this event the sender is the tab name, not a GameObject.
        update_tab_known_spells((string)sender);
    }

    void update_tab_known_spells(string tab)
    {
        if (string.IsNullOrEmpty(tab))
            return;

        var list_box = TabControl.GetTabContents(tab).GetComponentInChildren<ListBox>();

        if (list_box == null)
            return;

        var category = (Spell.SpellCategory)System.Enum.Parse(typeof(Spell.SpellCategory), tab.ToUpper());
        var datasource = new List<string>();

        foreach (var spell in spells.Values)
        {
            if (spell.Known && spell.Category == category)
            {
                datasource.Add(spell.Name);
            }
        }

        list_box.SetDataSource(datasource);
    }

    public void SetQuickslot(InputAction.CallbackContext context)
    {
        // Runs once, on key release, while the list is shown.
        if (!gameObject.activeSelf || !context.canceled)
            return;

        var list_box = TabControl.GetActiveTabContents()?.GetComponentInChildren<ListBox>();
        string selection = list_box?.GetSelected();

        // 59 is the keyboard scan code of F1
        int num = ((KeyControl)context.control).scanCode - 59;
        
        if (list_box == null || string.IsNullOrEmpty(selection))
            return;

        var spell = spells[selection];
        Global.IngameMenus.QuickBar.SetSlot(num, spell);
    }

}
