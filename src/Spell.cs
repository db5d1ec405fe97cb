using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public class Spell 
{
    public string Name;
    public string Description;
    public Sprite Sprite;
    public bool Known;

    public enum SpellType { SPELL, PRAYER };
    public enum SpellCategory { LIFE, DEATH, ELEMENTAL, ENERGY, SPIRIT, PROTECTION, LIGHT, NETHER, NATURE, SHADOW, CHAOS, EARTH, CONJURATION, ABJURATION, TRANSMUTATION, ARCANE };
    public SpellCategory Category;
    public SpellType Type;

    /// <summary>
    /// Expects exactly six lines; with any other count every field keeps its default. Only lines 0
    /// to 4 are read.
    /// </summary>
    public Spell(string[] lines)
    {
        if (lines.Length != 6) return;

        try
        {
            // The first quoted text on the line becomes the name.
            Name = Regex.Matches(lines[0], "\"(.+?)\"")[0].Groups[1].Value;

            MatchCollection mc = Regex.Matches(lines[1], "(\\S) (\\S) (\\d+?) (\\S+)");
            string sprite_file = Path.Combine(Directories.IconPath, mc[0].Groups[4].Value);
            Sprite = SpriteLoader.LoadFromFile(sprite_file);

            // A first token of "w" means a spell; anything else means a prayer.
            if (mc[0].Groups[1].Value == "w")
            {
                Type = SpellType.SPELL;
            } else
            {
                Type = SpellType.PRAYER;
            }

            // Categories are 1-based in the text. Example: 1 gives LIFE and 3 gives ELEMENTAL.
            Category = (SpellCategory) (System.Convert.ToInt32(mc[0].Groups[3].Value) - 1);

            Description = "";
            // The first quoted text of lines 2 to 4 is joined, each followed by a space.
            Description += Regex.Matches(lines[2], "\"(.+?)\"")[0].Groups[1].Value + " ";
            Description += Regex.Matches(lines[3], "\"(.+?)\"")[0].Groups[1].Value + " ";
            Description += Regex.Matches(lines[4], "\"(.+?)\"")[0].Groups[1].Value + " ";
        }
        catch (System.ArgumentOutOfRangeException)
        {
        }
    }
}
