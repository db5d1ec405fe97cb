/*
 * Collects a race, gender, weapon skill and character name, sends them as a new-character request,
 * and then either moves to the character-select menu or shows an error, depending on the reply.
 * Show fills the race dropdown from the static PlayerRaces list, which must be filled before Show
 * runs. Changing the selected race swaps the two preview sprites. CreateCharacter registers one
 * handler for a failure reply and one for an account reply. After a wrong-password reply the
 * reclaim field is shown, and the next request carries its text.
 */
using Protocol;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CreateCharMenu : MonoBehaviour
{
    public class PlayerRace
    {
        public string Name;
        public string Desc; // Description of the race
        public SpriteData[] Sprites;    // SpriteData for male/female sprites

        public int Str;
        public int Dex;
        public int Con;
        public int Int;
        public int Wis;
        public int Pow;
        public int Cha;
    }

    /// <summary>
    /// Shared by every instance; dropdown option i stands for PlayerRaces[i].
    /// </summary>
    public static List<CreateCharMenu.PlayerRace> PlayerRaces;

    public Image MaleSprite;
    public Image FemaleSprite;

    public Dropdown RaceList;
    public Dropdown GenderList;
    public Dropdown WeaponSkill;

    public InputField CharName;
    public InputField ReclaimPass;

    public TMP_Text Message;

    private List<Dropdown.OptionData> races;

    public void Show()
    {
        this.gameObject.SetActive(true);

        // Options are added in PlayerRaces order so option indices match race indices; those of an
        // earlier Show are dropped first.
        races = new List<Dropdown.OptionData>();
        foreach (CreateCharMenu.PlayerRace race in PlayerRaces)
        {
            races.Add(new Dropdown.OptionData(race.Name));
        }
        RaceList.ClearOptions();
        RaceList.AddOptions(races);
        RaceList.value = 0;

        Global.Messenger.CallbackFunction = set_message;
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void ChangeSelectedRace(int race)
    {
        set_race(race);
    }

    public void CreateCharacter()
    {
        if (string.IsNullOrEmpty(CharName.text))
        {
            Global.Messenger.Notify(Global.Messenger.Login.InvalidCharName);
            return;
        }

        SockBuf buf = new SockBuf(NetworkManager.CommandsCS.NEWCHAR, false);
        // Dropdown indices go out as single bytes, so the race byte equals the race's PlayerRaces
        // index; the cast keeps only the low 8 bits of larger values.
        buf.AddByte((byte)RaceList.value);
        buf.AddByte((byte)GenderList.value);
        buf.AddByte((byte)WeaponSkill.value);
        buf.AddString(CharName.text);
        // The reclaim password is appended only once the field has been revealed and filled;
        // otherwise the request ends after the name.
        if (ReclaimPass.IsActive() && !string.IsNullOrEmpty(ReclaimPass.text))
            buf.AddString(ReclaimPass.text);
        Global.Network.Send(buf.Finish());
        Global.Network.AddCallback(NetworkManager.CommandsSC.ADDME_FAIL, create_char_fail);
        Global.Network.AddCallback(NetworkManager.CommandsSC.ACCOUNT, create_char_success);
    }

    private void create_char_success(byte[] data)
    {
        SockBuf buf = new SockBuf(data);
        byte status = buf.GetByte();    // Should be zero
        // Both reply handlers are dropped before the status is checked, so this reply ends the
        // wait whatever its status; a nonzero status leaves this menu open with no message.
        Global.Network.RemoveCallback(NetworkManager.CommandsSC.ACCOUNT);
        Global.Network.RemoveCallback(NetworkManager.CommandsSC.ADDME_FAIL);
        if (status == 0)
        {
            Global.MainMenu.CharSelectMenu.ClearCharacters();
            Global.MainMenu.CharSelectMenu.Show();
            // The buffer is already past the status byte, so Populate reads the character data
            // that follows it.
            Global.MainMenu.CharSelectMenu.Populate(buf);
            Hide();
        }
    }

    private void create_char_fail(byte[] data)
    {
        SockBuf buf = new SockBuf(data);
        Protocol.Login.AddMeStatus status = (Protocol.Login.AddMeStatus) buf.GetByte();
        switch (status)
        {
            case Protocol.Login.AddMeStatus.ADDME_MSG_TAKEN:
                Global.Messenger.Notify(Global.Messenger.Login.CharNameTaken);
                break;
            case Protocol.Login.AddMeStatus.ADDME_MSG_WRONGPWD:
                Global.Messenger.Notify(Global.Messenger.Login.EnterReclaimPass);
                // Revealing and clearing the field means the next CreateCharacter call sends
                // whatever password is typed into it.
                ReclaimPass.gameObject.SetActive(true);
                ReclaimPass.text = "";
                break;
            case Protocol.Login.AddMeStatus.ADDME_MSG_OK:   // Hits the success case
                Global.MainMenu.CharSelectMenu.ClearCharacters();
                Global.MainMenu.CharSelectMenu.Show();
                Global.MainMenu.CharSelectMenu.Populate(buf);
                Hide();
                break;
            default:
                Global.Messenger.Notify(Global.Messenger.Login.ServerError);
                break;
        }
    }

    private void set_race(int race)
    {
        // race must be a valid PlayerRaces index, and each race needs at least two sprites, male
        // first and female second; each AwaitSprite call gets the Image it fills.
        MaleSprite.sprite = PlayerRaces[race].Sprites[0].AwaitSprite(MaleSprite);
        FemaleSprite.sprite = PlayerRaces[race].Sprites[1].AwaitSprite(FemaleSprite);
    }

    private void set_message(string msg)
    {
        Message.text = msg;
    }
}
