/*
 * Displays one inventory item as a draggable UI element and sends the server commands that act on
 * it. Player fills in its name, count, tag, type and sprite from item packets. Start attaches the
 * drag handlers. A drag that ends over nothing but the item itself drops the whole stack, and then
 * the item returns to its old parent. Clone makes one-level copies that are tracked in copies,
 * kept in step by UpdateClones and destroyed with the original. Each command builds a SockBuf
 * around the item's Tag and sends it through Global.Network.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;


/// <summary>
/// MonoBehaviour that represents an Item. This is what will be instantiated by the Inventory
/// </summary>
public class Item : MonoBehaviour
{
    /// <summary>
    /// The Item's Name
    /// </summary>
    public string Name;

    /// <summary>
    /// Stack count taken from the server's item record; Drop sends all of it cast to int, so a
    /// count above int.MaxValue goes out negative.
    /// </summary>
    public uint Nrof;
    /// <summary>
    /// Server-side identifier of the object; every command below sends it, and Player uses it as
    /// the key into an Inventory.
    /// </summary>
    public int Tag;

    /// <summary>
    /// Type.
    /// </summary>
    public byte IType;

    /// <summary>
    /// SubType.
    /// </summary>
    public byte SType;

    // Flags
    public const int FLAG_A_READIED = 1;
    public const int FLAG_A_WIELDED = 2;
    public const int FLAG_A_WORN = 3;
    public const int FLAG_A_ACTIVE = 4;
    public const int FLAG_A_APPLIED = 5;

    public const int FLAG_APPLIED = 15;

    /// <summary>
    /// From FLAG_ETHEREAL upward each value is a distinct power of two, one bit apiece, unlike the
    /// small plain numbers above.
    /// </summary>
    public const int FLAG_ETHEREAL = 128;
    public const int FLAG_INVISIBLE = 256;
    public const int FLAG_UNPAID = 512;
    public const int FLAG_MAGIC = 1024;
    public const int FLAG_CURSED = 2048;
    public const int FLAG_DAMNED = 4096;
    public const int FLAG_OPEN = 8192;
    public const int FLAG_NOPICK = 16384;
    public const int FLAG_LOCKED = 32768;
    public const int FLAG_TRAPPED = 65536;

    /// <summary>
    /// Player reads this when an update arrives without the equipped location bits, to decide
    /// whether Equipment.UnequipItem must run.
    /// </summary>
    public bool Equipped;

    // Types
    public const int TYPE_PLAYER = 1;
    public const int TYPE_BULLET = 2;
    public const int TYPE_ROD = 3;
    public const int TYPE_TREASURE = 4;
    public const int TYPE_POTION = 5;
    public const int TYPE_FOOD = 6;
    public const int TYPE_POISON = 7;
    public const int TYPE_BOOK = 8;
    public const int TYPE_CLOCK = 9;
    public const int TYPE_FBULLET = 10;
    public const int TYPE_FBALL = 11;
    public const int TYPE_LIGHTNING = 12;
    public const int TYPE_ARROW = 13;
    public const int TYPE_BOW = 14;
    public const int TYPE_WEAPON = 15;
    public const int TYPE_ARMOUR = 16;
    public const int TYPE_PEDESTAL = 17;
    public const int TYPE_ALTAR = 18;
    public const int TYPE_CONFUSION = 19;
    public const int TYPE_LOCKED_DOOR = 20;
    public const int TYPE_SPECIAL_KEY = 21;
    public const int TYPE_MAP = 22;
    public const int TYPE_DOOR = 23;
    public const int TYPE_KEY = 24;
    public const int TYPE_MMISSILE = 25;
    public const int TYPE_TIMED_GATE = 26;
    public const int TYPE_TRIGGER = 27;
    public const int TYPE_GRIMREAPER = 28;
    public const int TYPE_MAGIC_EAR = 29;
    public const int TYPE_TRIGGER_BUTTON = 30;
    public const int TYPE_TRIGGER_ALTAR = 31;
    public const int TYPE_TRIGGER_PEDESTAL = 32;
    public const int TYPE_SHIELD = 33;
    public const int TYPE_HELMET = 34;
    public const int TYPE_HORN = 35;
    public const int TYPE_MONEY = 36;
    public const int TYPE_CLASS = 37;
    public const int TYPE_GRAVESTONE = 38;
    public const int TYPE_AMULET = 39;
    public const int TYPE_PLAYERMOVER = 40;
    public const int TYPE_TELEPORTER = 41;
    public const int TYPE_CREATOR = 42;
    public const int TYPE_SKILL = 43;
    public const int TYPE_EXPERIENCE = 44;
    public const int TYPE_EARTHWALL = 45;
    public const int TYPE_GOLEM = 46;
    public const int TYPE_BOMB = 47;
    public const int TYPE_THROWN_OBJ = 48;
    public const int TYPE_BLINDNESS = 49;
    public const int TYPE_GOD = 50;
    public const int TYPE_DETECTOR = 51;
    public const int TYPE_SPEEDBALL = 52;
    public const int TYPE_DEAD_OBJECT = 53;
    public const int TYPE_DRINK = 54;
    public const int TYPE_MARKER = 55;
    public const int TYPE_HOLY_ALTAR = 56;
    public const int TYPE_PLAYER_CHANGER = 57;
    public const int TYPE_BATTLEGROUND = 58;
    public const int TYPE_PEACEMAKER = 59;
    public const int TYPE_GEM = 60;
    public const int TYPE_FIRECHEST = 61;
    public const int TYPE_FIREWALL = 62;
    public const int TYPE_ANVIL = 63;
    public const int TYPE_CHECK_INV = 64;
    public const int TYPE_MOOD_FLOOR = 65;
    public const int TYPE_EXIT = 66;
    public const int TYPE_ENCOUNTER = 67;
    public const int TYPE_SHOP_FLOOR = 68;
    public const int TYPE_SHOP_MAT = 69;
    public const int TYPE_RING = 70;
    public const int TYPE_FLOOR = 71;
    public const int TYPE_FLESH = 72;
    public const int TYPE_INORGANIC = 73;
    public const int TYPE_LIGHT_APPLY = 74;
    public const int TYPE_LIGHTER = 75;
    public const int TYPE_TRAP_PART = 76;
    public const int TYPE_WALL = 77;
    public const int TYPE_LIGHT_SOURCE = 78;
    public const int TYPE_MISC_OBJECT = 79;
    public const int TYPE_MONSTER = 80;
    public const int TYPE_SPAWN_GENERATOR = 81;
    public const int TYPE_SPELLBOOK = 85;
    public const int TYPE_CLOAK = 87;
    public const int TYPE_CONE = 88;
    public const int TYPE_AURA = 89;
    public const int TYPE_SPINNER = 90;
    public const int TYPE_GATE = 91;
    public const int TYPE_BUTTON = 92;
    public const int TYPE_CF_HANDLE = 93;
    public const int TYPE_HOLE = 94;
    public const int TYPE_TRAPDOOR = 95;
    public const int TYPE_WORD_OF_RECALL = 96;
    public const int TYPE_PARAIMAGE = 97;
    public const int TYPE_SIGN = 98;
    public const int TYPE_BOOTS = 99;
    public const int TYPE_GLOVES = 100;
    public const int TYPE_CONVERTER = 103;
    public const int TYPE_BRACERS = 104;
    public const int TYPE_POISONING = 105;
    public const int TYPE_SAVEBED = 106;
    public const int TYPE_POISONCLOUD = 107;
    public const int TYPE_FIREHOLES = 108;
    public const int TYPE_WAND = 109;
    public const int TYPE_ABILITY = 110;
    public const int TYPE_SCROLL = 111;
    public const int TYPE_DIRECTOR = 112;
    public const int TYPE_GIRDLE = 113;
    public const int TYPE_FORCE = 114;
    public const int TYPE_POTION_EFFECT = 115;
    public const int TYPE_CLOSE_CON = 121;
    public const int TYPE_CONTAINER = 122;
    public const int TYPE_ARMOUR_IMPROVER = 123;
    public const int TYPE_WEAPON_IMPROVER = 124;
    public const int TYPE_SKILLSCROLL = 130;
    public const int TYPE_DEEP_SWAMP = 138;
    public const int TYPE_IDENTIFY_ALTAR = 139;
    public const int TYPE_CANCELLATION = 141;
    public const int TYPE_SHOULDER = 142;
    public const int TYPE_LEGS = 143;
    public const int TYPE_MENU = 150;
    public const int TYPE_BALL_LIGHTNING = 151;
    public const int TYPE_SWARM_SPELL = 153;
    public const int TYPE_RUNE = 154;
    public const int TYPE_POWER_CRYSTAL = 156;
    public const int TYPE_CORPSE = 157;
    public const int TYPE_DISEASE = 158;
    public const int TYPE_SYMPTOM = 159;



    /// <summary>
    /// The prefab for the item's tooltip
    /// </summary>
    public GameObject TooltipPrefab;

    private SpriteData sprite;
    /// <summary>
    /// The Item's sprite
    /// </summary>
    public SpriteData Sprite
    {
        get { return sprite; }
        set
        {
            sprite = value;
            // A null SpriteData is stored without touching the Image; otherwise the SpriteData is
            // handed this object's Image to fill.
            sprite?.AwaitSprite(GetComponent<Image>());
        }
    }

    // Parent before dragging started
    private Transform orig_parent;

    // Copies of this item
    private List<Item> copies = new List<Item>();


    // =============== CALLBACKS ================

    private void Start()
    {
        // Hands any sprite assigned before Start to the Image; assignments after this reach the
        // Image through the Sprite setter.
        Sprite?.AwaitSprite(GetComponent<Image>());

        // Drag handling is wired onto the EventTrigger component at runtime, so the object must
        // carry one, or the triggers access throws.
        EventTrigger.Entry begindrag = new EventTrigger.Entry()
        {
            eventID = EventTriggerType.BeginDrag,
            callback = new EventTrigger.TriggerEvent()
        };
        begindrag.callback.AddListener(BeginDragEvent);
        GetComponent<EventTrigger>().triggers.Add(begindrag);

        EventTrigger.Entry drag = new EventTrigger.Entry()
        {
            eventID = EventTriggerType.Drag,
            callback = new EventTrigger.TriggerEvent()
        };
        drag.callback.AddListener(DragEvent);
        GetComponent<EventTrigger>().triggers.Add(drag);

        EventTrigger.Entry enddrag = new EventTrigger.Entry()
        {
            eventID = EventTriggerType.EndDrag,
            callback = new EventTrigger.TriggerEvent()
        };
        enddrag.callback.AddListener(EndDragEvent);
        GetComponent<EventTrigger>().triggers.Add(enddrag);
    }

    private void OnDestroy()
    {
        // Unity defers Destroy to the end of the frame, so this loop does not see the list change
        // even though each copy's OnDestroy calls back into RemoveClone.
        foreach (Item i in copies)
        {
            Destroy(i.gameObject);
        }

        // Only clones have an original; unregistering keeps the original's UpdateClones and
        // OnDestroy from reaching this destroyed copy.
        if (original != null)
        {
            original.RemoveClone(this);
        }
    }

    public void BeginDragEvent(BaseEventData ev)
    {
        // Remembers the list parent so EndDragEvent can put the item back; under the root Canvas
        // it leaves that layout while following the pointer. A root object named Canvas must
        // exist, or Find returns null and .transform throws.
        orig_parent = transform.parent;
        transform.SetParent(GameObject.Find("/Canvas").transform);
        transform.SetPositionAndRotation(Input.mousePosition, Quaternion.identity);
    }

    public void DragEvent(BaseEventData ev)
    {
        // Keeps the item at the pointer's screen position for every drag step.
        transform.SetPositionAndRotation(Input.mousePosition, Quaternion.identity);
    }

    public void EndDragEvent(BaseEventData ev)
    {
        // The cast throws InvalidCastException for event data that is not pointer data; if no
        // /EventSystem object exists, nothing is sent and the item just returns.
        PointerEventData data = (PointerEventData) ev;
        EventSystem evsys = GameObject.Find("/EventSystem")?.GetComponent<EventSystem>();

        List<RaycastResult> results = new List<RaycastResult>();
        if (evsys != null) {
            // RaycastAll collects every UI element under the pointer; the dragged item as the sole
            // hit means it was released over empty space, so the full Nrof is dropped.
            evsys.RaycastAll(data, results);
            if (results.Count == 1)  // Only moving item
            {
                Drop(Nrof);
            }
        }

        // Reached after a drop too: the item stays in its list until the server reports a change.
        transform.SetParent(orig_parent);
    }

    /// <summary>
    /// Instantiate copies the GameObject; the new Item is linked back through original and recorded
    /// in copies so UpdateClones and OnDestroy can reach it. A clone has a non-null original, so
    /// calling Clone on a clone returns null.
    /// </summary>
    public GameObject Clone()
    {
        // Only allow 1 level of cloning
        if (original != null) return null;

        GameObject ret = Instantiate(gameObject);
        Item script = ret.GetComponent<Item>();
        script.original = this;
        copies.Add(script);
        return ret;
    }

    /// <summary>
    /// Player calls this after each in-place update; assigning Sprite runs each copy's setter, so
    /// its Image refreshes too.
    /// </summary>
    public void UpdateClones()
    {
        foreach (Item i in copies)
        {
            i.Name = Name;
            i.Nrof = Nrof;
            i.IType = IType;
            i.Tag = Tag;
            i.SType = SType;
            i.Sprite = Sprite;
        }
    }

    /// <summary>
    /// Called from a clone's OnDestroy; List.Remove does nothing if the clone is absent.
    /// </summary>
    public void RemoveClone(Item clone)
    {
        copies.Remove(clone);
    }


    // ======= COMMANDS =======

    public void Drop(uint nrof)
    {
        // Same INVMOVE packet as Get with location 0, which Player.HandleItemCmd maps to the Below
        // inventory; fields go location, tag, count.
        SockBuf sb = new SockBuf(NetworkManager.CommandsCS.INVMOVE, true);
        sb.AddInt(0);
        sb.AddInt(Tag);
        sb.AddInt((int)nrof);
        Global.Network.Send(sb.Finish());
    }

    public void Apply()
    {
        SockBuf sb = new SockBuf(NetworkManager.CommandsCS.APPLY, true);
        sb.AddInt(Tag);
        Global.Network.Send(sb.Finish());
    }

    /// <summary>
    /// Location goes first, then the item's tag and the count; Drop is this call with location 0.
    /// </summary>
    public void Get(int loc, uint nrof)
    {
        SockBuf sb = new SockBuf(NetworkManager.CommandsCS.INVMOVE, true);
        sb.AddInt(loc);
        sb.AddInt(Tag);
        sb.AddInt((int) nrof);
        Global.Network.Send(sb.Finish());
    }

    /// <summary>
    /// Sent from OnHover each time the pointer moves onto a different item.
    /// </summary>
    public void Examine()
    {
        SockBuf sb = new SockBuf(NetworkManager.CommandsCS.EXAMINE, true);
        sb.AddInt(Tag);
        Global.Network.Send(sb.Finish());
    }


    // ==== CLICK EVENTS ====

    public void OnClick(BaseEventData ev)
    {
        // Searches this object and its ancestors; an item with no Inventory above it ignores
        // clicks.
        Inventory inv = GetComponentInParent<Inventory>();
        if (inv != null)
        {
            inv.SelectItem(this);
        }
    }

    /// <summary>
    /// Set only on copies made by Clone; null on an original, which is what allows Clone to run.
    /// </summary>
    private Item original = null;

    public void OnHover()
    {
        // The Hovering check stops repeated hover events over the same item from resending
        // EXAMINE; the request goes out before the tooltip is told where to appear.
        if (Global.Tooltip.Hovering != gameObject)
        {
            Examine();
            Global.Tooltip.BufferShowHere(gameObject);
        }
    }

    public void OnScroll(BaseEventData data)
    {
        // The item's EventTrigger takes scroll events, so they are passed by hand to a ScrollRect
        // three parents up; fewer than three ancestors makes this throw.
        transform.parent.parent.parent.GetComponent<ScrollRect>()?.OnScroll((PointerEventData) data);
    }
}
