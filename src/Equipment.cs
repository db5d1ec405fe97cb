/*
 * Shows and hides the equipment panel and puts visual copies of equipped items under one
 * RectTransform per slot. GetSlot maps an item's type to its slot. EquipItem and UnequipItem fill
 * or empty that slot through set_slot and set the item's Equipped flag. A type with no matching
 * case yields a null slot, so nothing is drawn but the flag still changes. Rings always go to the
 * left ring slot, and bows and thrown objects share the ranged weapon slot.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Equipment: MonoBehaviour
{
    /// <summary>
    /// Values follow declaration order, from HELMET = 0 through RRING = 16.
    /// </summary>
    public enum Slots
    {
        HELMET,         // head
        AMULET,         // neck
        CLOAK,          // shoulders
        ARMOUR,         // about-body
        RANGEDWEAPON,   // bow/crossbow
        RANGEDAMMO,     // arrows/bolts
        PANTS,          // legs

        BELT,           // waist
        BOOTS,          // feet
        SHIELD,         // 2nd-hand
        WEAPON,         // 1st-hand
        LANTERN,        // around head

        GAUNTLETS,      // hands
        SHOULDERS,      // shoulders
        BRACERS,        // wrists
        LRING,          // left-ring
        RRING,          // right-ring
    };

    // Item slot locations
    public RectTransform HelmetSlot;
    public RectTransform AmuletSlot;
    public RectTransform CloakSlot;
    public RectTransform ArmourSlot;
    public RectTransform RangedWeaponSlot;
    public RectTransform RangedAmmoSlot;
    public RectTransform PantsSlot;
    public RectTransform BeltSlot;
    public RectTransform BootsSlot;
    public RectTransform ShieldSlot;
    public RectTransform WeaponSlot;
    public RectTransform LanternSlot;
    public RectTransform GauntletSlot;
    public RectTransform ShoulderSlot;
    public RectTransform BracerSlot;
    public RectTransform LRingSlot;
    public RectTransform RRingSlot;

    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void Toggle()
    {
        if (this.gameObject.activeInHierarchy)
            Hide();
        else
            Show();
    }

    public void Toggle(InputAction.CallbackContext context)
    {
        // Only the canceled phase toggles, so one press and release of the bound control flips the
        // panel once rather than once per phase.
        if (context.canceled)
            Toggle();
    }

    public RectTransform GetSlot(Item item)
    {
        switch (item.IType)
        {
            case Item.TYPE_AMULET:          return AmuletSlot;
            case Item.TYPE_ARMOUR:          return ArmourSlot;
            case Item.TYPE_GIRDLE:          return BeltSlot;
            case Item.TYPE_CLOAK:           return CloakSlot;
            case Item.TYPE_RING:            return LRingSlot;
            case Item.TYPE_WEAPON:          return WeaponSlot;
            case Item.TYPE_HELMET:          return HelmetSlot;
            case Item.TYPE_SHIELD:          return ShieldSlot;
            case Item.TYPE_LIGHT_APPLY:     return LanternSlot;
            case Item.TYPE_GLOVES:          return GauntletSlot;
            case Item.TYPE_BRACERS:         return BracerSlot;
            case Item.TYPE_BOW:
            case Item.TYPE_THROWN_OBJ:      return RangedWeaponSlot;
            case Item.TYPE_LEGS:            return PantsSlot;
            case Item.TYPE_BOOTS:           return BootsSlot;
            case Item.TYPE_ARROW:           return RangedAmmoSlot;
            case Item.TYPE_SHOULDER:        return ShoulderSlot;
        }

        return null;
    }

    public void EquipItem(Item item)
    {
        set_slot(GetSlot(item), item);
        item.Equipped = true;
    }

    public void UnequipItem(Item item)
    {
        set_slot(GetSlot(item), null);
        item.Equipped = false;
    }

    private void set_slot(RectTransform slot, Item item)
    {
        if (slot == null)
            return;

        // Need to clear slot
        if (item == null)
        {
            // Destroy takes effect after the current frame, so childCount and the child indices
            // stay stable while this loop runs.
            for (int i = 0; i < slot.transform.childCount; ++i)
            {
                Destroy(slot.transform.GetChild(i).gameObject);
            }
            return;
        }


        GameObject item_copy = item.Clone();
        // Passing false keeps the clone's local transform values relative to the slot rather than
        // its world position; the next line then moves it onto the slot's position with no
        // rotation.
        item_copy.transform.SetParent(slot.transform, false);
        item_copy.transform.SetPositionAndRotation(slot.position, Quaternion.identity);
        item_copy.GetComponent<Item>().Sprite = item.Sprite;

        // Get rid of handlers on holder copy
        for (int i = 0; i < item_copy.transform.childCount; ++i)
        {
            Destroy(item_copy.transform.GetChild(i).gameObject);
        }
    }
}
