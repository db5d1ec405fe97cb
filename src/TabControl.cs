using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of tab buttons; clicking one shows that tab's contents object and hides the others.
/// </summary>
public class TabControl : MonoBehaviour
{
    public event EventHandler PopulateTab;  // sender is the new tab's contents object
    public event EventHandler ActivateTab;  // sender is the activated tab's name

    private Dictionary<string, GameObject> tabs = new Dictionary<string, GameObject>();
    private string active_tab;

    public void AddTab(string name)
    {
        GameObject button = new GameObject(name, typeof(RectTransform));
        button.transform.SetParent(transform, false);
        button.AddComponent<Text>().text = name;
        button.AddComponent<Button>().onClick.AddListener(() => activate_tab(name));

        // The contents hold a "Viewport" child for whatever PopulateTab puts in the tab.
        GameObject contents = new GameObject(name + "Contents", typeof(RectTransform));
        contents.transform.SetParent(transform, false);
        new GameObject("Viewport", typeof(RectTransform)).transform.SetParent(contents.transform, false);
        contents.SetActive(false);
        tabs.Add(name, contents);

        PopulateTab?.Invoke(contents, EventArgs.Empty);
    }

    public string GetActiveTabName()
    {
        return active_tab;
    }

    public GameObject GetTabContents(string name)
    {
        return tabs[name];
    }

    public GameObject GetActiveTabContents()
    {
        return active_tab == null ? null : tabs[active_tab];
    }

    public void DeactivateTab()
    {
        if (active_tab != null)
            tabs[active_tab].SetActive(false);
        active_tab = null;
    }

    private void activate_tab(string name)
    {
        DeactivateTab();
        tabs[name].SetActive(true);
        active_tab = name;
        ActivateTab?.Invoke(name, EventArgs.Empty);
    }
}
