using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A list of clickable text entries, one child each; GetSelected gives the entry last clicked.
/// </summary>
public class ListBox : MonoBehaviour
{
    private string selected;

    public void SetDataSource(IEnumerable<string> data)
    {
        for (int i = 0; i < transform.childCount; i++)
            Destroy(transform.GetChild(i).gameObject);
        selected = null;

        foreach (string entry in data)
        {
            GameObject obj = new GameObject(entry, typeof(RectTransform));
            obj.transform.SetParent(transform, false);
            obj.AddComponent<Text>().text = entry;
            obj.AddComponent<Button>().onClick.AddListener(() => selected = entry);
        }
    }

    // Null until an entry is clicked
    public string GetSelected()
    {
        return selected;
    }
}
