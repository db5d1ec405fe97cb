using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the name of the item under the pointer, at that item.
/// </summary>
public class Tooltip : MonoBehaviour
{
    public Text Text;
    public GameObject Hovering;     // the object the tooltip was last shown at

    public void BufferShowHere(GameObject target)
    {
        Hovering = target;
        transform.position = target.transform.position;
        Text.text = target.GetComponent<Item>().Name;
        gameObject.SetActive(true);
    }
}
