using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// One server stand-in on 127.0.0.1:13327 and one data folder for the whole run; the scenes as the
// start builds them.
public sealed class ClientFixture : IDisposable
{
    public static GameServer Server;
    public static string Root;

    public ClientFixture()
    {
        Root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(Root, "Client.slnx")))
            Root = Path.GetDirectoryName(Root);
        Directory.SetCurrentDirectory(Root);
        string data = Path.Combine(Path.GetTempPath(), "client-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Engine.DataPath = data;
        Scenes.Register();
        Server = new GameServer(Path.Combine(AppContext.BaseDirectory, "data"));
        Server.Start(13327);
    }

    public void Dispose() => Server.Stop();
}

[CollectionDefinition("client")]
public class ClientCollection : ICollectionFixture<ClientFixture>
{
}

// Each test starts the client anew, as the start does, and acts through the start's commands.
[Collection("client")]
public abstract class ClientTest
{
    static int accounts;

    protected ClientTest() => Restart();

    protected static void Restart()
    {
        // A start is a new process, whose sprite tables are empty: a face asked for by an earlier
        // test whose reply never came would otherwise wait for ever.
        foreach (string table in new[] { "sprites_by_id", "sprites_by_name", "icons_by_name" })
            ((IDictionary)typeof(SpriteLoader).GetField(table, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        Engine.Reset();
        SceneManager.LoadScene("MainMenu");
        Commands.Frames(2);
    }

    protected static void Run(params string[] lines)
    {
        foreach (string line in lines)
            Assert.True(Commands.Execute(line));
    }

    protected static string Show(string path = "") => Commands.Show(path);

    protected static GameObject Find(string path) => Commands.Find(path);

    protected static T Get<T>(string path) => Find(path).GetComponent<T>();

    // Lets frames pass until the condition holds (the server's replies take real time).
    protected static void Until(Func<bool> condition, string what)
    {
        for (int i = 0; i < 400 && !condition(); i++)
            Commands.Frames(1);
        Assert.True(condition(), what + "\n" + Show());
    }

    protected static bool Shows(string path, string text)
    {
        try { return Show(path).Contains(text); }
        catch (ArgumentException) { return false; }
    }

    protected static void Connect()
    {
        Run("click /Canvas/ServerSelect/ServerList/Local", "click /Canvas/ServerSelect/Connect");
        Until(() => Find("/Canvas/Login").activeSelf, "the login panel shows");
    }

    protected static string NewName() => "u" + Interlocked.Increment(ref accounts) + Guid.NewGuid().ToString("N").Substring(0, 8);

    // Connects and creates an account; ends on the character list.
    protected static string NewAccount(string password = "pw")
    {
        string name = NewName();
        Connect();
        Run("click /Canvas/Login/NewAccount", "type /Canvas/CreateAccount/Username " + name,
            "type /Canvas/CreateAccount/Password " + password, "type /Canvas/CreateAccount/PasswordConfirm " + password,
            "click /Canvas/CreateAccount/Submit");
        Until(() => Find("/Canvas/CharSelect").activeSelf, "the character list shows");
        return name;
    }

    protected static string NewCharacter(string race = "Human")
    {
        string name = NewName();
        Run("click /Canvas/CharSelect/NewCharacter", "choose /Canvas/CreateChar/Race " + race, "type /Canvas/CreateChar/Name " + name,
            "click /Canvas/CreateChar/Create");
        Until(() => Shows("/Canvas/CharSelect", name), "the new character is listed");
        return name;
    }

    // A new account and character, in the game with the server's first replies handled.
    protected static void EnterGame()
    {
        NewAccount();
        NewCharacter();
        Run("click /Canvas/CharSelect/Character1");
        // The ground's first item is selected as it arrives, which would undo an earlier click.
        Until(() => Shows("/Canvas/InvEquip/Inventory", "sword") && Shows("/Canvas/Below", "red apple") && Shows("/Viewport", "sprite"), "the game shows");
    }
}
