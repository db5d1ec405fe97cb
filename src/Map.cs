/*
 * Holds the client's map view as layered cells. MapCache keeps a 3 by 3 grid of 24 by 24 Map
 * blocks, resolves coordinates relative to the centre block to a block and cell, and shifts blocks
 * one step at a time. Map creates each MapCell on first read; a cell stores four layers of sprite,
 * mob flag and multipart data plus a fog-of-war bit.
 */
using System.Net.Sockets;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using UnityEngine.UI;

using SQLite4Unity3d;

public class Map {
	private MapCell[,] cells;
	private int width, height;

	public Map(int width, int height) {
		this.cells = new MapCell[width, height];
		this.width = width;
		this.height = height;
	}

	/// <summary>
	/// Shares the cell array with orig, so cell changes made through either Map show in both.
	/// </summary>
	public Map(Map orig) {
		cells = orig.cells;
		width = orig.width;
		height = orig.height;
	}

	public MapCell this[int x, int y] {
		get {
			if (x >= width || y >= height)
				return null;

			if (x < 0 || y < 0)
				return null;

			// Because cells are created on demand, in-range reads never yield null; only
			// out-of-range ones do.
			if (this.cells[x, y] == null)
				this.cells[x, y] = new MapCell();

			return this.cells[x, y];
		}
	}
}

public class MapCache {
	public enum UpdateType { SAME, NEW, CONNECTED };

	private Map[,] maps;
	private int maps_wide = 3, maps_high = 3;

	public int Width;
	public int Height;

	public MapCache(byte width, byte height) {
		maps = new Map[maps_wide, maps_high];
		Width = 24;
		Height = 24;

		for (byte x = 0; x < maps_wide; x++) {
			for (byte y = 0; y < maps_high; y++) {
				maps[x, y] = new Map(Width, Height);
			}
		}
	}

	public MapCell this[int x, int y] {
		get {
			// Valid x is -24 to 47: x = -1 picks block 23/24 = 0 and cell 23, while x = 30 picks
			// block 54/24 = 2 and cell 6. From 48 up the block index is 3 and the access throws; y
			// works the same way.
			int map_x = (x + Width)/Width;
			int map_y = (y + Height)/Height;

			while (x >= Width)
				x -= Width;

			while (x < 0)
				x += Width;

			while (y >= Height)
				y -= Height;

			while (y < 0)
				y += Height;

			return maps[map_x, map_y][x, y];
		}
	}

	public void ShiftHorizontal(sbyte xoff) {
		if (xoff == 0) return;
		if (xoff > 1) xoff = 1;
		else if (xoff < -1) xoff = -1;

		// With xoff = 1, column 1 moves to 0 and column 2 to 1, dropping column 0's blocks and
		// refilling column 2 with empty ones; -1 mirrors this, and larger steps are clamped to
		// one.
		for (byte y = 0; y < maps_high; y++) {
			maps[1-xoff,y] = maps[1,y];
			maps[1,y] = maps[1+xoff,y];

			maps[1+xoff,y] = new Map(Width, Height);
		}
	}

	public void ShiftVertical(sbyte yoff) {
		if (yoff == 0) return;
		if (yoff > 1) yoff = 1;
		else if (yoff < -1) yoff = -1;

		for (byte x = 0; x < maps_wide; x++) {
			maps[x, 1-yoff] = maps[x, 1];
			maps[x, 1] = maps[x, 1+yoff];

			maps[x, 1+yoff] = new Map(Width, Height);
		}
	}
}


public class MapCell {
	public const ushort FFLAG_SLEEP = 0b1;
	public const ushort FFLAG_CONFUSED = 0b10;
	public const ushort FFLAG_PARALYZED = 0b100;
	public const ushort FFLAG_SCARED = 0b1000;
	public const ushort FFLAG_EATING = 0b10000;
	public const ushort FFLAG_INVISIBLE = 0b100000;
	public const ushort FFLAG_ETHEREAL = 0b1000000;
	public const ushort FFLAG_PROBE = 0b10000000;

	public const byte FLAG_FOW = 0b0001;
	public const byte FLAG_MOB = 0b0010;

	public const byte NUM_LAYERS = 4;

	private SpriteData[] sprites;
	private byte[] flags;
	private byte[] mpart;
	private byte cell_flags;

	public float Darkness;

	public MapCell() {
		sprites = new SpriteData[NUM_LAYERS];
		flags = new byte[NUM_LAYERS];
		mpart = new byte[NUM_LAYERS];
	}

	public void Clear() {
		for (byte i = 0; i < NUM_LAYERS; i++) {
			sprites[i] = null;
			flags[i] = 0;
			mpart[i] = 0;
		}
		cell_flags = 0;
	}

	/// <summary>
	/// For example 0x8005 sets FLAG_MOB on the layer and looks up sprite 5, while 0x0005 clears
	/// that flag; layer must be below NUM_LAYERS.
	/// </summary>
	public void SetSprite(ushort sprite, byte layer) {
		// highest bit is flag for mob
		if ((sprite & (1 << 15)) != 0) {
			flags[layer] |= FLAG_MOB;
			sprite = (ushort)(sprite & ~(1 << 15));
		} else {
			flags[layer] = (byte)(flags[layer] & ~FLAG_MOB);
		}

		sprites[layer] = SpriteLoader.GetSprite(sprite);
	}

	public void SetFOW(bool fow) {
		if (fow == true)
			cell_flags |= FLAG_FOW;
		else
			cell_flags &= unchecked((byte)~FLAG_FOW);
	}

	public void SetMPartData(byte layer, byte data) {
		mpart[layer] = data;
	}

	public byte GetMPartData(byte layer) {
		return mpart[layer];
	}

	public bool IsFOW() {
		if ((cell_flags & FLAG_FOW) != 0)
			return true;

		return false;
	}

	public bool IsDoubleHeight(byte layer) {
		if (sprites[layer].CheckFlag(SpriteData.FLAG_DOUBLE))
			return true;

		return false;
	}

	public Sprite GetSprite(byte layer, SpriteRenderer caller) {
		// A sprite that is not loaded yet returns null here and queues caller to be filled when
		// the image arrives.
		if (sprites[layer] != null)
			return sprites[layer].AwaitSprite(caller);

		return null;
	}

	public bool IsMob(byte layer) {
		if ((flags[layer] & FLAG_MOB) != 0)
			return true;

		return false;
	}
}
