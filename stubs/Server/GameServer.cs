// Part of the game server stand-in: data files, accounts, connections, framing and login commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

// Command numbers, in the order of the client's enums (src/NetworkManager.cs).
internal enum CS { PING, SETUP, REQUESTFILE, CHECKNAME, LOGIN, NEWCHAR, DELCHAR, ADDME, FACE, MOVE, APPLY, EXAMINE, INVMOVE, GUITALK }
internal enum SC { PING, DRAWINFO, ADDME_FAIL, MAP2, DRAWINFO2, ITEMX, SOUND, TARGET, UPITEM, DELITEM, STATS, IMAGE, FACE, SKILLRDY,
    PLAYER, SPELL_LIST, SKILL_LIST, GOLEMCMD, ACCNAME_SUC, SETUP, DATA, ITEMY, GROUP, INVITE, GROUP_UPDATE, INTERFACE, BOOK, MARK, ACCOUNT, CHANNELMSG }

internal class Account { public string Name, Password; public List<Character> Chars = new List<Character>(); }
internal class Character { public string Name; public byte Race, Gender, Skill; }

public class GameServer
{
    // Client file ids (DataSync.ServerDataFiles): SPELLS 2, SETTINGS 3, ANIMS 4, BMAPS 5.
    internal readonly Dictionary<int, byte[]> Files = new Dictionary<int, byte[]>();
    internal readonly List<string> FaceNames = new List<string> { "blank.0" };
    internal readonly List<byte[]> FacePngs = new List<byte[]> { new byte[0] };
    internal readonly List<int[]> RaceAdjust = new List<int[]>();   // Str Dex Con Int Wis Pow Cha
    internal readonly List<string> RaceFaces = new List<string>();  // four per race: male, female, two more
    internal readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
    readonly List<TcpClient> clients = new List<TcpClient>();
    TcpListener listener;
    int lastTag;

    public GameServer(string dataDir)
    {
        var bmaps = new StringBuilder("0 0 blank.0\n");
        foreach (string path in Directory.GetFiles(Path.Combine(dataDir, "faces"), "*.png").OrderBy(Path.GetFileName, StringComparer.Ordinal))
        {
            byte[] png = File.ReadAllBytes(path);
            FaceNames.Add(Path.GetFileNameWithoutExtension(path));
            FacePngs.Add(png);
            bmaps.Append($"{png.Length} {Crc32(png):x} {FaceNames[^1]}\n");
        }
        Files[5] = Encoding.ASCII.GetBytes(bmaps.ToString());
        Files[3] = File.ReadAllBytes(Path.Combine(dataDir, "settings"));
        Files[4] = File.ReadAllBytes(Path.Combine(dataDir, "anims"));
        Files[2] = File.ReadAllBytes(Path.Combine(dataDir, "spells"));

        string settings = Encoding.ASCII.GetString(Files[3]).Replace("\r", "");
        foreach (Match m in Regex.Matches(settings, @"^\d+ \d+ \d+ \d+ \d+ \d+ \d+$", RegexOptions.Multiline))
            RaceAdjust.Add(m.Value.Split(' ').Select(int.Parse).ToArray());
        foreach (Match m in Regex.Matches(settings, @"^\d \S+? (\S+?)$", RegexOptions.Multiline))
            RaceFaces.Add(m.Groups[1].Value);
    }

    public void Start(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); } catch (Exception) { return; }
                c.NoDelay = true;
                lock (clients) clients.Add(c);
                new Thread(() => new Connection(this, c).Run()) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener?.Stop();
        lock (clients) { foreach (var c in clients) c.Close(); clients.Clear(); }
    }

    internal void Forget(TcpClient c) { lock (clients) clients.Remove(c); }
    internal int NewTag() => Interlocked.Increment(ref lastTag);
    internal int Face(string name) => FaceNames.IndexOf(name);

    internal static uint Crc32(byte[] data)
    {
        uint c = 0xFFFFFFFF;
        foreach (byte b in data)
        {
            c ^= b;
            for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (0u - (c & 1)));
        }
        return ~c;
    }
}

// Builds a little-endian payload.
internal class Pkt
{
    readonly MemoryStream ms = new MemoryStream();
    public Pkt B(int v) { ms.WriteByte((byte)v); return this; }
    public Pkt US(int v) { ms.Write(BitConverter.GetBytes((ushort)v)); return this; }
    public Pkt I(int v) { ms.Write(BitConverter.GetBytes(v)); return this; }
    public Pkt Raw(byte[] b) { ms.Write(b); return this; }
    public Pkt Str(string s) => Raw(Encoding.ASCII.GetBytes(s)).B(0);
    public Pkt Len(string s) => B(s.Length).Raw(Encoding.ASCII.GetBytes(s)); // length byte + chars
    public byte[] Get() => ms.ToArray();
}

// Reads a client payload.
internal class Reader
{
    readonly byte[] b; int p;
    public Reader(byte[] b) { this.b = b; }
    public bool More => p < b.Length;
    public int Byte() => b[p++];
    public int Short() { p += 2; return BitConverter.ToInt16(b, p - 2); }
    public int Int() { p += 4; return BitConverter.ToInt32(b, p - 4); }
    public string Str()
    {
        if (!More) return null;
        int end = Array.IndexOf(b, (byte)0, p);
        if (end < 0) end = b.Length;
        string s = Encoding.ASCII.GetString(b, p, end - p);
        p = Math.Min(end + 1, b.Length);
        return s;
    }
}

internal class Connection
{
    // Commands without a length field, and their payload sizes.
    static readonly Dictionary<int, int> Fixed = new Dictionary<int, int>
        { [(int)CS.REQUESTFILE] = 1, [(int)CS.FACE] = 2, [(int)CS.MOVE] = 2, [(int)CS.APPLY] = 4, [(int)CS.EXAMINE] = 4, [(int)CS.INVMOVE] = 12 };

    readonly GameServer srv;
    readonly TcpClient client;
    readonly NetworkStream ns;
    Account account;
    Session session;

    public Connection(GameServer srv, TcpClient client) { this.srv = srv; this.client = client; ns = client.GetStream(); }

    public void Run()
    {
        try
        {
            int b;
            while ((b = ns.ReadByte()) >= 0)
            {
                int cmd = b & 0x7f, len = 0;
                if ((b & 0x80) == 0 && Fixed.TryGetValue(cmd, out int n)) len = n;
                else foreach (byte x in Read((b & 0x80) != 0 ? 4 : 2)) len = len << 8 | x; // big-endian length
                Handle((CS)cmd, new Reader(Read(len)));
            }
        }
        catch (Exception) { } // disconnected (or a malformed command): the thread ends
        finally { client.Close(); srv.Forget(client); }
    }

    byte[] Read(int n) { var buf = new byte[n]; ns.ReadExactly(buf); return buf; }

    public void Send(SC cmd, byte[] p)
    {
        byte[] head = p.Length > 65535
            ? new[] { (byte)((int)cmd | 0x80) }.Concat(BitConverter.GetBytes(p.Length)).ToArray()
            : new[] { (byte)cmd }.Concat(BitConverter.GetBytes((ushort)p.Length)).ToArray();
        ns.Write(head.Concat(p).ToArray());
    }

    static bool ValidName(string s) => !string.IsNullOrEmpty(s) && s.Length <= 20 && s.All(char.IsAsciiLetterOrDigit);
    string FileInfo(int id) => $"{srv.Files[id].Length}|{GameServer.Crc32(srv.Files[id]):x}";

    void Handle(CS cmd, Reader r)
    {
        switch (cmd)
        {
            case CS.SETUP:
                Send(SC.SETUP, new Pkt().Str($"sn 1 bpf {FileInfo(5)} stf {FileInfo(3)} amf {FileInfo(4)} spf {FileInfo(2)}").Get());
                break;
            case CS.REQUESTFILE: SendFile(r.Byte()); break;
            case CS.CHECKNAME: Send(SC.ACCNAME_SUC, new[] { (byte)(ValidName(r.Str()) ? 0 : 2) }); break;
            case CS.LOGIN: Login(r.Byte(), r.Str(), r.Str()); break;
            case CS.NEWCHAR: NewChar((byte)r.Byte(), (byte)r.Byte(), (byte)r.Byte(), r.Str(), r.Str()); break;
            case CS.ADDME:
                string name = r.Str();
                Character ch;
                lock (srv.Accounts) ch = account?.Chars.Find(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (ch == null) Send(SC.ADDME_FAIL, new byte[] { 1 });
                else (session = new Session(srv, this, ch)).Enter();
                break;
            case CS.FACE:
                int id = r.Short();
                if (id > 0 && id < srv.FacePngs.Count)
                    Send(SC.IMAGE, new Pkt().I(id).I(srv.FacePngs[id].Length).Raw(srv.FacePngs[id]).B(0).Get());
                break;
            case CS.MOVE: session?.Move(r.Byte()); break;
            case CS.APPLY: session?.Apply(r.Int()); break;
            case CS.INVMOVE: session?.InvMove(r.Int(), r.Int(), r.Int()); break;
            case CS.GUITALK:
                r.Byte();
                string answer = Npc.Answer(r.Str() ?? "");
                if (answer != null) Send(SC.INTERFACE, new Pkt().B(1).Str(answer).Get());
                break;
        }
    }

    void SendFile(int id)
    {
        if (!srv.Files.TryGetValue(id, out byte[] data)) return;
        var p = new Pkt();
        if (id == 3 || id == 5) // settings and bmaps go compressed
        {
            var ms = new MemoryStream();
            using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(data);
            p.B((id + 1) | 0x80).I(data.Length).Raw(ms.ToArray());
        }
        else p.B(id + 1).Raw(data);
        Send(SC.DATA, p.Get());
    }

    void SendAccount(Account a)
    {
        var p = new Pkt().B(0);
        foreach (var c in a.Chars) p.Str(c.Name).B(c.Race).B(1).B(c.Gender); // name, class, level, anything
        Send(SC.ACCOUNT, p.Get());
    }

    void Login(int mode, string name, string pwd)
    {
        lock (srv.Accounts)
        {
            bool known = srv.Accounts.TryGetValue(name ?? "", out Account a);
            if (mode == 0 && known && a.Password == pwd) { account = a; SendAccount(a); }
            else if (mode == 0) Send(SC.ACCOUNT, new byte[] { (byte)(known ? 3 : 2) });
            else if (mode == 1 && known) Send(SC.ACCOUNT, new byte[] { 1 });
            else if (mode == 1 && ValidName(name) && !string.IsNullOrEmpty(pwd))
            {
                srv.Accounts[name] = account = new Account { Name = name, Password = pwd };
                SendAccount(account);
            }
            else Send(SC.ACCOUNT, new byte[] { 2 });
        }
    }

    void NewChar(byte race, byte gender, byte skill, string name, string reclaim)
    {
        lock (srv.Accounts)
        {
            if (account == null || !ValidName(name)) { Send(SC.ADDME_FAIL, new byte[] { 1 }); return; }
            Account owner = srv.Accounts.Values.FirstOrDefault(a => a.Chars.Exists(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)));
            if (owner == account) Send(SC.ADDME_FAIL, new byte[] { 1 });
            else if (owner != null && string.IsNullOrEmpty(reclaim)) Send(SC.ADDME_FAIL, new byte[] { 2 });
            else if (owner != null && reclaim != owner.Password) Send(SC.ADDME_FAIL, new byte[] { 1 });
            else
            {
                if (owner != null)
                {
                    Character c = owner.Chars.Find(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                    owner.Chars.Remove(c);
                    account.Chars.Add(c);
                }
                else account.Chars.Add(new Character { Name = name, Race = race < srv.RaceAdjust.Count ? race : (byte)0, Gender = gender, Skill = skill });
                SendAccount(account);
            }
        }
    }
}
