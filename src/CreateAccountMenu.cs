using Protocol.Login;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class CreateAccountMenu : MonoBehaviour
{
    public InputField Username;
    public InputField Password;
    public InputField PasswordConfirm;

    public TMP_Text MessageText;

    private string accepted_username;  // The username that passed the local checks

    /// <summary>
    /// Each local check notifies and returns before anything is sent, so the CHECKNAME buffer built
    /// above is only sent once all three pass.
    /// </summary>
    public void OnSubmit()
    {
        SockBuf buf = new SockBuf(NetworkManager.CommandsCS.CHECKNAME, false);

        if (string.IsNullOrEmpty(Username.text))
        {
            Global.Messenger.Notify(Global.Messenger.Login.AccountNameInvalid);
            return;
        }
        if (string.IsNullOrEmpty(Password.text))
        {
            Global.Messenger.Notify(Global.Messenger.Login.AccountPasswordInvalid);
            return;
        }
        if (Password.text != PasswordConfirm.text)
        {
            Global.Messenger.Notify(Global.Messenger.Login.PasswordMismatch);
            return;
        }

        accepted_username = Username.text;

        buf.AddString(Username.text);
        Global.Network.Send(buf.Finish());
        // The server answers the name check with ACCNAME_SUC, which HandleAccountName handles.
        Global.Network.AddCallback(NetworkManager.CommandsSC.ACCNAME_SUC, HandleAccountName);
    }

    // Gets called whenever we press the button to move from login screen to create account screen
    public void Show()
    {
        this.gameObject.SetActive(true);
        // While this menu is shown, Messenger notices are written into its MessageText.
        Global.Messenger.CallbackFunction = set_message;
    }

    // Gets called whenever we press the button or when we log in
    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    // Checks the reply from the server on if a username is accepted
    public void HandleAccountName(byte[] data)
    {
        SockBuf buf = new SockBuf(data);
        LoginStatus status = (LoginStatus) buf.GetByte();

        if (status != LoginStatus.OK)
        {
            Debug.Log("Response from server: " + status.ToString());
            Global.Messenger.Notify(status == LoginStatus.EXISTS ? Global.Messenger.Login.AccountNameTaken : Global.Messenger.Login.AccountNameInvalid);
            return;
        }

        buf = new SockBuf(NetworkManager.CommandsCS.LOGIN, false);
        // The leading byte is 1 here and 0 in LoginMenu.TryLogin; it tells the server which of the
        // two flows this login belongs to.
        buf.AddByte(1);
        buf.AddString(Username.text);
        buf.AddString(Password.text);
        Global.Network.Send(buf.Finish());
        Global.Network.AddCallback(NetworkManager.CommandsSC.ACCOUNT, HandleLoginResponse);
    }

    // Handles the server's reply to the login with the new account
    public void HandleLoginResponse(byte[] data)
    {
        SockBuf buf = new SockBuf(data);
        LoginStatus status = (LoginStatus) buf.GetByte();
        // Removed before handling, so a later ACCOUNT reply is not routed here again.
        Global.Network.RemoveCallback(NetworkManager.CommandsSC.ACCOUNT);

        switch (status)
        {
            case LoginStatus.OK:
                // The old list is cleared first; Populate reads the characters from the rest of
                // this reply.
                Global.MainMenu.CharSelectMenu.ClearCharacters();
                Global.MainMenu.CharSelectMenu.Show();
                Global.MainMenu.CharSelectMenu.Populate(buf);
                this.Hide();
                break;
            case LoginStatus.EXISTS:
                // The account name is already taken
                Global.Messenger.Notify(Global.Messenger.Login.AccountNameTaken);
                break;
            default:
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
