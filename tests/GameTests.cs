/*
 * Plays the client through the game against the local server the fixture runs, driving it by text
 * commands and checking the text Show prints for scene paths. Most tests reach the game through
 * the base class's account and character steps, act with Run and wait with Until, since the
 * server's replies take real frames. One test instead launches the example program twice as its
 * own process in a temporary folder and searches its printed output, to see faces cached by the
 * first start and reused by the second.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Jobs 8 to 16: in the game, against the server stand-in. The player starts at (12,12) with the
// view's origin at (4,4): the tree is at view cell (11,5), the house at (13,10) and (14,10), the orc
// at (15,6).
public class GameTests : ClientTest
{
    /// <summary>
    /// Prefix of the inventory list's entries: an entry's path is this plus the item's name, and
    /// Below does the same for the ground list.
    /// </summary>
    const string Inv = "/Canvas/InvEquip/Inventory/Panel/";
    const string Below = "/Canvas/Below/Panel/";

    static bool Has(string path, string text) => Shows(path, text);

    [Fact]
    public void MapShowsTheLayersDarknessMultiPartAndDoubleHeightAndCachesServerFaces()
    {
        EnterGame();
        // Tiles print as Tile_X{x}_Y{y}_L{layer}; the orc's layer 3 tile has a face only once the
        // server has sent it.
        Until(() => Has("/Viewport/Tile_X15_Y6_L3", "sprite 48x48"), "the orc's face arrives from the server");
        Assert.True(File.Exists(Path.Combine(Engine.DataPath, "cache", "orc.101.png")));
        string map = Show("/Viewport");
        Assert.Contains("Tile_X8_Y8_L0: sprite floor.101 48x24", map);
        Assert.Contains("Tile_X11_Y5_L1_D: sprite", map);
        // The house's two cells carry one 48x48 face, placed 0.96 - 0.72 = 0.24 apart in x at the
        // same y.
        Assert.Contains("Tile_X13_Y10_L1: sprite house.101 48x48 at 0.72,0.74", map);
        Assert.Contains("Tile_X14_Y10_L1: sprite house.101 48x48 at 0.96,0.74", map);
        // At least one floor tile must print a colour whose first figure is below 1.
        Assert.Matches(@"Tile_X\d+_Y\d+_L0: sprite floor.101 48x24 at \S+ color 0\.\d\d", map);
        Assert.True(Find("/Canvas/Target").activeSelf);
        Assert.Contains("text \"80%\"", Show("/Canvas/Target"));

        // Twenty steps east the view's origin lies in the eastern map: the map cache shifts, and the
        // floor seen eight cells west now shows in fog.
        for (int step = 0; step < 20; step++)
            Run("press d", "wait 6");
        // Until allows up to 400 frames beyond the twenty steps, and both checks read the colour
        // printed for tile (0,8).
        Until(() => Has("/Viewport/Tile_X0_Y8_L0", "color 0.00 0.") && Has("/Viewport/Tile_X0_Y8_L0", "0.80"), "the view crosses into the other map");
        Assert.Contains("sprite floor.101", Show("/Viewport/Tile_X8_Y8_L0"));
    }

    [Fact]
    public void NextStartLoadsTheServersFacesFromTheCacheAndPrefersTheUsersOwn()
    {
        // A fresh working folder, so the started program's data folder dir/data begins without
        // cached faces.
        string dir = Directory.CreateTempSubdirectory("client-start-").FullName;
        Directory.CreateSymbolicLink(Path.Combine(dir, "StreamingAssets"), Path.Combine(ClientFixture.Root, "StreamingAssets"));
        Directory.CreateSymbolicLink(Path.Combine(dir, "ui"), Path.Combine(ClientFixture.Root, "ui"));
        Directory.CreateDirectory(Path.Combine(dir, "gfx_user"));
        // The tree's face name gets the server's floor image; the second start then shows tile
        // (11,5) at 48x24, the floor's size, which proves the user's file was used.
        File.Copy(Path.Combine(System.AppContext.BaseDirectory, "data", "faces", "floor.101.png"), Path.Combine(dir, "gfx_user", "tree.d.101.png"));
        string account = NewName();
        // The started program cannot be polled, so fixed frame waits give the server's replies
        // time to arrive.
        string[] connect = { "click /Canvas/ServerSelect/ServerList/Local", "click /Canvas/ServerSelect/Connect", "wait 60" };
        string[] enter = { "click /Canvas/CharSelect/Character1", "wait 150", "show /Viewport", "quit" };

        // Both starts share the fixture's server, so the account made in the first start can log
        // in during the second.
        string first = Start(dir, connect.Concat(new[] { "click /Canvas/Login/NewAccount", "type /Canvas/CreateAccount/Username " + account,
            "type /Canvas/CreateAccount/Password pw", "type /Canvas/CreateAccount/PasswordConfirm pw", "click /Canvas/CreateAccount/Submit", "wait 60",
            "click /Canvas/CharSelect/NewCharacter", "type /Canvas/CreateChar/Name " + NewName(), "click /Canvas/CreateChar/Create", "wait 60" }).Concat(enter));
        Assert.Contains("Request face from server", first);
        Assert.Contains("Tile_X15_Y6_L3: sprite 48x48", first);
        Assert.True(File.Exists(Path.Combine(dir, "data", "cache", "orc.101.png")));

        string second = Start(dir, connect.Concat(new[] { "type /Canvas/Login/Username " + account, "type /Canvas/Login/Password pw",
            "click /Canvas/Login/Login", "wait 60" }).Concat(enter));
        // With orc.101.png now cached in dir/data/cache, the orc's face shows without asking the
        // server.
        Assert.DoesNotContain("Request face from server", second);
        Assert.Contains("Tile_X15_Y6_L3: sprite 48x48", second);
        Assert.Contains("Tile_X11_Y5_L1: sprite 48x24", second);
    }

    // Runs the start as a person would, in the folder dir, and gives what it printed.
    static string Start(string dir, System.Collections.Generic.IEnumerable<string> commands)
    {
        // The example program's output folder is taken to mirror this project's, with the
        // repository's tests folder swapped for example.
        string dll = System.AppContext.BaseDirectory.Replace(Path.Combine(ClientFixture.Root, "tests"), Path.Combine(ClientFixture.Root, "example"));
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(dll, "Example.dll") + "\" data")
        {
            WorkingDirectory = dir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using Process process = Process.Start(start);
        // Reading starts before any command is written, so a full output pipe cannot stall the
        // program while input is still going in.
        var output = process.StandardOutput.ReadToEndAsync();
        foreach (string command in commands)
            process.StandardInput.WriteLine(command);
        process.StandardInput.Close();
        // The program gets 60 seconds for all its commands, fixed waits included, and its quit.
        Assert.True(process.WaitForExit(60000), "the start quits");
        return output.Result;
    }

    [Fact]
    public void MoveKeyAndMapClickMoveTheViewButNotWhileAFieldHasFocus()
    {
        EnterGame();
        // The tree starts at view cell (11,5); a step east moves it one cell west, to (10,5).
        Run("press d");
        Until(() => Has("/Viewport/Tile_X10_Y5_L1", "sprite") && !Has("/Viewport/Tile_X11_Y5_L1", "sprite"), "the view moves east");
        // Clicking right of the screen moves north-east: the tree goes from (10,5) to (9,6).
        Run("wait 5", "point 900 384", "press leftButton");
        Until(() => Has("/Viewport/Tile_X9_Y6_L1", "sprite"), "a click to the right of the screen moves the view north-east");

        // The typed quantity field holds the focus, so d must not move the view and the tree stays
        // at (9,6).
        Run("click " + Inv + "gold coins", "press q", "type /Canvas/QuantitySelect/Quantity 5", "press d", "wait 30");
        Assert.True(Has("/Viewport/Tile_X9_Y6_L1", "sprite"));
        // Cancel frees the focus, so the next d moves the tree on to (8,6).
        Run("click /Canvas/QuantitySelect/Cancel", "press d");
        Until(() => Has("/Viewport/Tile_X8_Y6_L1", "sprite"), "the view moves again once the field lost the focus");
    }

    [Fact]
    public void StatsFillTheBarsAndTheStatPanel()
    {
        NewAccount();
        NewCharacter();
        Run("click /Canvas/CharSelect/Character1");
        Until(() => Global.Player != null && Global.Player.HPBar.MaxValue == 50 && Global.Player.GraceBar.MaxValue == 20, "the maxima arrive");
        // Just after the maxima arrive the HP fill is still below 1, because the bars rise over
        // several frames.
        Assert.True(Get<Image>("/Canvas/HP/Fill").fillAmount < 1);
        Until(() => new[] { "HP", "Mana", "Grace" }.All(bar => Get<Image>("/Canvas/" + bar + "/Fill").fillAmount == 1), "the bars fill up step by step");
        Run("click /Canvas/MenuBar/Menu", "click /Canvas/MenuBar/Stats");
        string stats = Show("/Canvas/Stats");
        Assert.Contains("Strength: 12", stats);
        Assert.Contains("Fire: 4", stats);
        Assert.Contains("Snare: 30", stats);
    }

    [Fact]
    public void ItemsAreSelectedSinglyWithMultiSelectAndWithBulkSelect()
    {
        EnterGame();
        var inventory = Global.Player.Inventory;
        string Selected(Inventory list) => string.Join(",", list.SelectedItems.Select(i => i.Name));
        Assert.Equal("red apple", Selected(Global.Player.Below));
        Run("click " + Inv + "short sword");
        Assert.Equal("short sword", Selected(inventory));
        Assert.Equal("", Selected(Global.Player.Below));
        // Ctrl-clicks toggle: gold on, bag on, gold off, leaving the sword and the bag.
        Run("hold leftCtrl", "click " + Inv + "gold coins", "click " + Inv + "leather bag", "click " + Inv + "gold coins", "release leftCtrl");
        Assert.Equal("short sword,leather bag", Selected(inventory));
        // A plain click resets the selection to the helmet; Shift then takes the run from it to
        // the bag in list order, with the gold coins between them.
        Run("click " + Inv + "iron helmet", "hold leftShift", "click " + Inv + "leather bag", "release leftShift");
        Assert.Equal("iron helmet,gold coins,leather bag", Selected(inventory));
        // A selected entry carries a cloned Selection image.
        Assert.Contains("Selection(Clone): image", Show(Inv + "gold coins"));
    }

    [Fact]
    public void DropApplyPickUpBagAndExamineFollowTheServer()
    {
        EnterGame();
        // A single item drops on q with no quantity prompt, unlike the gold stack.
        Run("click " + Inv + "short sword", "press q");
        Until(() => Has("/Canvas/Below", "short sword") && !Has("/Canvas/InvEquip", "short sword"), "the sword is dropped");
        Run("click " + Inv + "gold coins", "press q");
        Assert.Contains("text \"Enter quantity to drop:\"", Show("/Canvas/QuantitySelect"));
        Run("type /Canvas/QuantitySelect/Quantity 20", "click /Canvas/QuantitySelect/OK");
        // Dropping 20 leaves 30 in the inventory, so the stack held 50.
        Until(() => Has(Inv, "\"gold coins\" x30") && Has(Below, "\"gold coins\" x20"), "part of the stack is dropped");
        Run("click " + Inv + "leather bag", "press e");
        Until(() => Has("/Canvas/Container", "silver ring"), "the bag opens");
        Run("click " + Below + "red apple", "press g");
        Until(() => Has(Inv, "red apple") && !Has(Below, "red apple"), "the apple is picked up");
        Run("click " + Below + "arrows", "press b");
        Until(() => Has("/Canvas/Container", "arrows"), "the arrows go into the bag");
        Run("click /Canvas/Below/BagAll");
        Until(() => Has("/Canvas/Container", "short sword") && !Has(Below, "item"), "the whole ground goes into the bag");
        Run("click /Canvas/Container/Panel/short sword", "press q");
        Until(() => Has(Below, "short sword"), "the sword is dropped from the bag");
        Run("click " + Below + "short sword", "press x", "click /Canvas/Below/GetAll");
        Until(() => Has(Inv, "short sword") && !Has(Below, "item"), "all of the ground is picked up");
    }

    [Fact]
    public void DraggingAnItemOffThePanelsDropsItAndHoveringShowsItsName()
    {
        EnterGame();
        // A release at (880,300) keeps the helmet in the list, while one at (512,384) drops it.
        Run("drag " + Inv + "iron helmet 880 300");
        Assert.True(Has(Inv, "iron helmet"));
        Run("drag " + Inv + "iron helmet 512 384");
        Until(() => Has(Below, "iron helmet"), "the helmet is dropped");
        // The server leaves the apple on the ground, so after twenty frames its entry must be back
        // in the ground list.
        Run("drag " + Below + "red apple 512 384", "wait 20");
        Assert.True(Has(Below, "red apple"), "an item the server leaves where it is goes back to its list");
        Run("hover " + Inv + "gold coins");
        Assert.Contains("text \"gold coins\"", Show("/Canvas/Tooltip(Clone)"));
    }

    [Fact]
    public void WornItemsShowInTheirSlotsAndThePanelToggles()
    {
        EnterGame();
        // e wears the unworn sword and helmet; pressed on the worn sword below, it takes the sword
        // off.
        Run("click " + Inv + "short sword", "press e", "click " + Inv + "iron helmet", "press e");
        Until(() => Has("/Canvas/InvEquip/WeaponSlot", "short sword") && Has("/Canvas/InvEquip/HelmetSlot", "iron helmet"), "the slots show the items");
        Assert.Contains("\"short sword\" x1 equipped", Show(Inv + "short sword"));
        Run("click " + Inv + "short sword", "press e");
        Until(() => !Has("/Canvas/InvEquip/WeaponSlot", "item"), "the weapon slot empties");
        Run("press i");
        Assert.False(Find("/Canvas/InvEquip").activeSelf);
        Run("press i");
        Assert.True(Find("/Canvas/InvEquip").activeSelf);
    }

    [Fact]
    public void SpellTabsListTheKnownSpellsAndASpellGoesToAQuickSlot()
    {
        EnterGame();
        Run("click /Canvas/MenuBar/Menu", "click /Canvas/MenuBar/Spells", "wait", "click /Canvas/SpellList/Tabs/Life");
        string life = Show("/Canvas/SpellList/Tabs/LifeContents");
        Assert.Contains("Minor Healing", life);
        Assert.DoesNotContain("Cure Poison", life);
        Run("click /Canvas/SpellList/Tabs/Elemental");
        // Choosing another tab hides the life tab's contents.
        Assert.False(Find("/Canvas/SpellList/Tabs/LifeContents").activeSelf);
        Run("click /Canvas/SpellList/Tabs/ElementalContents/Viewport/ListBox(Clone)/Frostbite", "press f3");
        // The spell shows as a 24x24 icon, where the next test's sword shows at 48x48.
        Assert.Contains("Slot3: image 24x24", Show("/Canvas/QuickBar"));
    }

    [Fact]
    public void QuickSlotsTakeASelectedItemAndApplyItWithThePanelsClosed()
    {
        EnterGame();
        Until(() => Get<Image>(Inv + "short sword").sprite != null, "the sword's face arrives");
        Run("click " + Inv + "short sword", "press f2");
        Assert.Contains("Slot2: image 48x48", Show("/Canvas/QuickBar"));
        // With the panels closed by i, f2 alone applies the slotted sword.
        Run("press i", "press f2");
        Until(() => Find(Inv + "short sword").GetComponent<Item>().Equipped, "the quick slot applies the sword");
    }

    [Fact]
    public void TalkOpensTheDialogueAndLinksAndButtonsReply()
    {
        EnterGame();
        Run("press h");
        Until(() => Find("/Canvas/Talk").activeSelf, "the dialogue opens");
        string talk = Show("/Canvas/Talk");
        Assert.Contains("Header: text \"Guard Aldo\"", talk);
        Assert.Contains("Title: text \"Welcome\"", talk);
        Assert.Contains("<b>traveller</b>! The <i>old</i> road east is <u>closed</u>", talk);
        Assert.Contains("<link=\"work\">Any work?</link>", talk);
        Assert.Contains("Links: text \"<link=\"ruins\">ruins</link>\\n<link=\"tower\">tower</link>\\n\"", talk);
        Assert.Contains("LeftButton/Text: text \"Hello\"", talk);
        // Links lists ruins then tower, and index 1 reaches the tower topic, so the indices count
        // from zero.
        Run("link /Canvas/Talk/Links 1");
        Until(() => Has("/Canvas/Talk/Title", "\"The Tower\""), "the side topic's reply");
        Run("click /Canvas/Talk/LeftButton");
        Until(() => Has("/Canvas/Talk/Title", "\"Welcome\""), "the button's reply");
        Run("link /Canvas/Talk/BodyPanel/Body 1");
        Until(() => Has("/Canvas/Talk/Title", "\"Work\""), "the link's reply");
        // A topic typed and sent with enter gets the same reply as its link.
        Run("type /Canvas/Talk/Input tower", "press enter");
        Until(() => Has("/Canvas/Talk/Title", "\"The Tower\""), "the typed topic's reply");
        Run("click /Canvas/Talk/RightButton");
        Assert.False(Find("/Canvas/Talk").activeSelf);
    }

    [Fact]
    public void MenuBarOpensThePanelsAndLogoutLetsOneLogInAgain()
    {
        string account = NewAccount();
        NewCharacter();
        Run("click /Canvas/CharSelect/Character1");
        Until(() => Has("/Canvas/InvEquip/Inventory", "sword"), "the game shows");
        // Logout is hidden until Menu expands the bar.
        Assert.DoesNotContain("Logout", Show("/Canvas/MenuBar"));
        Run("click /Canvas/MenuBar/Menu");
        Assert.Contains("Logout", Show("/Canvas/MenuBar"));
        // Inventory toggles the already open InvEquip panel off, while Stats and Spells open
        // theirs.
        Run("click /Canvas/MenuBar/Inventory", "click /Canvas/MenuBar/Stats", "click /Canvas/MenuBar/Spells");
        Assert.False(Find("/Canvas/InvEquip").activeSelf);
        Assert.True(Find("/Canvas/Stats").activeSelf && Find("/Canvas/SpellList").activeSelf);
        // Two frames let the logout unload the game scene.
        Run("click /Canvas/MenuBar/Logout", "wait 2");
        Assert.False(SceneManager.GetSceneByName("InGame").IsValid());
        Connect();
        Run("type /Canvas/Login/Username " + account, "type /Canvas/Login/Password pw", "click /Canvas/Login/Login");
        Until(() => Find("/Canvas/CharSelect").activeSelf, "logged in again");
    }
}
