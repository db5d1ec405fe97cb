/*
 * Registers the main-menu panels in Global, and parses a tagged dialogue string into header,
 * message, side-topic, link and button data. The SENTInce constructor finds each <...> tag, uses
 * its first character to pick a handler from a static table filled by the static constructor, and
 * lets that handler read key="value" attributes from the rest of the tag. Topics and links are
 * stored as TextMeshPro link markup, buttons as text/command pairs, and Valid becomes true only
 * when every recognized tag parsed.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class MainMenuHandler : MonoBehaviour
{
    public ServerSelectPanel ServerSelectMenu;
    public LoginMenu LoginMenu;
    public CharSelectMenu CharSelectMenu;
    public CreateAccountMenu CreateAccountMenu;
    public CreateCharMenu CreateCharMenu;

    void Start ()
    {
        Global.MainMenu = this;
    }
}

public class SENTInce
{
    public bool Valid = false;

    // header data
    public SpriteData HeaderImage;
    public string HeaderText;

    // message data
    public string Title;
    public string Message;
    public List<string> SideTopics;

    // list panel data
    public List<string> Links;

    // button data
    public Tuple<string, string> LHSButton;
    public Tuple<string, string> RHSButton;

    private delegate bool parse_segment (SENTInce s, string input);
    private struct attribute
    {
        public string Key;
        public string Value;
    }

    private static Dictionary<string, parse_segment> tags;

    public SENTInce (string input)
    {
        // get top-level tags
        Regex expr = new Regex(@"[^\\]??<(.+?[^\\])>", RegexOptions.Singleline);
        SideTopics = new List<string>();
        Links = new List<string>();

        // Buttons default to Hello/hello and Goodbye/goodbye, so a string without a or d tags
        // still has both buttons.
        LHSButton = new Tuple<string, string>("Hello", "hello");
        RHSButton = new Tuple<string, string>("Goodbye", "goodbye");

        foreach (Match m in expr.Matches(input))
        {
            if (m.Groups.Count < 2)
            {
                Valid = false;
                return;
            }
            string tag = m.Groups[1].Value;
            // Tags whose first character has no handler are skipped; a known tag whose handler
            // returns false stops parsing and leaves Valid false. For <l t="Shop">, the 'l' picks
            // parse_link, which receives the remainder ` t="Shop"`.
            if (tags.ContainsKey(tag.Substring(0, 1)) && !tags[tag.Substring(0, 1)](this, tag.Substring(1)))
            {
                Valid = false;
                return;
            }
        }

        Valid = true;
    }

    private static List<attribute> get_attributes (string input)
    {
        List<attribute> attributes = new List<attribute>();

        if (string.IsNullOrEmpty(input))
            return null;

        // Each key is a single non-space character and each value is a non-empty run without
        // quotes, so b="x" yields Key b and Value x; any other text in the input is ignored.
        Regex expr = new Regex(@"(\S)=""([^""]+)""", RegexOptions.Singleline);
        foreach (Match m in expr.Matches(input))
        {
            if (m.Groups.Count < 3)
                return null;

            attributes.Add(new attribute { Key = m.Groups[1].Value, Value = m.Groups[2].Value });
        }

        return attributes;
    }

    private static bool parse_header (SENTInce s, string input)
    {
        foreach (var a in get_attributes(input))
        {
            switch (a.Key)
            {
                // f = file
                case "f":
                    s.HeaderImage = SpriteLoader.GetSprite(a.Value);
                    break;
                // t = text
                case "t":
                    s.HeaderText = a.Value;
                    break;
            }
        }

        return true;
    }

    private static bool parse_message(SENTInce s, string input)
    {
        foreach (var a in get_attributes(input))
        {
            switch (a.Key)
            {
                // t = title
                case "t":
                    s.Title = a.Value;
                    break;
                // b = body
                case "b":
                    // Side topics come from ^...^ spans anywhere in the tag's input, lowercased
                    // and trimmed, each wrapped as a link whose id equals its text; the body then
                    // loses its carets.
                    foreach (Match m in (new Regex(@"\^([\S\s]+?)\^", RegexOptions.Singleline)).Matches(input))
                    {
                        string topic = m.Groups[1].Value.ToLower().Trim();
                        s.SideTopics.Add("<link=\"" + topic + "\">" + topic + "</link>");
                    }
                    s.Message = a.Value.Replace("^", "");
                    // Body markup turns |x| bold, ~x~ italic and `x` underlined, so "see ^Dragons^
                    // |now|" reads "see Dragons <b>now</b>" with the side topic dragons.
                    s.Message = Regex.Replace(s.Message, @"\|([^\|]*)\|", "<b>$1</b>");
                    s.Message = Regex.Replace(s.Message, @"~([^~]*)~", "<i>$1</i>");
                    s.Message = Regex.Replace(s.Message, @"`([^`]*)`", "<u>$1</u>");
                    break;
            }
        }

        return true;
    }

    private static bool parse_link(SENTInce s, string input)
    {
        string text = "",
               code = "";

        foreach (var a in get_attributes(input))
        {
            switch (a.Key)
            {
                // t = text
                case "t":
                    text = a.Value;
                    break;
                // c = command
                case "c":
                    code = a.Value;
                    break;
            }
        }

        // A link without text rejects the whole string; a missing command falls back to the
        // lowercased, trimmed text, so t=" Shop " gives the command "shop".
        if (string.IsNullOrEmpty(text))
            return false;

        if (string.IsNullOrEmpty(code))
            code = text.ToLower().Trim();

        s.Links.Add("<link=\"" + code + "\">" + text + "</link>");
        return true;
    }

    private static bool parse_lhsb(SENTInce s, string input)
    {
        // Attributes left out keep the Hello/hello defaults rather than whatever the left button
        // held before.
        string text = "Hello",
               code = "hello";

        foreach (var a in get_attributes(input))
        {
            switch (a.Key)
            {
                // t = text
                case "t":
                    text = a.Value;
                    break;
                // c = command
                case "c":
                    code = a.Value;
                    break;
            }
        }

        if (text != string.Empty)
            s.LHSButton = new Tuple<string, string>(text, code);

        return true;
    }

    private static bool parse_rhsb(SENTInce s, string input)
    {
        // As in the constructor's default, an r-side tag without t shows "Goodbye".
        string text = "Goodbye",
               code = "goodbye";

        foreach (var a in get_attributes(input))
        {
            switch (a.Key)
            {
                // t = text
                case "t":
                    text = a.Value;
                    break;
                // c = command
                case "c":
                    code = a.Value;
                    break;
            }
        }

        if (text != string.Empty)
            s.RHSButton = new Tuple<string, string>(text, code);

        return true;
    }

    static SENTInce ()
    {
        // Fills the tag table before any instance is built; the keys are the first characters h,
        // m, l, a and d.
        tags = new Dictionary<string, parse_segment>();
        tags.Add("h", parse_header);
        tags.Add("m", parse_message);
        tags.Add("l", parse_link);
        tags.Add("a", parse_lhsb);
        tags.Add("d", parse_rhsb);
    }
}
