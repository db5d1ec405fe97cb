/*
 * Draws the visible map as a 17-by-17 isometric grid of sprite renderers and keeps it in step with
 * MAP2 packets from the server. Start builds a base renderer and an extra renderer for each cell
 * and layer, then registers ReceiveMapTiles. Each packet creates or shifts the MapCache, moves the
 * origin, and writes per-cell sprites, darkness and part data; update_mapcells then redraws every
 * renderer from the cache. The indexer offsets cell coordinates by the origin, so the same x, y
 * refer to other map cells after SetOrigin.
 */
using UnityEngine;

public class Viewport : MonoBehaviour
{
    public const int TILE_WIDTH = 48;
    public const int TILE_HEIGHT = 24;
    /// <summary>
    /// update_mapcell shows a double-height sprite's extra renderer only where x or y is below
    /// this.
    /// </summary>
    const int VIEWPORT_X = 8;
    const int VIEWPORT_Y = 0;
    const int VIEWPORT_W = 17;
    const int VIEWPORT_H = 17;
    const int DOUBLE_FACE_SHIFT = 2;
    /// <summary>
    /// Pixel-to-unit scale; PxToUnit(48) is 0.48.
    /// </summary>
    const int PIXELS_PER_UNIT = 100;

    int x, y;
    SpriteRendererDX[,,] renderers;
    MapCache the_map;

    /// <summary>
    /// Viewport-relative access: this[0,0] is the map cell at the origin; it throws while the_map
    /// is null.
    /// </summary>
    MapCell this[int x, int y]{ get=> the_map[this.x+x, this.y+y]; }
    public static float PxToUnit(int px) => px/(float)PIXELS_PER_UNIT;

    void Start()
    {
        // Indexed [column, row, layer].
        renderers = new SpriteRendererDX[VIEWPORT_W, VIEWPORT_H, MapCell.NUM_LAYERS];
        GameObject go;
        float x, y;
        // Counting down by 2 from the last row, column and layer gives nearer cells and higher
        // layers the larger sorting orders, so they draw over farther ones; 17*17*4 = 1156 steps
        // of 2 end at 2.
        int sorder = 2312;
        const sbyte INVERTED_LAYER_COUNT = 3;
        for (int i=VIEWPORT_H-1; i>=0; i--)
        for (int j=VIEWPORT_W-1; j>=0; j--)
        for (sbyte layer=INVERTED_LAYER_COUNT; layer>=0; layer--)
        {
            // Each column step moves 24 px right and 12 px down, each row step 24 px left and 12
            // px down, plus a 3.5 unit lift; e.g. j=1, i=0 sits at (0.24, 3.38).
            x = PxToUnit( j*TILE_WIDTH/2 - i*TILE_WIDTH/2 );
            y = PxToUnit(-j*TILE_HEIGHT/2 - i*TILE_HEIGHT/2) + 3.5f;
            
            go = new GameObject("Tile_X"+j+"_Y"+i+"_L"+layer);
            go.transform.parent = transform;
            go.transform.SetPositionAndRotation(new Vector3(x, y), new Quaternion());
            renderers[j, i, layer] = new SpriteRendererDX(go.AddComponent<SpriteRenderer>());
            renderers[j, i, layer].Base.sortingOrder = sorder;

            go = new GameObject("Tile_X"+j+"_Y"+i+"_L"+layer+"_D");
            go.transform.parent = transform;
            renderers[j, i, layer].Double = go.AddComponent<SpriteRenderer>();
            // One above its base, so the extra renderer draws over it.
            renderers[j, i, layer].Double.sortingOrder = sorder+1;
            renderers[j, i, layer].UpdateDoublePosition();
            sorder-=2;
        }

        // Registers only when a network manager exists.
        Global.Network?.AddCallback(NetworkManager.CommandsSC.MAP2, ReceiveMapTiles);
    }

    void update_mapcell(int x, int y, byte layer)
    {
        SpriteRendererDX renderer;
        float w, h;
        // Darkness in 0..1 scales the grey tint; fog-of-war cells get a translucent blue tint
        // scaled by it instead.
        float c=this[x, y].Darkness;
        renderer = renderers[x, y, layer];
        // Position is reset before the offsets below, so translations don't add up across redraws.
        renderer.ResetPosition();
        renderer.HideDouble();
        renderer.Base.sprite = this[x, y].GetSprite(layer, renderer.Base);

        if (this[x, y].IsFOW())
            renderer.SetColor(new Color(0, 0.3f*c, 0.7f*c, 0.8f));
        else
            renderer.SetColor(new Color(c, c, c, 1));

        if (renderer.Base.sprite != null)
        {
            w = renderer.Base.sprite.rect.width;
            // Shifts by half the height difference from a 24 px tile; e.g. a sprite 48 px tall
            // moves up 0.12 units.
            h = -(TILE_HEIGHT - renderer.Base.sprite.rect.height)/2 * PxToUnit(1);

            // Sprites no wider than a tile move left by half the gap, e.g. 32 px wide gives -0.08;
            // wider ones keep their x.
            if (w <= TILE_WIDTH)
                w = -(TILE_WIDTH-w)*PxToUnit(1)/2;
            else
                w = 0;

            renderer.Base.transform.Translate(new Vector3(w, h));

            if (this[x, y].GetMPartData(layer) != 0)
                renderer.SetMPartOffset(this[x, y].GetMPartData(layer));

            if (this[x, y].IsDoubleHeight(layer))
                if (x < VIEWPORT_X || y < VIEWPORT_X)
                    renderer.ShowDouble();
        }

        // Keeps the target panel on the renderer of the targeted cell and layer.
        if (Global.IngameMenus.TargetPanel.TargetCell == this[x, y] && Global.IngameMenus.TargetPanel.TargetLayer == layer)
            Global.IngameMenus.TargetPanel.SetScreenPosition(renderer.Base);
    }

    /// <summary>
    /// Redraws every cell and layer; ReceiveMapTiles runs it once all records of a packet are
    /// written.
    /// </summary>
    void update_mapcells()
    {
        for (int i=0; i<VIEWPORT_H; i++)
        for (int j=0; j<VIEWPORT_W; j++)
        for (byte k=0; k<MapCell.NUM_LAYERS; k++)
            update_mapcell(i, j, k);
    }

    void clear()
    {
        foreach (SpriteRendererDX r in renderers)
        {
            r.Base.sprite = null;
            r.HideDouble();
        }
    }

    /// <summary>
    /// Data for a fogged cell first clears its old contents and unfogs it; a zero sprite on the
    /// targeted cell drops the target.
    /// </summary>
    public void SetSprite(byte x, byte y, byte layer, ushort sprite)
    {
        if (the_map == null)
            return;

        if (this[x, y].IsFOW())
        {
            this[x, y].Clear();
            this[x, y].SetFOW(false);
        }

        if (sprite == 0 && this[x, y] == Global.IngameMenus.TargetPanel.TargetCell)
            Global.IngameMenus.TargetPanel.TargetCell = null;

        this[x, y].SetSprite(sprite, layer);
    }

    public void SetMPartData(byte x, byte y, byte layer, byte data) =>
        this[x, y].SetMPartData(layer, data);

    public void SetDarkness(byte x, byte y, byte darkness) {
        if (the_map == null)
            return;

        // Maps 0..255 to 0..1; e.g. 128 gives about 0.502.
        this[x, y].Darkness = darkness/255f;
    }

    public void HideCell(byte x, byte y) =>
        this[x, y].SetFOW(true);

    /// <summary>
    /// Must run after update_offscreen and UpdateMapSame, which compare against the old origin.
    /// </summary>
    public void SetOrigin(byte x, byte y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// When the origin moves within the same map, removes mob sprites from the edge columns and
    /// rows that leave view; e.g. origin x 5 to 7 clears columns 0 and 1, while x 5 to 3 clears
    /// columns 16 and 15.
    /// </summary>
    void update_offscreen(int xpos, int ypos)
    {
        for (sbyte i=0; i<(xpos-x); i++)
        for (sbyte j=0; j<VIEWPORT_H; j++)
        for (byte k=0; k<MapCell.NUM_LAYERS; k++)
            if (this[i, j].IsMob(k))
                SetSprite((byte)i, (byte)j, k, 0);

        for (sbyte i=(VIEWPORT_W-1); i>VIEWPORT_W+(xpos-x)-1; i--)
        for (sbyte j=0; j<VIEWPORT_H; j++)
        for (byte k=0; k<MapCell.NUM_LAYERS; k++)
            if (this[i, j].IsMob(k))
                SetSprite((byte)i, (byte)j, k, 0);

        for (sbyte i=0; i<(ypos-y); i++)
        for (sbyte j=0; j<VIEWPORT_W; j++)
        for (byte k=0; k<MapCell.NUM_LAYERS; k++)
            if (this[j, i].IsMob(k))
                SetSprite((byte)j, (byte)i, k, 0);

        for (sbyte i=(VIEWPORT_H-1); i>VIEWPORT_H+(ypos-y)-1; i--)
        for (sbyte j=0; j<VIEWPORT_W; j++)
        for (byte k=0; k<MapCell.NUM_LAYERS; k++)
            if (this[j, i].IsMob(k))
                SetSprite((byte)j, (byte)i, k, 0);
    }

    public void UpdateMapNew(byte width, byte height){
        // A new map replaces the cache and blanks every renderer.
        the_map = new MapCache(width, height);
        clear();
        Global.Player.Below.Clear();
    }

    public void UpdateMapConnected(sbyte xoff, sbyte yoff, sbyte tile)
    {
        if (the_map == null)
            return;

        // Tile values 2 and 4 skip the vertical shift, 1 and 3 skip the horizontal one, and any
        // other value shifts both ways by the offsets.
        if (tile != 2 && tile != 4)
            the_map.ShiftVertical(yoff);
        if (tile != 1 && tile != 3)
            the_map.ShiftHorizontal(xoff);

        Global.Player.Below.Clear();
    }

    public void UpdateMapSame(byte xpos, byte ypos)
    {
        // Compares with the origin before SetOrigin changes it.
        if (x != xpos || y != ypos)
            Global.Player.Below.Clear();
    }

    public void ReceiveMapTiles(byte[] data)
    {
        SockBuf buf = new SockBuf(data);
        // Header: the update type, then for NEW width, height and origin; for a connected map a
        // tile code, offsets and origin; for SAME only the origin. Packets other than SAME first
        // carry two strings that are skipped.
        MapCache.UpdateType type = (MapCache.UpdateType)buf.GetByte();
        byte width = 0, height = 0;
        byte x, y;

        if(type != MapCache.UpdateType.SAME)
        {
            buf.GetString();
            buf.GetString();

            if(type == MapCache.UpdateType.NEW)
            {
                width = buf.GetByte();
                height = buf.GetByte();
                x = buf.GetByte();
                y = buf.GetByte();
                UpdateMapNew(width, height);
            }
            else
            {
                sbyte xoff, yoff;
                sbyte tile = buf.GetSByte();
                xoff = buf.GetSByte();
                yoff = buf.GetSByte();
                x = buf.GetByte();
                y = buf.GetByte();
                UpdateMapConnected(xoff, yoff, tile);
            }
        }
        else
        {
            x = buf.GetByte();
            y = buf.GetByte();

            update_offscreen(x, y);
            UpdateMapSame(x, y);
        }
        SetOrigin(x, y);

        // Every field is consumed in turn, so reads must follow the wire order exactly; the loop
        // ends when no bytes remain.
        while(buf.Size > 0)
        {
            byte flags = 0;
            // Each cell record starts with 16 bits: x in bits 11-15, y in bits 6-10, and six bits
            // saying what follows; e.g. 0x2A08 is cell (5, 8) with only a layer 0 sprite.
            ushort l_ext = buf.GetUShort();
            byte cell_x = (byte)((l_ext>>11) & 31);
            byte cell_y = (byte)((l_ext>>6)  & 31);

            //this is weird, but 0 lengths are 0, and sent by newer servers not supporting this whole mess. Effectively MSP_NOTHING
            if((l_ext & 63) == 0)
            {
                HideCell(cell_x, cell_y);
                continue;
            }

            // Bit 5 adds a flags byte. Its bits 7 and 6 carry blocks that are read only to skip
            // them, bits 3, 4 and 5 carry health for layers 3, 2 and 1, and bits 2, 1 and 0 add
            // part data to layers 1, 2 and 3. flags is reset for each record, so none of this
            // carries over.
            if((l_ext & (1<<5))==1<<5)
            {
                flags = buf.GetByte();
                if((flags & 128) == 128)
                {
                    byte e3d = buf.GetByte();
                    if((e3d & 8) == 8)
                        buf.GetString();
                    if((e3d & 4) == 4)
                        buf.GetString();
                    if((e3d & 2) == 2)
                        buf.GetString();
                    if((e3d & 1) == 1)
                        buf.GetString();
                    if((e3d & (1<<6)) == (1<<6))
                        buf.GetShort();
                    if((e3d & (1<<5)) == (1<<5))
                        buf.GetUShort();
                    if((e3d & (1<<4)) == (1<<4))
                        buf.GetUShort();
                }

                if((flags & (1<<6)) == (1<<6))
                {
                    byte etad = buf.GetByte();
                    if((etad & 8) == 8)
                        buf.GetUShort();
                    if((etad & 4) == 4)
                        buf.GetShort();
                    if((etad & 2) == 2)
                        buf.GetShort();
                    if((etad & 1) == 1)
                        buf.GetShort();
                }

                // A health block is a marker byte, followed only when that byte is 128 by a
                // percentage that points the panel at this cell and layer.
                if((flags & 8) == 8)
                    if(buf.GetByte() == 128)
                    {
                        Global.IngameMenus.TargetPanel.HealthPercent = buf.GetByte();
                        Global.IngameMenus.TargetPanel.TargetCell = this[cell_x, cell_y];
                        Global.IngameMenus.TargetPanel.TargetLayer = 3;
                    }

                if((flags & (1<<4)) == 1<<4)
                    if(buf.GetByte() == 128)
                    {
                        Global.IngameMenus.TargetPanel.HealthPercent = buf.GetByte();
                        Global.IngameMenus.TargetPanel.TargetCell = this[cell_x, cell_y];
                        Global.IngameMenus.TargetPanel.TargetLayer = 2;
                    }

                if((flags & (1<<5)) == 1<<5)
                    if(buf.GetByte() == 128)
                    {
                        Global.IngameMenus.TargetPanel.HealthPercent = buf.GetByte();
                        Global.IngameMenus.TargetPanel.TargetCell = this[cell_x, cell_y];
                        Global.IngameMenus.TargetPanel.TargetLayer = 1;
                    }
            }
            if((l_ext & (1<<4)) == 1<<4)
                SetDarkness(cell_x, cell_y, buf.GetByte());

            // Bits 3 to 0 carry sprites for layers 0 to 3; layer 0's sprite is followed by a
            // second value that is read and dropped.
            if((l_ext & (1<<3)) == 1<<3)
            {
               SetSprite(cell_x, cell_y, 0, buf.GetUShort());
               buf.GetUShort();
            }
            if((l_ext & (1<<2)) == 1<<2)
            {
                SetSprite(cell_x, cell_y, 1, buf.GetUShort());
                if((flags & (1<<2)) == 1<<2)
                    SetMPartData(cell_x, cell_y, 1, buf.GetByte());
            }
            if((l_ext & (1<<1)) == 1<<1)
            {
                SetSprite(cell_x, cell_y, 2, buf.GetUShort());
                if((flags & (1<<1)) == 1<<1)
                    SetMPartData(cell_x, cell_y, 2, buf.GetByte());
            }
            if((l_ext & 1) == 1)
            {
                SetSprite(cell_x, cell_y, 3, buf.GetUShort());
                if((flags & 1) == 1)
                    SetMPartData(cell_x, cell_y, 3, buf.GetByte());
            }
        }
        update_mapcells();
    }
}
