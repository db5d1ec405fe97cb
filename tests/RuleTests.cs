/*
 * Unit tests that check, without a server, how dialogue tags are parsed, how a sprite waiting on
 * the server is flagged, how packets are framed and read, and how the map cache's coordinates move
 * when it shifts.
 */
using System;
using Xunit;

// The rules the jobs rest on that need no server: the dialogue's tags, the packet framing and the
// map cache's indexing.
public class RuleTests
{
    [Fact]
    public void DialogueTagsBecomeHeaderMessageTopicsLinksAndButtons()
    {
        // The tags are h for the header, m for title and body, l for links and d for the right
        // button; in the body, |, ~ and ` mark bold, italic and underline, and ^ marks a side
        // topic.
        var s = new SENTInce("<h t=\"Guard\"><m t=\"Hi\" b=\"a |b| ~i~ `u` ^Old Road^\"><l t=\"Go on\" c=\"go\"><l t=\"Plain Text\"><d t=\"Leave\" c=\"bye\">");
        Assert.True(s.Valid);
        Assert.Equal("Guard", s.HeaderText);
        Assert.Equal("Hi", s.Title);
        Assert.Equal("a <b>b</b> <i>i</i> <u>u</u> Old Road", s.Message);
        Assert.Equal(new[] { "<link=\"old road\">old road</link>" }, s.SideTopics);
        Assert.Equal(new[] { "<link=\"go\">Go on</link>", "<link=\"plain text\">Plain Text</link>" }, s.Links);
        // No left button tag is given, so the left button falls back to Hello.
        Assert.Equal(("Hello", "hello"), s.LHSButton.ToValueTuple());
        Assert.Equal(("Leave", "bye"), s.RHSButton.ToValueTuple());
        Assert.Equal(("Goodbye", "leave"), new SENTInce("<d c=\"leave\">").RHSButton.ToValueTuple());

        // A link with no text makes the whole sentence invalid.
        Assert.False(new SENTInce("<m t=\"Hi\" b=\"x\"><l c=\"no text\">").Valid);
    }

    [Fact]
    public void AFaceArrivingMarksItsSpriteThoughACallerWaitedWithNothing()
    {
        // The quick bar waits with its slot's sprite, which is null while the slot is empty.
        var face = new SpriteData { Name = "tree.d.101", Status = SpriteData.SpriteStatus.WAIT_SERVER };
        Assert.Null(face.AwaitSprite(null));
        face.SetSprite(null);
        Assert.True(face.CheckFlag(SpriteData.FLAG_DOUBLE));
    }

    [Fact]
    public void PacketsAreFramedWithALengthUnlessFixed()
    {
        var login = new SockBuf(NetworkManager.CommandsCS.LOGIN, false);
        login.AddByte(0);
        login.AddString("ab");
        // The command byte is followed by a two-byte big-endian length of 4 (one byte, "ab", then
        // its terminator).
        Assert.Equal(new byte[] { 4, 0, 4, 0, (byte)'a', (byte)'b', 0 }, login.Finish());

        var move = new SockBuf(NetworkManager.CommandsCS.MOVE);
        move.AddByte(3);
        move.AddByte(0);
        // Moves are fixed-size, so no length follows the command.
        Assert.Equal(new byte[] { 9, 3, 0 }, move.Finish());

        var big = new SockBuf(NetworkManager.CommandsCS.GUITALK, false);
        big.AddBytes(new byte[70000]);
        byte[] framed = big.Finish();
        // With 70000 bytes, the command gets its high bit set and a four-byte length follows:
        // 0x00011170 is 70000, so five header bytes give 70005.
        Assert.Equal(new byte[] { 13 | 0x80, 0, 1, 0x11, 0x70 }, framed[..5]);
        Assert.Equal(70005, framed.Length);

        var reply = new SockBuf(new byte[] { 0xFE, 0xFF, 7, 0, 0, 0, (byte)'h', (byte)'i', 0, (byte)'x' });
        // Reads are little-endian: bytes FE FF give 0xFFFE.
        Assert.Equal(65534, reply.GetUShort());
        Assert.Equal(7, reply.GetInt());
        Assert.Equal("hi", reply.GetString());
        // The last string has no terminator and is still returned.
        Assert.Equal("x", reply.GetString());
        Assert.Equal(0, reply.Size);
    }

    [Fact]
    public void MapCacheIndexesARingOfMapsAndShiftsItOneMapAtATime()
    {
        var cache = new MapCache(17, 17);
        MapCell east = cache[30, 5], centre = cache[23, 5];
        Assert.NotSame(cache[6, 5], east);
        Assert.Same(cache[23, 5], centre);

        cache.ShiftHorizontal(5);
        // Both cells moved 24 columns: 30 to 6 and 23 to -1.
        Assert.Same(east, cache[6, 5]);
        Assert.Same(centre, cache[-1, 5]);
        Assert.NotSame(east, cache[30, 5]);

        MapCell north = cache[0, -1], middle = cache[0, 0];
        cache.ShiftVertical(-1);
        // Shifting up moves rows down by 24: -1 to 23.
        Assert.Same(north, cache[0, 23]);
        Assert.Same(middle, cache[0, 24]);
        Assert.NotSame(north, cache[0, -1]);
        Assert.Throws<System.IndexOutOfRangeException>(() => cache[48, 0]);
    }
}
