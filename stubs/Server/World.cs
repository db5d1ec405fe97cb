// Part of the game server stand-in: the world, a player's session (map view, items) and the NPC talk.
using System;
using System.Collections.Generic;

internal class Item
{
    public int Tag, Face, Nrof = 1;
    public byte Type;
    public string Name;
    public bool Worn;
    public List<Item> Inside; // not null for a container
}

// One player in the game. Two 24x24 maps side by side: A is world x 0..23, B is x 24..47.
internal class Session
{
    const int TreeX = 15, TreeY = 9, HouseX = 17, HouseY = 14, OrcX = 19, OrcY = 10;
    const int Sight = 7;          // farther cells are sent hidden: the client shows what it saw there in fog
    static readonly int[] DX = { 0, 0, 1, 1, 1, 0, -1, -1, -1 }, DY = { 0, -1, -1, 0, 1, 1, 1, 0, -1 };

    readonly GameServer srv;
    readonly Connection con;
    readonly Character ch;
    readonly List<Item> inv = new List<Item>();
    readonly Dictionary<(int, int), List<Item>> ground = new Dictionary<(int, int), List<Item>>();
    Item open;                    // the open container
    int tag, x = 12, y = 12;
    int centre;                   // 0: map A is the centre of the client's map cache, 1: map B

    public Session(GameServer srv, Connection con, Character ch) { this.srv = srv; this.con = con; this.ch = ch; }

    Item NewItem(string face, string name, byte type, int nrof = 1) =>
        new Item { Tag = srv.NewTag(), Face = srv.Face(face), Name = name, Type = type, Nrof = nrof };

    List<Item> Ground(int gx, int gy)
    {
        if (!ground.TryGetValue((gx, gy), out var list)) ground[(gx, gy)] = list = new List<Item>();
        return list;
    }

    public void Enter()
    {
        tag = srv.NewTag();
        inv.Add(NewItem("sword.101", "short sword", 15));
        inv.Add(NewItem("helmet.101", "iron helmet", 34));
        inv.Add(NewItem("coins.101", "gold coins", 36, 50));
        Item bag = NewItem("bag.101", "leather bag", 122);
        bag.Inside = new List<Item> { NewItem("ring.101", "silver ring", 70) };
        inv.Add(bag);
        Ground(12, 12).Add(NewItem("apple.101", "red apple", 6));
        Ground(12, 12).Add(NewItem("arrows.101", "arrows", 13, 12));

        int face = srv.Face(srv.RaceFaces[Math.Min(ch.Race * 4 + Math.Min((int)ch.Gender, 1), srv.RaceFaces.Count - 1)]);
        con.Send(SC.PLAYER, new Pkt().I(tag).I(70000).I(face).Str(ch.Name).Get());
        SendStats();
        SendMap(1, 0);
        SendList(inv, inv.ToArray());
        SendList(Ground(x, y), Ground(x, y).ToArray());
        con.Send(SC.SPELL_LIST, new Pkt().B(0x30).US(4).Str("Minor Healing/Firebolt/Frostbite/Holy Shield").Get());
    }

    void SendStats()
    {
        int[] a = srv.RaceAdjust[ch.Race];  // Str Dex Con Int Wis Pow Cha
        var p = new Pkt().B(1).I(50).B(2).I(50).B(3).US(30).B(4).US(30)
            .B(5).B(10 + a[0]).B(6).B(10 + a[3]).B(7).B(10 + a[4]).B(8).B(10 + a[1]).B(9).B(10 + a[2]).B(10).B(10 + a[6])
            .B(11).I(0).B(12).B(1).B(13).US(10).B(14).US(5).B(15).US(4).B(17).I(1000).B(18).US(999).B(19).I(1000)
            .B(20).Len("Skill: " + (ch.Skill == 0 ? "slash" : "impact")).B(22).B(10 + a[5]).B(23).US(20).B(24).US(20)
            .B(25).US(0).B(26).I(100000).B(27).Len(ch.Name + " the Adventurer").B(28).US(1).B(29).US(1).B(30).US(1)
            .B(32).I(0).B(33).US(5).B(34).US(3).B(35).I(1500).B(36).I(1000);
        for (int k = 118; k < 130; k += 2) p.B(k).I(0).B(k + 1).B(1);
        for (int i = 0; i < 32; i++) p.B(130 + i).B(i);
        con.Send(SC.STATS, p.Get());
    }

    static bool Room(int wx, int wy) => wx >= 8 && wx <= 40 && wy >= 8 && wy <= 15;
    static bool Wall(int wx, int wy) => !Room(wx, wy) && wx >= 7 && wx <= 41 && wy >= 7 && wy <= 16;
    static bool House(int wx, int wy) => wy == HouseY && (wx == HouseX || wx == HouseX + 1);
    static bool Blocked(int wx, int wy) =>
        !Room(wx, wy) || (wx == TreeX && wy == TreeY) || House(wx, wy) || (wx == OrcX && wy == OrcY);

    // type: 0 same, 1 new, 2 connected (xoff +1 east, -1 west).
    void SendMap(int type, int xoff)
    {
        int ox = x - 8, oy = y - 8;
        var p = new Pkt().B(type);
        if (type != 0) p.Str(centre == 0 ? "Old Road West" : "Old Road East").Str("road.ogg");
        if (type == 1) p.B(24).B(24);
        if (type == 2) p.B(xoff > 0 ? 2 : 4).B(xoff).B(0);
        p.B(ox - 24 * centre).B(oy);
        for (int cy = 0; cy < 17; cy++)
            for (int cx = 0; cx < 17; cx++)
                Cell(p, cx, cy, ox + cx, oy + cy);
        con.Send(SC.MAP2, p.Get());
    }

    void Cell(Pkt p, int cx, int cy, int wx, int wy)
    {
        int l = cx << 11 | cy << 6, flags = 0, l1 = 0, l3 = 0, mpart = 0;
        bool room = Room(wx, wy);
        if ((!room && !Wall(wx, wy)) || Math.Max(Math.Abs(wx - x), Math.Abs(wy - y)) > Sight) { p.US(l); return; }
        if (!room) l1 = srv.Face("wall.101");
        else if (wx == TreeX && wy == TreeY) l1 = srv.Face("tree.d.101");
        else if (House(wx, wy)) { l1 = srv.Face("house.101"); flags |= 4; mpart = 0x20 + wx - HouseX; }
        else if (wx == OrcX && wy == OrcY) { l3 = srv.Face("orc.101") | 0x8000; flags |= 8; }
        l |= 16 | (flags != 0 ? 32 : 0) | (room ? 8 : 0) | (l1 != 0 ? 4 : 0) | (l3 != 0 ? 1 : 0);
        p.US(l);
        if (flags != 0) p.B(flags);
        if ((flags & 8) != 0) p.B(128).B(80); // target health percent
        p.B(Math.Max(60, 255 - 10 * Math.Max(Math.Abs(wx - x), Math.Abs(wy - y))));
        if (room) p.US(srv.Face("floor.101")).US(0);
        if (l1 != 0) p.US(l1);
        if ((flags & 4) != 0) p.B(mpart);
        if (l3 != 0) p.US(l3);
    }

    public void Move(int dir)
    {
        bool moved = dir >= 1 && dir <= 8 && !Blocked(x + DX[dir], y + DY[dir]);
        if (moved) { x += DX[dir]; y += DY[dir]; }
        int ox = x - 8, shift = ox >= 24 * (centre + 1) ? 1 : ox < 24 * centre ? -1 : 0;
        centre += shift;
        SendMap(shift == 0 ? 0 : 2, shift);
        if (moved) SendList(Ground(x, y), Ground(x, y).ToArray());
    }

    // Sends items of a list: ITEMX for the inventory or the open container, ITEMY for the ground.
    void SendList(List<Item> list, params Item[] items)
    {
        int parent = list == inv ? tag : list == open?.Inside ? open.Tag : 0;
        var p = new Pkt().I(0).I(parent);
        foreach (var it in items)
        {
            p.I(it.Tag).I(it.Worn ? 3 : 0).I(0).I(it.Face).B(0);
            if (parent != 0) p.B(it.Type).B(0).I(0);
            p.B(0).Str(it.Name).US(0).B(0).I(it.Nrof);
        }
        con.Send(parent == 0 ? SC.ITEMY : SC.ITEMX, p.Get());
    }

    void CloseContainer()
    {
        open = null;
        con.Send(SC.ITEMX, new Pkt().I(0).I(-1).Get());
    }

    public void Apply(int itemTag)
    {
        Item it = inv.Find(i => i.Tag == itemTag);
        if (it == null) return;
        if (it.Type == 15 || it.Type == 34 || it.Type == 70) { it.Worn = !it.Worn; SendList(inv, it); }
        else if (it.Inside != null && it == open) CloseContainer();
        else if (it.Inside != null) { open = it; SendList(it.Inside, it.Inside.ToArray()); }
    }

    public void InvMove(int dest, int itemTag, int nrof)
    {
        List<Item> here = Ground(x, y), src = null;
        foreach (var l in new[] { inv, here, open?.Inside })
            if (l != null && l.Exists(i => i.Tag == itemTag)) src = l;
        List<Item> dst = dest == 0 ? here : dest == tag ? inv : dest == open?.Tag ? open.Inside : null;
        if (src == null || dst == null || src == dst) return;
        Item it = src.Find(i => i.Tag == itemTag);
        if (it == open && dst == open.Inside) return; // a container into itself

        if (nrof <= 0 || nrof >= it.Nrof)
        {
            src.Remove(it);
            it.Worn = false;
            con.Send(SC.DELITEM, new Pkt().I(it.Tag).Get());
            dst.Add(it);
            SendList(dst, it);
            if (it == open) CloseContainer();
        }
        else
        {
            it.Nrof -= nrof;
            SendList(src, it);
            Item m = dst.Find(i => i.Name == it.Name);
            if (m != null) m.Nrof += nrof;
            else dst.Add(m = new Item { Tag = srv.NewTag(), Face = it.Face, Name = it.Name, Type = it.Type, Nrof = nrof });
            SendList(dst, m);
        }
    }
}

// The one NPC: a guard who answers GUITALK with tagged dialogue (parsed by the client's SENTInce).
internal static class Npc
{
    const string Head = "<h f=\"npc.101\" t=\"Guard Aldo\">", Buttons = "<a t=\"Hello\" c=\"hello\"><d t=\"Goodbye\" c=\"goodbye\">",
        Back = "<l t=\"Back\" c=\"hello\">";

    static readonly Dictionary<string, string> Topics = new Dictionary<string, string>
    {
        ["hello"] = "<m t=\"Welcome\" b=\"Hail, |traveller|! The ~old~ road east is `closed` for now. Ask me about the ^Ruins^ or the ^Tower^.\">"
            + "<l t=\"Tell me about the road\" c=\"road\"><l t=\"Any work?\" c=\"work\">",
        ["road"] = "<m t=\"The Road\" b=\"The old road runs east past the |orc| camp. Nobody walks it ~alone~ these days.\">" + Back,
        ["work"] = "<m t=\"Work\" b=\"The captain pays `ten coins` for every orc you drive off the road.\">" + Back,
        ["ruins"] = "<m t=\"The Ruins\" b=\"Old stones north of the road. They say a |crypt| lies beneath them.\">" + Back,
        ["tower"] = "<m t=\"The Tower\" b=\"The mage of the tower has not been seen for ~three winters~.\">" + Back,
    };

    // The dialogue for a topic, or null when the NPC says nothing (goodbye).
    public static string Answer(string text)
    {
        text = text.Trim().ToLowerInvariant();
        if (text == "goodbye") return null;
        return Head + (Topics.TryGetValue(text, out string m) ? m : "<m t=\"Hmm\" b=\"I know nothing about that, friend.\">" + Back) + Buttons;
    }
}
