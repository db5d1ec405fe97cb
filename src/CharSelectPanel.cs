using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One character of the account on the character select screen; its name is in a Text child.
/// </summary>
public class CharSelectPanel : MonoBehaviour
{
    // Gets called when we click on the character, to play it
    public void OnClick()
    {
        SockBuf buf = new SockBuf(NetworkManager.CommandsCS.ADDME, false);
        buf.AddString(GetComponentInChildren<Text>().text);
        Global.Network.Send(buf.Finish());
        SceneSwitcher.LoadGameScene();
    }
}
