/*
 * Keeps the client's view of the player in step with server packets. Start registers handlers with
 * Global.Network and publishes this object as Global.Player. Stat packets update the HP, mana and
 * grace bars through deltas against the last stored values, copy primary stats and resistances
 * into Stats, and refresh the stat menu. Item packets are routed by parent tag into the Inventory,
 * Below or Container view and may equip or unequip items. The PLAYER reply sets the static
 * PlayerTag that this routing compares against.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Primary stats are assigned directly; resistances are set by reflection on field names.
    /// </summary>
    public PlayerStats Stats = new PlayerStats();

    /// <summary>
    /// Last values received, all starting at 0; the update_ helpers diff new values against them to
    /// drive the bars.
    /// </summary>
    private int health;
    private int max_health;
    private int mana;
    private int max_mana;
    private int grace;
    private int max_grace;

    /// <summary>
    /// Static and set from the PLAYER reply; until then it is 0, the same value HandleItemCmd uses
    /// for Below, so earlier floor updates land in Inventory instead.
    /// </summary>
    public static int PlayerTag;

    /// <summary>
    /// The Player's Inventory
    /// </summary>
    public Inventory Inventory;

    /// <summary>
    /// The Player's inventory under them
    /// </summary>
    public Inventory Below;

    /// <summary>
    /// The inventory of a container the player currently has opened
    /// </summary>
    public Inventory Container;

    /// <summary>
    /// Receives equip and unequip calls from HandleItemCmd when an item's location bits change.
    /// </summary>
    public Equipment Equipment;

    /// <summary>
    /// The Prefab for an item
    /// </summary>
    public GameObject ItemDisplayPrefab;

    /// <summary>
    /// Progressive bar for HP
    /// </summary>
    public ProgressiveStatChange HPBar;
    public ProgressiveStatChange ManaBar;
    public ProgressiveStatChange GraceBar;

    // =============== CALLBACKS ================

    private void Start()
    {
        // With no network object the ?. skips every registration, but Global.Player is still set.
        Global.Network?.AddCallback(NetworkManager.CommandsSC.STATS, HandleStatsCmd);
        Global.Network?.AddCallback(NetworkManager.CommandsSC.ITEMX, HandleItemXCmd);
        Global.Network?.AddCallback(NetworkManager.CommandsSC.ITEMY, HandleItemYCmd);
        Global.Network?.AddCallback(NetworkManager.CommandsSC.DELITEM, HandleDelItemCmd);
        Global.Network?.AddCallback(NetworkManager.CommandsSC.SPELL_LIST, handle_spelllist_cmd);
        Global.Network?.AddCallback(NetworkManager.CommandsSC.PLAYER, handle_player_cmd);
        Global.Player = this;
    }

    /// <summary>
    /// SKILLEXP_START and SKILLEXP_END share values with SKILLEXP_AGILITY and SKILLEXP_WILEVEL;
    /// codes 130 through 161 are resistances indexed into Attacks.
    /// </summary>
    private enum stat_ids
    {
        HP = 1,
        MAXHP = 2,
        SP = 3,
        MAXSP = 4,
        STR = 5,
        INT = 6,
        WIS = 7,
        DEX = 8,
        CON = 9,
        CHA = 10,
        EXP = 11,
        LEVEL = 12,
        WC = 13,
        AC = 14,
        DAM = 15,
        ARMOUR = 16,
        SPEED = 17,
        FOOD = 18,
        WEAP_SP = 19,
        RANGE = 20, /**< String of range-attack */
        TITLE = 21,
        POW = 22,
        GRACE = 23,
        MAXGRACE = 24,
        FLAGS = 25, /**< always SHORT */
        WEIGHT_LIM = 26,
        EXT_TITLE = 27,
        REG_HP = 28,      /**< hp regen */
        REG_MANA = 29,    /**< mana regen */
        REG_GRACE = 30,   /**< grace regen */
        TARGET_HP = 31,
        SPELL_FUMBLE = 32,  /**< int type */
        DIST_WC = 33,  /**< weap. class of distance-attack */
        DIST_DPS = 34,
        DIST_TIME = 35,
        ACTION_TIME = 36,

        /* experience as a skillgroup*/
        SKILLEXP_START = 118,
        SKILLEXP_END = 129,
        SKILLEXP_AGILITY = 118,
        SKILLEXP_AGLEVEL = 119,
        SKILLEXP_PERSONAL = 120,
        SKILLEXP_PELEVEL = 121,
        SKILLEXP_MENTAL = 122,
        SKILLEXP_MELEVEL = 123,
        SKILLEXP_PHYSIQUE = 124,
        SKILLEXP_PHLEVEL = 125,
        SKILLEXP_MAGIC = 126,
        SKILLEXP_MALEVEL = 127,
        SKILLEXP_WISDOM = 128,
        SKILLEXP_WILEVEL = 129,
        
        /* Resistances */
        RES_START = 130,
        RES_END = 161
    };

    /// <summary>
    /// Member order matters: each value is its offset from RES_START, so the 32 members 0 to 31
    /// cover codes 130 to 161.
    /// </summary>
    private enum Attacks
    {
        ATNR_IMPACT,
        ATNR_SLASH,
        ATNR_CLEAVE,
        ATNR_PIERCE,
        ATNR_FIRE,
        ATNR_COLD,
        ATNR_ELECTRICITY,
        ATNR_POISON,
        ATNR_ACID,
        ATNR_SONIC,
        ATNR_CHANNELLING,
        ATNR_CORRUPTION,
        ATNR_PSIONIC,
        ATNR_LIGHT,
        ATNR_SHADOW,
        ATNR_LIFESTEAL,
        ATNR_AETHER,
        ATNR_NETHER,
        ATNR_CHAOS,
        ATNR_DEATH,
        ATNR_WEAPONMAGIC,
        ATNR_GODPOWER,
        ATNR_DRAIN,
        ATNR_DEPLETION,
        ATNR_COUNTERMAGIC,
        ATNR_CANCELLATION,
        ATNR_CONFUSION,
        ATNR_FEAR,
        ATNR_SLOW,
        ATNR_PARALYZE,
        ATNR_SNARE,
        ATNR_INTERNAL,

        NROFATTACKS /* Actual number of attacks*/
    }

    /// <summary>
    /// Reads code byte plus payload pairs until the buffer is empty. Payload width depends on the
    /// code, so each case must consume exactly its bytes, even when the value is discarded, or the
    /// next code is read from the middle of a value.
    /// </summary>
    public void HandleStatsCmd(byte[] data)
    {
        SockBuf sb = new SockBuf(data);
        byte length;
        while (sb.Size > 0)
        {
            stat_ids code = (stat_ids) sb.GetByte();
            // A code with nothing after it ends parsing with a log line rather than reading past
            // the end.
            if (sb.Size == 0)
            {
                Debug.Log("Got improper StatCMD!");
                break;
            }
            if (code >= stat_ids.RES_START && code <= stat_ids.RES_END)
            {
                // Attacks
                Attacks attack = (Attacks) (code - stat_ids.RES_START);
                // Example: code 134 gives offset 4, ATNR_FIRE, then FIRE and ResistFire. Code 161
                // gives ResistInternal, which PlayerStats lacks, so GetField returns null and the
                // byte is read but dropped.
                string resist_name = System.Enum.GetName(typeof(Attacks), attack).Replace("ATNR_", "");
                resist_name = "Resist" + resist_name[0].ToString().ToUpper() + resist_name.Substring(1).ToLower();
                byte resist = sb.GetByte();
                // Writes to Global.Player's stats, not necessarily this instance's.
                typeof(PlayerStats).GetField(resist_name)?.SetValue(Global.Player.Stats, resist);
                continue;
            }

            switch (code)
            {
                case stat_ids.ARMOUR:

                    continue;


                case stat_ids.TITLE:
                    continue;

                case stat_ids.TARGET_HP:
                    continue;

                case stat_ids.REG_HP:
                    Debug.Log("REG HP: " + sb.GetUShort());
                    continue;

                case stat_ids.REG_MANA:
                    Debug.Log("REG MANA: " + sb.GetUShort());
                    continue;

                case stat_ids.REG_GRACE:
                    Debug.Log("REG GRACE: " + sb.GetUShort());
                    continue;

                // HP arrives as a 32-bit int, while SP and grace arrive as unsigned 16-bit values.
                case stat_ids.HP:
                    update_health(sb.GetInt());
                    continue;

                case stat_ids.MAXHP:
                    // Only the bar's maximum changes; the stored current value is untouched.
                    max_health = sb.GetInt();
                    HPBar.MaxValue = max_health;
                    continue;

                case stat_ids.SP:
                    update_mana(sb.GetUShort());
                    continue;

                case stat_ids.MAXSP:
                    max_mana = sb.GetUShort();
                    ManaBar.MaxValue = max_mana;
                    continue;

                case stat_ids.GRACE:
                    update_grace(sb.GetUShort());
                    continue;

                case stat_ids.MAXGRACE:
                    max_grace = sb.GetUShort();
                    GraceBar.MaxValue = max_grace;
                    continue;

                case stat_ids.STR:
                    Stats.Strength = sb.GetByte();
                    continue;

                case stat_ids.INT:
                    Stats.Intelligence = sb.GetByte();
                    continue;

                case stat_ids.POW:
                    Stats.Power = sb.GetByte();
                    continue;

                case stat_ids.WIS:
                    Stats.Wisdom = sb.GetByte();
                    continue;

                case stat_ids.DEX:
                    Stats.Dexterity = sb.GetByte();
                    continue;

                case stat_ids.CON:
                    Stats.Constitution = sb.GetByte();
                    continue;

                case stat_ids.CHA:
                    Stats.Charisma = sb.GetByte();
                    continue;

                // From here the values are read only to keep the buffer aligned, then discarded.
                case stat_ids.EXP:
                    sb.GetInt();
                    continue;


                case stat_ids.LEVEL:
                    sb.GetSByte();
                    continue;

                case stat_ids.WC:
                    sb.GetShort();
                    continue;

                case stat_ids.AC:
                    sb.GetShort();
                    continue;

                case stat_ids.DAM:
                    sb.GetShort();
                    continue;

                case stat_ids.DIST_DPS:
                    sb.GetShort();
                    continue;

                case stat_ids.DIST_WC:
                    sb.GetShort();
                    continue;

                case stat_ids.DIST_TIME:
                    sb.GetUInt32();
                    continue;

                case stat_ids.SPEED:
                    sb.GetUInt32();
                    continue;


                case stat_ids.SPELL_FUMBLE:
                    sb.GetInt();
                    continue;


                case stat_ids.FOOD:
                    sb.GetShort();
                    continue;

                case stat_ids.WEAP_SP:
                    sb.GetUInt32();
                    continue;

                case stat_ids.FLAGS:
                    sb.GetUShort();
                    continue;

                case stat_ids.WEIGHT_LIM:
                    sb.GetUInt32();
                    continue;

                case stat_ids.ACTION_TIME:
                    sb.GetInt();
                    continue;
                
                case stat_ids.SKILLEXP_PERSONAL:
                case stat_ids.SKILLEXP_MENTAL:
                case stat_ids.SKILLEXP_PHYSIQUE:
                case stat_ids.SKILLEXP_MAGIC:
                case stat_ids.SKILLEXP_WISDOM:
                // SKILLEXP_START equals SKILLEXP_AGILITY, so this label covers agility; experience
                // codes carry 32 bits, level codes one byte.
                case stat_ids.SKILLEXP_START:
                    Debug.Log("SKILLEXP " + sb.GetUInt32());
                    continue;

                case stat_ids.SKILLEXP_PELEVEL:
                case stat_ids.SKILLEXP_MELEVEL:
                case stat_ids.SKILLEXP_PHLEVEL:
                case stat_ids.SKILLEXP_MALEVEL:
                case stat_ids.SKILLEXP_WILEVEL:
                case stat_ids.SKILLEXP_AGLEVEL:
                    Debug.Log("SKILLEXP LEVEL" + sb.GetByte());
                    continue;

                case stat_ids.RANGE:
                    // One length byte precedes the string, so it is at most 255 bytes.
                    length = sb.GetByte();
                    Debug.Log("RANGE: " + sb.GetString(length));
                    continue;

                case stat_ids.EXT_TITLE:
                    {
                        length = sb.GetByte();
                        Debug.Log(sb.GetString(length));
                    }
                    
                    continue;
            }
        }
        // The stat menu refreshes once per packet, after all codes are applied, including when the
        // loop stopped early.
        Global.IngameMenus.StatMenu.UpdateStats();
    }

    /// <summary>
    /// The payload is a run of 4-byte tags; each is removed from the first of Inventory, Below and
    /// Container holding it, and a tag found in none is ignored.
    /// </summary>
    public void HandleDelItemCmd(byte[] data)
    {
        SockBuf buf = new SockBuf(data);
        while (buf.Size > 0)
        {
            int tag = buf.GetInt();
            if (Inventory.Contains(tag))
            {
                Inventory.RemoveItem(tag);
            }
            else if (Below.Contains(tag))
            {
                Below.RemoveItem(tag);
            }
            else if (Container.Contains(tag))
            {
                Container.RemoveItem(tag);
            }
        }
    }

    public void HandleItemXCmd(byte[] data)
    {
        HandleItemCmd(data, true);
    }

    public void HandleItemYCmd(byte[] data)
    {
        HandleItemCmd(data, false);
    }

    /// <summary>
    /// The header holds a location and the parent tag, and the parent tag alone picks which
    /// Inventory the records update.
    /// </summary>
    public void HandleItemCmd(byte[] data, bool below)
    {
        SockBuf buf = new SockBuf(data);
        buf.GetInt(); // Location
        int parent_tag = buf.GetInt(); // Tag of the object holding the items
        Inventory inv;
        // PlayerTag is tested first, so while it is still 0 a parent tag of 0 matches it.
        if (parent_tag == PlayerTag)
        {
            inv = Inventory;
        }
        else if (parent_tag == 0)
        {
            inv = Below;
        }
        else
        {
            inv = Container;
            // Parent tag -1 closes the open container: its view is emptied, the main Inventory's
            // ContainerTag is reset, and the packet ends.
            if (parent_tag == -1)
            {
                Container.Clear();
                Inventory.ContainerTag = 0;
                return;
            }
            Inventory.ContainerTag = parent_tag;
        }

        // A header with no item records means that inventory is now empty.
        if (buf.Size == 0) // Clear-Flag
        {
            inv.Clear();
        }

        // Each record is tag, location, flags, face, a picture byte, optional type bytes,
        // animation, name, animation speed, one more byte and the count.
        while (buf.Size > 0)
        {
            int tag = buf.GetInt();
            int location = buf.GetInt();
            buf.GetInt(); // flags1, don't know what this is used for
            int face = buf.GetInt();
            buf.GetByte(); // no-picture
            byte type = 0;
            byte stype = 0;
            // Only player and container records carry type, subtype and four further bytes; floor
            // records lack them, so floor items keep type and subtype 0.
            if (parent_tag != 0)
            {
                type = buf.GetByte();
                stype = buf.GetByte();

                buf.GetByte();
                buf.GetByte();
                buf.GetByte();
                buf.GetByte();

            }
            buf.GetByte(); // Animation
            string name = buf.GetString();
            buf.GetUShort(); // Animation speed
            buf.GetByte();

            uint nrof = buf.GetUInt32();

            // Existing items are updated in place; Tag stays as is because it is the lookup key.
            if (inv.Contains(tag))
            {
                inv[tag].Name = name;
                inv[tag].Sprite = SpriteLoader.GetSprite(face);
                inv[tag].Nrof = nrof;
                inv[tag].IType = type;
                inv[tag].SType = stype;
                inv[tag].UpdateClones();


                // Both low location bits set mean equipped: location 7 gives 7 & 3 = 3 and equips,
                // while location 2 gives 2 and unequips an item marked Equipped.
                if ((location & 3) == 3)
                {
                    Equipment.EquipItem(inv[tag]);
                }
                else if (inv[tag].Equipped)
                {
                    Equipment.UnequipItem(inv[tag]);
                }

            }
            else
            {
                // New items come from that inventory's own prefab; AddItem must run before
                // inv[tag] is used for the equip check.
                Item instance = Instantiate(inv.ItemPrefab).GetComponent<Item>();
                instance.Name = name;
                instance.Sprite = SpriteLoader.GetSprite(face);
                instance.Nrof = nrof;
                instance.Tag = tag;
                instance.IType = type;
                instance.SType = stype;

                inv.AddItem(tag, instance);

                if ((location & 3) == 3)
                {
                    Equipment.EquipItem(inv[tag]);
                }
            }
        }
    }

    private void update_health(int new_health)
    {
        // Change is old minus new: a drop from 50 to 30 passes +20, a rise passes a negative
        // amount, and the first packet compares against 0, so HP 100 gives -100.
        float change = health - new_health;
        HPBar.ModStat(change);
        health = new_health;
    }

    private void update_mana(int new_mana)
    {
        // Same old-minus-new delta as update_health, applied to the mana bar.
        float change = mana - new_mana;
        ManaBar.ModStat(change);
        mana = new_mana;
    }

    private void update_grace(int new_grace)
    {
        // Same old-minus-new delta, applied to the grace bar.
        float change = grace - new_grace;
        GraceBar.ModStat(change);
        grace = new_grace;
    }

    private void handle_spelllist_cmd(byte[] data)
    {
        Global.IngameMenus.SpellList.UpdateKnownSpells(data);
    }

    // The reply to ADDME starts with the player's own tag
    private void handle_player_cmd(byte[] data)
    {
        PlayerTag = new SockBuf(data).GetInt();
    }

}
