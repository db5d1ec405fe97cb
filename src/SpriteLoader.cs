/*
 * Finds, caches and serves sprite images by name and by numeric id. InitSprites loads the facepack
 * bundle, copies the bundled SQLite database to a writable path once, and fills each recorded
 * sprite from the user graphics folder, the checksum-checked cache or the facepack, in that order.
 * SyncSprites gives each name in the list at Directories.BmapsPath an id and reloads changed ones;
 * images still missing arrive through ReceiveFaceFromServer.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using SQLite4Unity3d;

using ICSharpCode.SharpZipLib.Checksum;

public class SpriteLoader {
	private static Dictionary<int, SpriteData> sprites_by_id = new Dictionary<int, SpriteData>();
	private static Dictionary<string, SpriteData> sprites_by_name = new Dictionary<string, SpriteData>();
	private static Dictionary<string, SpriteData> icons_by_name = new Dictionary<string, SpriteData>();

	private static SQLiteConnection db_conn;
	private static AssetBundle bundle;

	public static void InitSprites() {
		// load facepack
		UnityWebRequest face_load = UnityWebRequestAssetBundle.GetAssetBundle(Directories.Facepack);
		face_load.SendWebRequest();
		while(!face_load.isDone);
		if (face_load.result == UnityWebRequest.Result.Success)
			bundle = DownloadHandlerAssetBundle.GetContent(face_load);
		else 
			Debug.Log("Failed to get facepack");
		face_load.Dispose();

		// copy streaming asset DB to mutable location if it exists
		UnityWebRequest db_request = new UnityWebRequest(Path.Combine(Application.streamingAssetsPath, "sqlite.db"));
		db_request.downloadHandler = new DownloadHandlerBuffer();
		db_request.SendWebRequest();

		while(!db_request.isDone);

		// The bundled database is copied only once, so the hashes stored since are kept.
		if (db_request.result == UnityWebRequest.Result.Success && !File.Exists(Directories.DBPath))
			File.WriteAllBytes(Directories.DBPath, db_request.downloadHandler.data);
		db_request.Dispose();

		db_conn = new SQLiteConnection(Directories.DBPath, SQLiteOpenFlags.ReadWrite, false);

		foreach (SpriteData sprite in db_conn.Table<SpriteData>()) {
			sprites_by_name.Add(sprite.Name, sprite);

			// if found on disk, then we can just load it and not check the cache or facepack
			Sprite spr = load_user_sprite(sprite.Name);

			// if not found on disk and not in the cache, then try the facepack
			if (spr == null && load_cached_sprite(sprite.Name, sprite.Hash, ref spr) == false) {
				// A cache file with a wrong checksum may already have set spr; the facepack result
				// replaces it, and a sprite found nowhere is left without an image.
				spr = load_facepack_sprite(bundle, sprite.Name);
				if (spr == null) continue;
			}

			sprite.SetSprite(spr);
		}
	}

	public static void SyncSprites() {
		FileResult<string> fr = new FileResult<string>();
		Directories.LoadFile(Directories.BmapsPath, fr);

		// With no list, no ids are given out and the bundle is unloaded; Unload(false) keeps
		// sprites already made from it.
		if (fr == null || fr.Data == null || string.IsNullOrEmpty(fr.Data)) {
			if (bundle) {
				bundle.Unload(false);
			}

			return;
		}

		// Blank lines are dropped first, so ids count only non-empty lines.
		string[] lines = fr.Data.Split(new string[] {"\r\n", "\r", "\n"}, StringSplitOptions.RemoveEmptyEntries);

		for (int i = 0; i < lines.Length; i++) {
			// Only the last three space-separated fields count: "7 1a2b3c4d tree" gives checksum
			// 1a2b3c4d and name tree. A line that does not match makes the [0] index throw.
			System.Text.RegularExpressions.GroupCollection g = System.Text.RegularExpressions.Regex.Matches(lines[i], @"\S+ (\S+) (\S+)$")[0].Groups;
			string name = g[2].Value;
			string crc = g[1].Value;

			if (sprites_by_name.ContainsKey(name) == false) {
				sprites_by_name.Add(name, new SpriteData());
				sprites_by_name[name].Name = name;
				sprites_by_name[name].Id = i;
				// New names get a row at once; Hash changes below reach the database only when
				// SetSprite(int, Sprite) updates the row after a server image arrives.
				db_conn.Insert(sprites_by_name[name]);
			}

			SpriteData sprite_data = sprites_by_name[name];

			// A new name or a changed checksum marks the sprite for loading: from the user's
			// folder, the cache (if its checksum fits) or the facepack, else from the server.
			if (sprite_data.Hash != crc) {
				sprite_data.Status = SpriteData.SpriteStatus.NONE;
				sprite_data.Hash = crc;
			}

			if (sprite_data.Status == SpriteData.SpriteStatus.NONE) {
				if (!bundle) bundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "sprites_default"));

				Sprite spr = load_user_sprite(sprite_data.Name);
				// The || chain stops at the first source that yields an image; sprites left at
				// NONE are fetched from the server by AwaitSprite.
				if (spr != null || load_cached_sprite(sprite_data.Name, sprite_data.Hash, ref spr) || (spr = load_facepack_sprite(bundle, sprite_data.Name)) != null) {
					sprite_data.Status = SpriteData.SpriteStatus.LOADED;
					sprite_data.SetSprite(spr);
				}
			}

			// Add throws if SyncSprites runs twice without ClearSpriteDefs between, since ids
			// restart at 0.
			sprites_by_id.Add(i, sprite_data);
			sprite_data.Id = i;
		}
	}

	public static void LoadSpriteDefs() {
	}

	public static void ClearSpriteDefs() {
		sprites_by_id.Clear();
	}

	private static Sprite load_facepack_sprite(AssetBundle bundle, string name) {
		if (bundle == null) return null;

		Sprite sp;
		Texture2D tex = bundle.LoadAsset<Texture2D>(name);

		if (tex != null) {
			tex.filterMode = FilterMode.Point;
			sp = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
		}

		else {
			sp = bundle.LoadAsset<Sprite>(name);
		}

		return sp;
	}

	private static Sprite load_user_sprite(string name) {
		return LoadFromFile(Path.Combine(Directories.UserGfx, name + ".png"));
	}

	private static bool load_cached_sprite(string name, string expected_crc, ref Sprite sprite) {
		Crc32 crc;

		string path = cache_path(name);
		if (path == null) return false;

		FileResult<byte[]> fr = new FileResult<byte[]>();
		Directories.LoadBinary(path, fr);
		byte[] bytes = fr.Data;

		if (bytes != null) {
			sprite = LoadFromBytes(bytes);

			crc = new Crc32();
			crc.Update(bytes);

			// The checksum is printed as lowercase hex without leading zeros, e.g. 0x00ab12cd as
			// "ab12cd", and compared with expected_crc lowercased. On a mismatch sprite still
			// holds the decoded image.
			if (crc.Value.ToString("x") == expected_crc.ToLower())
				return true;
		}

		return false;
	}

	public static void SetSprite(int id, Sprite sp) {
		if (sprites_by_id.ContainsKey(id) == true) {
			sprites_by_id[id].SetSprite(sp);
			sprites_by_id[id].Status = SpriteData.SpriteStatus.LOADED;
			db_conn.Update(sprites_by_id[id]);
		}
	}

	public static SpriteData GetSprite(string name) {
		if (sprites_by_name.ContainsKey(name) == true)
			return sprites_by_name[name];

		if (icons_by_name.ContainsKey(name) == true) 
			return icons_by_name[name];

		// Names in neither map are looked up under Resources/GUI and kept as loaded icons; a miss
		// is not stored, so it is looked up again next time.
		Sprite sprite = UnityEngine.Resources.Load<Sprite>("GUI/" + name);

		if (sprite == null) return null;
		
		icons_by_name.Add(name, new SpriteData(sprite));
		return icons_by_name[name];
	}

	public static SpriteData GetSprite(int id) {
		// The mob bit is stripped first, so 0x8005 and 5 find the same entry; 0 and 0x8000 give
		// null.
		id &= ~(1 << 15);
		if (id == 0) return null;

		if (sprites_by_id.ContainsKey(id) == true)
			return sprites_by_id[id];

		return null;
	}

	public static void ReceiveFaceFromServer(byte[] data) {
		SockBuf packet = new SockBuf(data);
		int id = packet.GetInt();
		packet.GetInt();
		byte[] bytes = packet.GetByteArray();

		// and the last byte
		Array.Resize(ref bytes, bytes.Length - 1);

		Debug.Log("Got face from server: " + id);

		SetSprite(id, LoadFromBytes(bytes));
		CacheSprite(id, bytes);
	}

	public static void CacheSprite(int id, byte[] data) {
		if (sprites_by_id.ContainsKey(id) == false) return;

		string path = cache_path(sprites_by_id[id].Name);
		if (path == null) return;

		Directory.CreateDirectory(Directories.Cache);
		File.WriteAllBytes(path, data);
	}

	private static string cache_path(string name) {
		string path = Path.Combine(Directories.Cache, name + ".png");
		string base_dir = Path.GetFullPath(string.IsNullOrEmpty(Directories.Cache) ? "." : Directories.Cache);
		// Both paths are made absolute and the result is rejected unless it lies under the cache
		// folder, so a name with ".." or a rooted path gives null. An empty Cache setting counts
		// as the current directory.
		string full = Path.GetFullPath(string.IsNullOrEmpty(Directories.Cache) ? Path.Combine(".", path) : path);
		string prefix = base_dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? base_dir : base_dir + Path.DirectorySeparatorChar;

		if (!full.StartsWith(prefix, StringComparison.Ordinal)) return null;

		return path;
	}

	public static Sprite LoadFromFile(string path) {
		FileResult<byte[]> fr = new FileResult<byte[]>();
		Directories.LoadBinary(path, fr);

		return LoadFromBytes(fr.Data);
	}

	public static Sprite LoadFromBytes(byte[] bytes) {
		if (bytes == null) return null;

		Texture2D tex;

		// LoadImage resizes the texture to the decoded image; data it cannot decode makes it
		// return false, and then null is returned.
		tex = new Texture2D(2, 2);
		if (tex.LoadImage(bytes) == true) {
			tex.filterMode = FilterMode.Point;
			return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
		}

		return null;
	}
}
