/*
 * Prompts for how many items of a stack to act on. Setup sets the label, the maximum and the
 * starting text, and stores one of two callbacks while clearing the other. The buttons step the
 * number up or down. PerformAction passes Value to whichever callback is set and then hides the
 * panel. OnGUI keeps the text within range.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class QuantitySelect : MonoBehaviour
{
    public Text ActionText;    // Type of action to perform (euip|drop)
    public InputField QuantityText;

    public uint MaxQuantity
    {
        get
        {
            return max_quantity;
        }
        set
        {
            max_quantity = value;
            // Shows a range such as "0-5" for a maximum of 5. Setup overwrites it at once; if it
            // stayed, OnGUI would fail to parse it and replace it with the maximum.
            QuantityText.text = "0-" + max_quantity.ToString();
        }
    }

    public uint Value
    {
        get
        {
            if (string.IsNullOrEmpty(QuantityText.text))
                return 1;
            // uint.Parse throws on text that is not a whole non-negative number.
            return uint.Parse(QuantityText.text);
        }
    }

    private UnityAction<uint> action;
    private UnityAction<int, uint> action2;
    private int extra;

    private uint max_quantity;

    public void IncreaseQuantity()
    {
        if (string.IsNullOrEmpty(QuantityText.text))
            QuantityText.text = "1";
        else
        {
            // Stops at uint.MaxValue so that adding one cannot wrap to zero; OnGUI later pulls
            // anything above MaxQuantity back down.
            if (uint.Parse(QuantityText.text) == uint.MaxValue)
                return;
            QuantityText.text = (uint.Parse(QuantityText.text) + 1).ToString();
        }
    }

    public void DecreaseQuantity()
    {
        if (string.IsNullOrEmpty(QuantityText.text))
            QuantityText.text = "1";
        else
        {
            if (uint.Parse(QuantityText.text) == 0)
                return;
            QuantityText.text = (uint.Parse(QuantityText.text) - 1).ToString();
        }
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    // Gets called when multiple items are in the stack
    public void Setup(uint max_qty, string action_text, UnityAction<uint> action)
    {
        ActionText.text = "Enter quantity to " + action_text + ":";
        MaxQuantity = max_qty;
        QuantityText.text = max_qty.ToString();
        this.action = action;
        action2 = null;
    }

    public void Setup(uint max_qty, string action_text, UnityAction<int, uint> action, int extra)
    {
        ActionText.text = "Enter quantity to " + action_text + ":";
        MaxQuantity = max_qty;
        QuantityText.text = max_qty.ToString();
        this.action = null;
        action2 = action;
        this.extra = extra;
    }

    // Wrapper function to perform stuff
    public void PerformAction()
    {
        action?.Invoke(Value);
        action2?.Invoke(extra, Value);
        Hide();
    }

    // Want to make sure that we properly limit the number of stuff we can perform actions on
    private void OnGUI()
    {
        // Runs on every GUI event. Empty or unparsable text, or a value above the maximum, becomes
        // the maximum, so with a maximum of 5, typing 9 shows 5.
        if (!uint.TryParse(QuantityText.text, out uint val) || val > MaxQuantity)
        {
            QuantityText.text = MaxQuantity.ToString();
        }
    }
}
