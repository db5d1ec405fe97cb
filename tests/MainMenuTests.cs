/*
 * Tests the client's main menu against the local server: the start's database, messages and server
 * list, a failed connect, the sync of data files, a reply read from a socket in pieces, login,
 * account and character creation, and entering the game. Each test begins on a freshly loaded main
 * menu from the base class. Message waits until a text shows a message taken from
 * Global.Messenger, so the expected words come from the loaded message set.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Jobs 1 to 7: the main menu, against the server stand-in.
public class MainMenuTests : ClientTest
{
    /// <summary>
    /// Polls until the text equals the expected message exactly; a partial match keeps waiting.
    /// </summary>
    static void Message(string path, string expected) =>
        Until(() => Get<TMPro.TMP_Text>(path).text == expected, path + " shows: " + expected);

    [Fact]
    public void StartCopiesTheDatabaseLoadsTheMessagesAndListsTheServers()
    {
        Assert.True(File.Exists(Path.Combine(Engine.DataPath, "sqlite.db")));
        Assert.Equal("Could not connect to the server.", Global.Messenger.Connection.CantConnect);
        string list = Show("/Canvas/ServerSelect/ServerList");
        Assert.Contains("text \"Local\"", list);
        Assert.Contains("text \"Main\"", list);
        Assert.Contains("text \"Legacy\"", list);
    }

    [Fact]
    public void ConnectWithNoServerShowsTheConnectionMessage()
    {
        // Stops the shared server so the connect fails; the finally block restarts it on the same
        // port so later tests in the collection can still connect.
        ClientFixture.Server.Stop();
        try
        {
            Run("click /Canvas/ServerSelect/ServerList/Local", "click /Canvas/ServerSelect/Connect");
            Message("/Canvas/ServerSelect/Message", Global.Messenger.Connection.CantConnect);
        }
        finally
        {
            ClientFixture.Server.Start(13327);
        }
    }

    [Fact]
    public void DataSyncWritesEachFileReadsTheRacesAndShowsTheLogin()
    {
        // Removing all four files and the parsed races forces the connect to fetch every file and
        // read the races afresh.
        foreach (string file in new[] { Directories.BmapsPath, Directories.ClientSettingsPath, Directories.AnimsPath, Directories.SpellsPath })
            File.Delete(file);
        CreateCharMenu.PlayerRaces = null;
        Connect();
        Until(() => File.Exists(Directories.SpellsPath), "the last file arrives");
        string server_data = Path.Combine(System.AppContext.BaseDirectory, "data");
        Assert.Equal(File.ReadAllText(Path.Combine(server_data, "settings")), File.ReadAllText(Directories.ClientSettingsPath));
        Assert.Equal(File.ReadAllText(Path.Combine(server_data, "spells")), File.ReadAllText(Directories.SpellsPath));
        Assert.Equal(26, File.ReadAllLines(Directories.BmapsPath).Length);
        Assert.Equal(new[] { "Human", "Elf", "Dwarf" }, CreateCharMenu.PlayerRaces.ConvertAll(r => r.Name));
        Assert.Equal(4, CreateCharMenu.PlayerRaces[1].Dex);
        Assert.Equal("Elves are quick and wise, fond of old songs and the deep woods.", CreateCharMenu.PlayerRaces[1].Desc);
        Assert.Equal("elf_f.101", CreateCharMenu.PlayerRaces[1].Sprites[1].Name);
        Assert.False(Find("/Canvas/ServerSelect").activeSelf);

        // A server that finds the client's files current answers OK: the client reads its own
        // files, and asks only for the one it lacks.
        string settings = File.ReadAllText(Directories.ClientSettingsPath).Replace("char Elf", "char Gnome");
        // Renaming the elf in the client's own settings copy shows below whether the client read
        // its own file or the server's.
        File.WriteAllText(Directories.ClientSettingsPath, settings);
        File.Delete(Directories.AnimsPath);
        // Hiding the login first lets the check after the parse show that the parse itself opens
        // it again.
        Global.MainMenu.LoginMenu.Hide();
        // A setup reply fed straight to the parser as a NUL-terminated ASCII string, answering OK
        // for each file.
        DataSync.ParseSetupCmd(Encoding.ASCII.GetBytes("sn 1 bpf OK stf OK amf OK spf OK\0"));
        Assert.Equal("Gnome", CreateCharMenu.PlayerRaces[1].Name);
        Assert.NotNull(SpriteLoader.GetSprite(1));
        Assert.True(Find("/Canvas/Login").activeSelf);
        // Only the deleted anims file is fetched, and the settings file keeps the client's edit.
        Until(() => File.Exists(Directories.AnimsPath), "the missing file arrives");
        Assert.Equal(settings, File.ReadAllText(Directories.ClientSettingsPath));
    }

    [Fact]
    public void AReplyWhoseLengthArrivesInPiecesIsReadWhole()
    {
        // Port 0 lets the system pick a free port, read back from LocalEndpoint for the client.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        NetworkManager network = NetworkManager.Create("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        byte[] got = null;
        network.AddCallback(NetworkManager.CommandsSC.DRAWINFO, data => got = data);
        Commands.Frames(1);
        using (TcpClient server = listener.AcceptTcpClient())
        {
            // DRAWINFO with 300 bytes: the length's two bytes come in two segments.
            byte[] rest = new byte[301];
            rest[0] = 1;
            // Each part is written with a pause after it so it arrives as its own segment: the
            // length's high byte 1, then 44, giving 1 × 256 + 44 = 300.
            foreach (byte[] part in new[] { new byte[] { 1 }, new byte[] { 44 }, rest })
            {
                server.GetStream().Write(part);
                Thread.Sleep(100);
            }
            Until(() => got != null, "the reply arrives");
        }
        // The callback receives 300 bytes, the length the two pieces gave together.
        Assert.Equal(300, got.Length);
        network.Disconnect();
        listener.Stop();
    }

    [Fact]
    public void LoginShowsTheAccountsCharactersOrItsMessage()
    {
        string account = NewAccount("right");
        string character = NewCharacter();
        // Restart drops the session NewAccount left, so the next connect lands on the login panel.
        Restart();
        Connect();
        // Submitting empty fields leaves the message empty after twenty frames, and ?? treats a
        // null text as empty.
        Run("click /Canvas/Login/Login", "wait 20");
        Assert.Equal("", Get<TMPro.TMP_Text>("/Canvas/Login/Message").text ?? "");
        Run("type /Canvas/Login/Username nosuchname", "type /Canvas/Login/Password right", "click /Canvas/Login/Login");
        Message("/Canvas/Login/Message", Global.Messenger.Login.UnknownUsername);
        Run("type /Canvas/Login/Username " + account, "type /Canvas/Login/Password wrong", "click /Canvas/Login/Login");
        Message("/Canvas/Login/Message", Global.Messenger.Login.PasswordIncorrect);
        Run("type /Canvas/Login/Password right", "press enter");
        Until(() => Shows("/Canvas/CharSelect", "text \"" + character + "\""), "the character list shows the character");
    }

    [Fact]
    public void CreateAccountChecksEachFieldThenLogsIn()
    {
        string taken = NewAccount();
        Restart();
        Connect();
        // Each submit fixes one more field, so the messages come in the order the checks run:
        // name, password, match, then a taken name.
        Run("click /Canvas/Login/NewAccount", "click /Canvas/CreateAccount/Submit");
        Message("/Canvas/CreateAccount/Message", Global.Messenger.Login.AccountNameInvalid);
        Run("type /Canvas/CreateAccount/Username " + taken, "click /Canvas/CreateAccount/Submit");
        Message("/Canvas/CreateAccount/Message", Global.Messenger.Login.AccountPasswordInvalid);
        Run("type /Canvas/CreateAccount/Password a", "type /Canvas/CreateAccount/PasswordConfirm b", "click /Canvas/CreateAccount/Submit");
        Message("/Canvas/CreateAccount/Message", Global.Messenger.Login.PasswordMismatch);
        Run("type /Canvas/CreateAccount/PasswordConfirm a", "click /Canvas/CreateAccount/Submit");
        Message("/Canvas/CreateAccount/Message", Global.Messenger.Login.AccountNameTaken);
        Run("type /Canvas/CreateAccount/Username " + NewName(), "click /Canvas/CreateAccount/Submit");
        Until(() => Find("/Canvas/CharSelect").activeSelf, "the character list shows");
    }

    [Fact]
    public void CreateCharacterShowsTheRaceFacesAndTakesEachBranch()
    {
        // The first account, with password first, owns the character that the second account later
        // tries to create by name.
        NewAccount("first");
        string reclaimed = NewCharacter();
        Restart();
        NewAccount();
        Run("click /Canvas/CharSelect/NewCharacter");
        Assert.Contains("dropdown \"Human\" [Human, Elf, Dwarf]", Show("/Canvas/CreateChar/Race"));
        Run("choose /Canvas/CreateChar/Race Dwarf");
        Until(() => Get<Image>("/Canvas/CreateChar/Male").sprite != null && Get<Image>("/Canvas/CreateChar/Female").sprite != null, "the faces show");

        Run("click /Canvas/CreateChar/Create");
        Message("/Canvas/CreateChar/Message", Global.Messenger.Login.InvalidCharName);
        Run("type /Canvas/CreateChar/Name " + reclaimed, "click /Canvas/CreateChar/Create");
        // A name owned by another account asks for that account's password; a wrong one reports
        // the name taken, and the right one reclaims the character.
        Message("/Canvas/CreateChar/Message", Global.Messenger.Login.EnterReclaimPass);
        Assert.True(Find("/Canvas/CreateChar/ReclaimPassword").activeSelf);
        Run("type /Canvas/CreateChar/ReclaimPassword wrong", "click /Canvas/CreateChar/Create");
        Message("/Canvas/CreateChar/Message", Global.Messenger.Login.CharNameTaken);
        Run("type /Canvas/CreateChar/ReclaimPassword first", "click /Canvas/CreateChar/Create");
        Until(() => Shows("/Canvas/CharSelect", "text \"" + reclaimed + "\""), "the reclaimed character is listed");
        Run("click /Canvas/CharSelect/NewCharacter");
        Assert.Contains("[Human, Elf, Dwarf]\n", Show("/Canvas/CreateChar/Race"));
    }

    [Fact]
    public void ClickingACharacterEntersTheGame()
    {
        NewAccount();
        NewCharacter();
        // Clearing the tag first means the wait sees a tag set by this login's PLAYER reply, not
        // by an earlier test's.
        Player.PlayerTag = 0;
        Run("click /Canvas/CharSelect/Character1");
        Until(() => Player.PlayerTag != 0, "the server's PLAYER gives the tag");
        Assert.True(SceneManager.GetSceneByName("InGame").IsValid());
        Assert.False(SceneManager.GetSceneByName("MainMenu").IsValid());
    }
}
