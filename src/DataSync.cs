/*
 * Loads the client's data files after the server's setup reply. Bitmaps, client settings,
 * animations and spells are each handled in turn: a status of "OK" means the local copy is used,
 * while any other status, or a local file that can't be read, sends a request for that file.
 * request_file sends the request and registers receive_file for the DATA reply. receive_file
 * unpacks the payload, writes it to the matching path and applies it the same way a local load
 * would. Client settings are parsed into the race list of the character creation menu.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

using ICSharpCode.SharpZipLib.Zip.Compression.Streams;


public class DataSync
{

    /// <summary>
    /// The numeric value of each member is the byte sent in a file request; replies carry that
    /// value plus one.
    /// </summary>
    enum ServerDataFiles
    {
        SOUNDS,
        SKILLS,
        SPELLS,
        SETTINGS,
        ANIMS,
        BMAPS,
        NROF
    }

    public static void ParseSetupCmd(byte[] data)
    {
        // Each status is the word after its key, such as "bpf". A key that is absent gives an
        // empty string, and that is handled like any status other than "OK".
        string setup_string = Encoding.ASCII.GetString(data);
        var bpf_status = Regex.Match(setup_string, @"bpf (\w+)").Groups[1].Value;
        var amf_status = Regex.Match(setup_string, @"amf (\w+)").Groups[1].Value;
        var stf_status = Regex.Match(setup_string, @"stf (\w+)").Groups[1].Value;
        var spf_status = Regex.Match(setup_string, @"spf (\w+)").Groups[1].Value;

        var file = new FileResult<string>();
        // Sprite definitions are cleared before any file is handled. Bitmaps come before settings,
        // so when both load locally, SyncSprites has run by the time read_client_settings looks up
        // face sprites.
        SpriteLoader.ClearSpriteDefs();

        /* Check local files, request new from server if checksum fails */
        if (bpf_status == "OK") {
            // Each local file is read into a fresh result; one that can't be read is asked for.
            file = new FileResult<string>();
            Directories.LoadFile(Directories.BmapsPath, file);
            if (file == null || file.Data == null) { 
                Debug.Log("Could not load bmaps definitions!");
                request_file(ServerDataFiles.BMAPS);
            }
            else
                SpriteLoader.SyncSprites();
        }
        else
            request_file(ServerDataFiles.BMAPS);

        if (stf_status == "OK") {
            file = new FileResult<string>();
            Directories.LoadFile(Directories.ClientSettingsPath, file);
            if (file == null || file.Data == null) {
                Debug.Log("Could not load client settings!");
                request_file(ServerDataFiles.SETTINGS);
            }
            else
                read_client_settings(file.Data);

        }
        else
            request_file(ServerDataFiles.SETTINGS);

        // Animations are only checked for loadability; nothing here applies their content.
        if (amf_status == "OK") {
            file = new FileResult<string>();
            Directories.LoadFile(Directories.AnimsPath, file);
            if (file == null || file.Data == null) {
                Debug.Log("Could not load anim definitions!");
                request_file(ServerDataFiles.ANIMS);
            }
        }
        else
            request_file(ServerDataFiles.ANIMS);

        if (spf_status == "OK") {
            file = new FileResult<string>();
            Directories.LoadFile(Directories.SpellsPath, file);
            if (file == null || file.Data == null) {
                Debug.Log("Could not load spell definitions!");
                request_file(ServerDataFiles.SPELLS);
            }
            else
                SpellList.LoadSpells(file.Data);
        }
        else
            request_file(ServerDataFiles.SPELLS);

        // Requests are sent without waiting for replies, so the menu switch happens whether files
        // were loaded or requested.
        Global.MainMenu.ServerSelectMenu.Hide();
        Global.MainMenu.LoginMenu.Show();
    }

    /// <summary>
    /// Sends REQUESTFILE with the member's value as its only argument byte, then registers
    /// receive_file for DATA messages; this registration is repeated on every request.
    /// </summary>
    static void request_file(ServerDataFiles file)
    {
        var buf = new SockBuf(NetworkManager.CommandsCS.REQUESTFILE);
        buf.AddByte((byte)file);
        Global.Network.Send(buf.Finish());

        Global.Network.AddCallback(NetworkManager.CommandsSC.DATA, receive_file);
    }

    static void receive_file(byte[] data) {
        var buf = new SockBuf(data);

        // The first byte names the file, and its high bit marks a deflate-compressed payload.
        byte request = buf.GetByte();

        bool compressed = false;

        if ((request & 0x80) != 0) {
            compressed = true;
            // Clearing the flag bit leaves the id; the 32-bit value that follows is read only to
            // move past it to the compressed data.
            request &= 0x7f;

            buf.GetUInt32();
        }

        // Reply ids are one above the request values; for example, 0x86 is compressed with id 6,
        // which becomes 5, BMAPS.
        request -= 1;

        string file;
        Stream stream;

        if (compressed) {
            // The data is inflated into a memory stream and rewound to the start, so the reader
            // below sees the whole file.
            stream = new MemoryStream();
            using (var decompressed = new InflaterInputStream(buf.GetStream())) {
                decompressed.CopyTo(stream);
            }
            stream.Position = 0;
        } else  // Plain file
            stream = buf.GetStream();

        using (StreamReader reader = new StreamReader(stream))
            file = reader.ReadToEnd();

        stream.Close();

        // Ids with no case below, such as those for sounds or skills, are read and then dropped.
        switch ((ServerDataFiles)request) {

        // Each case saves the text to the same path ParseSetupCmd reads from, then applies it as a
        // local load would.
        case ServerDataFiles.BMAPS:
            Directories.WriteFile(Directories.BmapsPath, file);
            SpriteLoader.SyncSprites();
            break;

        case ServerDataFiles.ANIMS:
            Directories.WriteFile(Directories.AnimsPath, file);
            break;

        case ServerDataFiles.SETTINGS:
            Directories.WriteFile(Directories.ClientSettingsPath, file);
            read_client_settings(file);
            break;

        case ServerDataFiles.SPELLS:
            Directories.WriteFile(Directories.SpellsPath, file);
            SpellList.LoadSpells(file);
            break;

        }
    }

    static void read_client_settings(string settings) {
        var reCharDef  = new Regex("^char (\\S+?)$", RegexOptions.Multiline);
        var reFaceDefs = new Regex("^\\d \\S+? (\\S+?)$.*", RegexOptions.Multiline);
        var reStatAdjs = new Regex("^(\\d+?) (\\d+?) (\\d+?) (\\d+?) (\\d+?) (\\d+?) (\\d+?)$", RegexOptions.Multiline);

        var charDefs  = reCharDef.Matches(settings);
        var faceDefs  = reFaceDefs.Matches(settings);
        var statAdjs  = reStatAdjs.Matches(settings);

        int c_i = 0;

        // The race list is replaced on every call, so a settings file received from the server
        // overrides one read earlier from disk.
        CreateCharMenu.PlayerRaces = new List<CreateCharMenu.PlayerRace>();

        for (int i = 0; i < charDefs.Count; i++) {
            CreateCharMenu.PlayerRaces.Add(new CreateCharMenu.PlayerRace() {
                Name = charDefs[i].Groups[1].Value,
                Sprites = new SpriteData[4]
            });

            // c_i keeps counting across races; for race 1 it runs from 4 to 7 and fills Sprites[0]
            // to Sprites[3] through c_i - 4*i.
            for (int f = c_i + 4; c_i < f; c_i++)
                CreateCharMenu.PlayerRaces[i].Sprites[c_i - 4*i] = SpriteLoader.GetSprite(faceDefs[c_i].Groups[1].Value);

            statAdjs = reStatAdjs.Matches(settings);
            // The seven numbers are read in order as Str, Dex, Con, Int, Wis, Pow and Cha.
            CreateCharMenu.PlayerRaces[i].Str = System.Convert.ToInt32(statAdjs[i].Groups[1].Value);
            CreateCharMenu.PlayerRaces[i].Dex = System.Convert.ToInt32(statAdjs[i].Groups[2].Value);
            CreateCharMenu.PlayerRaces[i].Con = System.Convert.ToInt32(statAdjs[i].Groups[3].Value);
            CreateCharMenu.PlayerRaces[i].Int = System.Convert.ToInt32(statAdjs[i].Groups[4].Value);
            CreateCharMenu.PlayerRaces[i].Wis = System.Convert.ToInt32(statAdjs[i].Groups[5].Value);
            CreateCharMenu.PlayerRaces[i].Pow = System.Convert.ToInt32(statAdjs[i].Groups[6].Value);
            CreateCharMenu.PlayerRaces[i].Cha = System.Convert.ToInt32(statAdjs[i].Groups[7].Value);

            // The description is the text from the end of this race's stat line up to the next
            // occurrence of "char".
            int start_desc_substr = statAdjs[i].Groups[0].Index + statAdjs[i].Groups[0].Length;
            int end_desc_substr = settings.IndexOf("char", start_desc_substr);
            if (end_desc_substr < 0) { // We reached the last player race
                // If neither "char" nor "level" follows, the end stays -1 and Substring throws.
                end_desc_substr = settings.IndexOf("level", start_desc_substr);
            }

            string desc = settings.Substring(start_desc_substr, end_desc_substr - start_desc_substr);
            desc = desc.Trim();
            // Destroy all \n and \r from desc and replace with ' ' for proper word wrapping
            desc = Regex.Replace(desc, @"\r\n?|\n", " ");
            CreateCharMenu.PlayerRaces[i].Desc = desc;
        }
    }
}
