using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A stat bar (HP, mana, grace) that moves a step each frame toward the stat's value.
/// </summary>
public class ProgressiveStatChange : MonoBehaviour
{
    public Image Bar;
    public float MaxValue;

    private float value;    // where the bar is heading
    private float shown;    // where the bar is now

    // A positive change lowers the value: Player passes the old value minus the new one.
    public void ModStat(float change)
    {
        value -= change;
    }

    void Update()
    {
        // A twentieth of the whole bar each frame
        shown = Mathf.MoveTowards(shown, value, MaxValue / 20f);
        if (MaxValue > 0)
            Bar.fillAmount = shown / MaxValue;
    }
}
