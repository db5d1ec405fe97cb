/*
 * Shows a character-selection screen, fills its panel array with names read from a buffer, and
 * routes messenger text to a label. Populate reads entries until the buffer is empty and hands
 * each name to AddCharacter, which fills the first hidden panel. Show hooks the message callback
 * and focuses the first panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CharSelectMenu : MonoBehaviour
{
    /**********
    * Display *
    **********/
    public TMP_Text MessageText;
    public void Show()
    {
        gameObject.SetActive(true);
        Global.Messenger.CallbackFunction = set_message;
        // Focus is set only when the first panel is active, so an empty list leaves nothing
        // selected.
        if(Characters[0]?.isActiveAndEnabled == true)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(Characters[0].gameObject, null);
        }
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }
    
    /************
    * Characters *
    ************/
    public CharSelectPanel[] Characters = new CharSelectPanel[6];
    public void ClearCharacters()
    {
        foreach (CharSelectPanel panel in Characters)
        {
            panel.gameObject.SetActive(false);
        }
    }
	public void AddCharacter(string name)
	{
        GameObject obj = null;
        foreach (CharSelectPanel panel in Characters)
        {
            // An inactive panel counts as a free slot; once all panels are active, the name is
            // dropped.
            if(panel.isActiveAndEnabled == false)
            {
                obj = panel.gameObject;
                break;
            }
        }
        if(obj != null)
        {
            obj.SetActive(true);
            obj.GetComponentInChildren<Text>().text = name;
        }
	}
    public void Populate(SockBuf sb)
    {
		while(sb.Size > 0)
		{
            string name = sb.GetString();
            // These three bytes are read only to move past them to the next entry.
            sb.GetByte();			// class		
			sb.GetByte();			// alvl
			sb.GetByte();			// baba
			
			AddCharacter(name);
		}
    }
    
    /**************
    * Char Create *
    **************/
    public void CreateCharacter()
    {
        Hide();
        Global.MainMenu.CreateCharMenu.Show();
    }

    private void set_message(string msg)
    {
        MessageText.text = msg;
    }
    
}
