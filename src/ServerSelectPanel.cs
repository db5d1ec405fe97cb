using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ServerSelectPanel : MonoBehaviour
{
    public LoginMenu LoginMenu;    // Which panel we will display after we select a server, if we select one that is up and running

    public TMP_Text Message;   // What server tells us

    [SerializeField]
    private ListBox server_list;

    private class server
    {
        public string Host;
        public int Port;
    }

    /// <summary>
    /// The key is both the name shown in the list and the lookup for host and port; every entry
    /// uses port 13327.
    /// </summary>
    private static Dictionary<string, server> servers = new Dictionary<string, server>
    {
        { "Local", new server { Host = "127.0.0.1", Port = 13327 } },
        { "Main", new server { Host = "203.0.113.10", Port = 13327 } },
        { "Legacy", new server { Host = "203.0.113.20", Port = 13327 } },
    };

    private void Start()
    {
        // Messenger notices go to this panel until another menu's Show takes them over.
        Global.Messenger.CallbackFunction = set_message;
        server_list.SetDataSource(servers.Keys);
    }

    // Gets called when we click the button to log into a certain server
    public void ClickLogin()
    {
        // Reads the first ListBox among the children, which may differ from server_list; the
        // result is null when nothing is selected.
        string choice = GetComponentInChildren<ListBox>()?.GetSelected();

        if (choice != null)
        {
            // This will kick off an attempt to connect to whichever server we chose
            // If connected to server, main game loop will pick up on change and switch to main menu
            if (servers.ContainsKey(choice))
            {
                // Replaces Global.Network with a manager for the chosen host and port.
                Global.Network = NetworkManager.Create(servers[choice].Host, servers[choice].Port);
            }
        }
    }

    // Gets called when we disconnect from a server
    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    // Gets called when we want to show this panel to select server to connect to
    public void Show()
    {
        // The list is reloaded on every Show.
        server_list.SetDataSource(servers.Keys);
        this.gameObject.SetActive(true);
    }

    // Sets the message to display on the info window
    private void set_message(string msg)
    {
        Message.text = msg;
    }
}
