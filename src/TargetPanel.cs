using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marks the map object that the server names as the target, with its health.
/// </summary>
public class TargetPanel : MonoBehaviour
{
    public Text Health;

    public MapCell TargetCell;
    public byte TargetLayer;
    public byte HealthPercent;

    // Puts the panel over the target's sprite
    public void SetScreenPosition(SpriteRenderer renderer)
    {
        transform.position = Camera.main.WorldToScreenPoint(renderer.transform.position);
        Health.text = HealthPercent + "%";
        gameObject.SetActive(true);
    }
}
