using Protocol.Login;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class LoginMenu : MonoBehaviour
{
    public InputField UsernameField;
    public InputField PasswordField;
    public Selectable FirstSelectable;

    public CharSelectMenu CharSelectMenu;
    public TMP_Text MessageText;   // Where the server as well as us displays any failed login attempt

    // Try to simulate pressing on first selectable we find if we have nothing selected in menu and we try to put in username/password
    // Similng pressing login button if we have the login button selected and we hit enter
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Selectable next = EventSystem.current.currentSelectedGameObject?.GetComponent<Selectable>().FindSelectableOnDown();
            if (next == null)
            {
                next = FirstSelectable;
            }
            // The null check covers an unassigned FirstSelectable.
            next?.Select();
        }
        else if (Input.GetKeyDown(KeyCode.Return) && EventSystem.current.currentSelectedGameObject != this.gameObject)
        {
            TryLogin();
        }
    }

    // Gets called when we want to display the login menu
    public void Show()
    {
        this.gameObject.SetActive(true);
        Global.Messenger.CallbackFunction = set_message;
    }

    // Gets called whenever we log in of if we press on Create new account.
    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    // Gets called whenever we press the Create new account button.
    public void NewAccount()
    {
        this.Hide();
        Global.MainMenu.CreateAccountMenu.Show();
    }

    // Gets called whenever we try to log in by pressing the button.
    public void TryLogin()
    {
        string username = UsernameField.text;
        string password = PasswordField.text;

        // Empty fields are ignored without any notice, and nothing is sent.
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            return;
        }

        SockBuf buf = new SockBuf(NetworkManager.CommandsCS.LOGIN, false);
        // The leading byte 0 marks a login with an existing account; CreateAccountMenu sends 1.
        buf.AddByte(0);
        buf.AddString(username);
        buf.AddString(password);
        Global.Network.Send(buf.Finish());
        Global.Network.AddCallback(NetworkManager.CommandsSC.ACCOUNT, HandleLoginResponse);
    }

    // Gets called when we have received reply from the server on whether we managed to log in or not.
    public void HandleLoginResponse(byte[] data)
    {
        SockBuf buf = new SockBuf(data);

        // Removed before the switch so that every outcome, failures included, unregisters; the
        // next TryLogin registers it again.
        Global.Network.RemoveCallback(NetworkManager.CommandsSC.ACCOUNT);

        switch ((LoginStatus) buf.GetByte())
        {
            case LoginStatus.OK:
                // The list is cleared before Populate reads the characters from the remaining
                // bytes of the reply.
                CharSelectMenu.ClearCharacters();
                CharSelectMenu.Show();
                this.Hide();
                CharSelectMenu.Populate(buf);
                break;
            case LoginStatus.UNKNOWN:
                // The provided username was not known, hint that maybe they want to create an account
                Global.Messenger.Notify(Global.Messenger.Login.UnknownUsername);
                break;
            case LoginStatus.WRONGPWD:
                // The password was incorrect
                Global.Messenger.Notify(Global.Messenger.Login.PasswordIncorrect);
                break;
            case LoginStatus.BANNED:
                // The account is banned
                Global.Messenger.Notify(Global.Messenger.Login.AccountBanned);
                break;
            default:
                // Something went wrong with us trying to create an account or logging in.
                Global.Messenger.Notify(Global.Messenger.Login.ServerError);
                break;
        }
    }

    // Sets the message to display on the info window
    private void set_message(string msg)
    {
        MessageText.text = msg;
    }

}
