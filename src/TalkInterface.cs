/*
 * Shows a dialogue panel filled from server messages and sends the player's choices back. Start
 * registers handle_interface_cmd for the INTERFACE command and hides the panel. Each message
 * clears the panel, then either hides it or fills it from a parsed NPC string and shows it. Link
 * clicks, button actions and the greeting input all reply through SendText. Clear removes the
 * button listeners, so each message binds them again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;

public class TalkInterface : MonoBehaviour
{
	public enum InterfaceMode         : int {
					   NO             = 0,
					   NPC            = 1,
					   RHETORICAL     = 2,
					   QUEST          = 3,
					   END 
						    };

	public SpriteData HeaderSprite;
	public string Header 
		{ 
		set { HeaderText.text = value; }
		get { return HeaderText.text; }
		}
	public string Title 
		{ 
		set { TitleText.text = value; }
		get { return TitleText.text; }
		}
	public string Body 
		{ 
		set { BodyText.text = value; }
		get { return BodyText.text; }
		}
	[SerializeField] UnityEngine.UI.Image HeaderImage;
	[SerializeField] TMP_Text HeaderText;
	[SerializeField] TMP_Text TitleText;
	[SerializeField] TMP_Text BodyText;
	[SerializeField] TMP_Text LinkPanel;
	[SerializeField] RectTransform BodyPanel;

	[SerializeField] UnityEngine.UI.Button LHSButton;
	[SerializeField] TMP_Text LHSButtonText;
	[SerializeField] UnityEngine.UI.Button RHSButton;
	[SerializeField] TMP_Text RHSButtonText;
	[SerializeField] TMP_InputField InputField;

	Color originalLinkColor;

	void Start ()
		{
		// The link colour is cached only when a TMP_Text is found, and the lookup is skipped if
		// LinkPanel is unassigned.
		var text = LinkPanel?.GetComponent<TMP_Text>();
		if (text) originalLinkColor = text.color;
		Global.Network?.AddCallback(NetworkManager.CommandsSC.INTERFACE, handle_interface_cmd); 

		// The panel stays hidden until an INTERFACE message arrives, and with no network none ever
		// does.
		Hide(); // the GO starts out active, but there's no content so hide it
		}

	void Update ()
		{
		}

	/// <summary>
	/// Header and Title text are not reset here. Removing the listeners matters because each NPC
	/// message adds new ones, and without this a click would fire every earlier binding.
	/// </summary>
	public void Clear ()
		{
		if (HeaderImage) HeaderImage.sprite = null;
		HeaderSprite = null;
		BodyText.text = "";
		LinkPanel.text = "";
		LHSButtonText.text = "";
		LHSButton.onClick.RemoveAllListeners();
		RHSButtonText.text = "";
		RHSButton.onClick.RemoveAllListeners();
		}

    public void Hide()
		{
		gameObject.SetActive(false);
		}

    public void Show()
		{
		gameObject.SetActive(true);
		}

	public void Close_Click ()
		{
		Hide();
		}

	public void BodyPanel_Click ()
		{
		var tmp = BodyPanel.GetComponentInChildren<TMP_Text>();
		// FindIntersectingLink returns -1 when no link is under the pointer, so clicks on plain
		// text send nothing.
		var linkIndex = TMP_TextUtilities.FindIntersectingLink(tmp, Input.mousePosition, null);
		if (0 <= linkIndex)
			{
			var info = tmp.textInfo.linkInfo[linkIndex];
			SendText(info.GetLinkID());
			}
		}

	public void LinkPanel_Click ()
		{
		var tmp = LinkPanel.GetComponentInChildren<TMP_Text>();
		var linkIndex = TMP_TextUtilities.FindIntersectingLink(tmp, Input.mousePosition, null);
		if (0 <= linkIndex)
			{
			var info = tmp.textInfo.linkInfo[linkIndex];
			SendText(info.GetLinkID());
			}
		}

	public void SendText (string msg)
		{
		// The packet holds the GUITALK command, the byte 1, then the string.
		var sockbuf = new SockBuf (NetworkManager.CommandsCS.GUITALK, false);
		sockbuf.AddByte(1);
		sockbuf.AddString(msg);
		Global.Network?.Send(sockbuf.Finish());
		}

	public void SendGreeting (InputAction.CallbackContext context)
		{
		if (context.performed)
			SendText("hello");
		}

	void handle_interface_cmd (byte[] data)
		{
		var sockbuf = new SockBuf (data);
		// The first byte picks the mode. Modes other than NO and NPC only clear the panel and
		// leave its visibility unchanged.
		var mode = (InterfaceMode) sockbuf.GetByte();
		Clear();
		switch (mode)
			{
			case InterfaceMode.NO:
				Hide();
				break;
			case InterfaceMode.NPC:
				var str = sockbuf.GetString();
				var ince = new SENTInce(str);
				// An invalid parse leaves the panel cleared but neither shown nor hidden.
				if (ince.Valid) 
					{
					HeaderText.text = ince.HeaderText;
					TitleText.text = ince.Title;
					BodyText.text = ince.Message;

					ince.HeaderImage?.AwaitSprite(HeaderImage);

					LinkPanel.text = "";

					LHSButtonText.text = ince.LHSButton.Item1;
					RHSButtonText.text = ince.RHSButton.Item1;

					// An empty or "goodbye" action closes the panel locally instead of sending
					// anything.
					if (ince.LHSButton.Item2 == string.Empty || ince.LHSButton.Item2 == "goodbye") 
						LHSButton.onClick.AddListener (delegate { Hide(); });
					else
						LHSButton.onClick.AddListener (delegate { SendText (ince.LHSButton.Item2); });
					if (ince.RHSButton.Item2 == string.Empty || ince.RHSButton.Item2 == "goodbye") 
						RHSButton.onClick.AddListener (delegate { Hide(); });
					else
						RHSButton.onClick.AddListener (delegate { SendText (ince.RHSButton.Item2); });

					// put all the links in the Body
					if (ince.Links.Count > 0)
						{
						// For message "Hi" with links A and B, the body becomes
						// "Hi\n\n\n\nA\n\nB\n\n".
						BodyText.text += "\n\n\n\n";
						foreach (var link in ince.Links)
							BodyText.text += link + "\n\n";
						}

					// put the sidetopics in a link panel
					foreach (var link in ince.SideTopics)
						LinkPanel.text += link + "\n";

					Show();
					}
				break;
			}
		}
}
