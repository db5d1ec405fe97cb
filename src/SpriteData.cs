/*
 * Pairs one sprite's stored record, a name and checksum, with its runtime load state, image and
 * flags. AwaitSprite returns a loaded image at once; otherwise it queues the caller and, on the
 * first request, asks the server for the image by id. SetSprite then fills the queued Image and
 * SpriteRenderer callers and marks names containing ".d." as double height.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using SQLite4Unity3d;

public class SpriteData {
	/// <summary>
	/// Ignore keeps Status and Id out of the database table, so only Name and Hash are saved.
	/// </summary>
	[Ignore] public SpriteStatus Status { get; set; }
	[Ignore] public int Id { get; set; }

	[PrimaryKey] public string Name { get; set; } = "";
	public string Hash { get; set; } = "";

	public enum SpriteStatus {
		NONE,
		LOADED,
		WAIT_SERVER
	}

	List<System.Object> await_load = new List<System.Object>();
	private Sprite sprite;
	private byte flags;
	public const byte FLAG_NONE = 0b00;
	public const byte FLAG_DOUBLE = 0b01;
	public const byte FLAG_ALT_A = 0b10;
	public const byte FLAG_ALT_B = 0b100;

	public SpriteData(int spritenum) {
		Id = spritenum;
	}

	public SpriteData() {
	}

	public SpriteData(Sprite sp) {
		sprite = sp;
		Status = SpriteStatus.LOADED;
	}

	/// <summary>
	/// SetSprite leaves Status unchanged, so a caller must set LOADED for AwaitSprite to return the
	/// image directly.
	/// </summary>
	public void SetSprite(Sprite sp) {
		sprite = sp;

		// Only exact Image or SpriteRenderer types are filled in; subclasses, other callers and a
		// null caller are dropped silently.
		foreach (System.Object o in await_load) {
			if (o?.GetType() == typeof(Image)) {
				Image img = (Image)o;
				if (img != null) img.sprite = sp;
			}

			else if (o?.GetType() == typeof(SpriteRenderer)) {
				SpriteRenderer sr = (SpriteRenderer)o;
				if (sr != null) sr.sprite = sp;
			}
		}

		if (Name.Contains(".d.") == true)
			SetFlag(FLAG_DOUBLE);

		await_load.Clear();
	}

	public Sprite AwaitSprite(System.Object caller) {
		Image img = null;
		SpriteRenderer sr = null;

		if (caller?.GetType() == typeof(Image)) {
			img = (Image)caller;
		}

		else if (caller?.GetType() == typeof(SpriteRenderer)) {
			sr = (SpriteRenderer)caller;
		}

		if (Status == SpriteStatus.LOADED) {
			if (img != null) img.sprite = sprite;
			else if (sr != null) sr.sprite = sprite;
			return sprite;
		}

		else if (Status == SpriteStatus.NONE) {
			// Only the first request sends a packet; later callers see WAIT_SERVER and just queue.
			Status = SpriteStatus.WAIT_SERVER;
			Debug.Log("Request face from server: " + Id);

			SockBuf packet = new SockBuf(NetworkManager.CommandsCS.FACE);
			packet.AddShort((short)Id);

			Global.Network?.AddCallback(NetworkManager.CommandsSC.IMAGE, SpriteLoader.ReceiveFaceFromServer);

			Global.Network?.Send(packet.Finish());
		}

		await_load.Add(caller);

		return null;
	}


	public void SetFlag(byte flag) {
		flags |= flag;
	}

	public bool CheckFlag(byte flag) {
		if ((flags & flag) != 0)
			return true;

		return false;
	}
}
