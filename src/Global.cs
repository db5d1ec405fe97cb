/*
 * Keeps one Global object alive across scene loads, with static fields giving shared access to
 * game services. Awake destroys any extra copy; the kept one loads sprites, then English messages.
 */
using System.Timers;

using UnityEngine;
using UnityEngine.UI;

public class Global : MonoBehaviour {
	public static NetworkManager Network;
	public static MainMenuHandler MainMenu;
	public static IngameMenus IngameMenus;
	public GameObject TooltipPrefab;
	private static Tooltip tooltip;
	public static MessageManager Messenger;
	public static Player Player;

	public static Tooltip Tooltip {
		get {
			if (tooltip == null) {
				// Made on first use from a scene Global's TooltipPrefab and parented under the
				// root Canvas object.
				GameObject obj = Instantiate(FindObjectOfType<Global>()?.TooltipPrefab);
				obj.transform.SetParent(GameObject.Find("/Canvas").transform);
				tooltip = obj.GetComponent<Tooltip>();
			}

			return tooltip;
		}
	}

	private void startup() {
		SpriteLoader.InitSprites();
		Messenger = new MessageManager();
		Messenger.LoadMessages("en");
	}

	private void Awake() {
		if (FindObjectsOfType<Global>().Length > 1) {
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);
		startup();
	}
}
