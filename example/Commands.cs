// The start's commands: each stands for what a person does on screen (see README.md for the list).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Commands
{
    // Real time a frame takes, so that the server's replies arrive as the frames pass.
    const int FrameMilliseconds = 10;

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
            Thread.Sleep(FrameMilliseconds);
        }
    }

    // Runs one command line; false for quit. Problems are printed, not thrown.
    public static bool Run(string line)
    {
        try
        {
            return Execute(line);
        }
        catch (Exception e)
        {
            // As Unity logs what a click's handler throws, and goes on
            Console.WriteLine(e is ArgumentException || e is FormatException ? e.Message : e.ToString());
            return true;
        }
    }

    public static bool Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "": case "#": break;
            case "quit": return false;
            case "wait": Frames(rest == "" ? 1 : int.Parse(rest)); break;
            case "show": Console.Write(Show(rest)); break;
            case "click": Click(Visible(rest)); break;
            case "type": Type(rest); break;
            case "choose": Choose(rest); break;
            case "press": Engine.KeyDown(rest); Engine.KeyUp(rest); Frames(1); break;
            case "hold": Engine.KeyDown(rest); Frames(1); break;
            case "release": Engine.KeyUp(rest); Frames(1); break;
            case "point": Point(rest); break;
            case "hover": Hover(Visible(rest)); break;
            case "drag": Drag(rest); break;
            case "link": Link(rest); break;
            default: throw new ArgumentException("unknown command: " + words[0]);
        }
        return true;
    }

    // Every active text, field, dropdown, list, item, image and sprite below PATH (all when empty).
    public static string Show(string path = "")
    {
        var out_text = new StringBuilder();
        var roots = path == "" ? Roots() : new List<GameObject> { Find(path) };
        foreach (GameObject root in roots)
            show(root, path == "" ? "/" + root.name : path, out_text);
        GameObject selected = EventSystem.current?.currentSelectedGameObject;
        if (selected != null)
            out_text.AppendLine("selected: " + PathOf(selected));
        return out_text.ToString();
    }

    static void show(GameObject obj, string path, StringBuilder out_text)
    {
        var rect = (RectTransform)obj.transform;
        // An entry squashed to no height, as a collapsed menu leaves it, shows nothing.
        if (!obj.activeInHierarchy || (rect.sizeDelta.y == 0 && rect.sizeDelta.x > 0))
            return;
        foreach (Component c in obj.GetComponents<Component>())
        {
            string what = c switch
            {
                Text t => "text " + Quote(t.text),
                TMP_Text t => "text " + Quote(t.text),
                InputField f => "field " + Quote(f.text),
                TMP_InputField f => "field " + Quote(f.text),
                Dropdown d => "dropdown " + (d.options.Count > 0 ? Quote(d.options[d.value].text) : "\"\"") + " [" + string.Join(", ", d.options.Select(o => o.text)) + "]",
                ListBox l => "list selected " + Quote(l.GetSelected()),
                Item i => "item " + Quote(i.Name) + " x" + i.Nrof + (i.Equipped ? " equipped" : ""),
                Image i => "image" + SpriteText(i.sprite) + (i.fillAmount < 1 ? $" fill {i.fillAmount:0.00}" : ""),
                SpriteRenderer r when r.sprite != null => "sprite" + SpriteText(r.sprite) + $" at {r.transform.position.x:0.00},{r.transform.position.y:0.00}"
                    + (r.color.r == 1 && r.color.g == 1 && r.color.b == 1 && r.color.a == 1 ? "" : $" color {r.color.r:0.00} {r.color.g:0.00} {r.color.b:0.00} {r.color.a:0.00}"),
                _ => null
            };
            if (what != null)
                out_text.AppendLine(path + ": " + what);
        }
        var seen = new Dictionary<string, int>();
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            seen[child.name] = seen.TryGetValue(child.name, out int n) ? n + 1 : 0;
            show(child, path + "/" + child.name + (seen[child.name] > 0 ? "#" + seen[child.name] : ""), out_text);
        }
    }

    static string SpriteText(Sprite sprite)
    {
        if (sprite == null)
            return "";
        return (string.IsNullOrEmpty(sprite.name) ? "" : " " + sprite.name) + $" {sprite.texture.width}x{sprite.texture.height}";
    }

    static string Quote(string s)
    {
        return s == null ? "none" : "\"" + s.Replace("\n", "\\n") + "\"";
    }

    static List<GameObject> Roots()
    {
        var roots = new List<GameObject>();
        for (int i = 0; i < SceneManager.sceneCount; i++)
            roots.AddRange(SceneManager.GetSceneAt(i).GetRootGameObjects());
        return roots;
    }

    // A path is /Root/Child/...; a part may be NAME#N for the Nth of several of that name (from 0),
    // or the shown name of an item or the text of a list entry.
    public static GameObject Find(string path)
    {
        string[] parts = path.Trim('/').Split('/');
        GameObject obj = null;
        foreach (string part in parts)
        {
            var candidates = obj == null ? Roots() : Enumerable.Range(0, obj.transform.childCount).Select(i => obj.transform.GetChild(i).gameObject).ToList();
            Match m = Regex.Match(part, @"^(.*)#(\d+)$");
            string name = m.Success ? m.Groups[1].Value : part;
            var named = candidates.Where(c => c.name == name).ToList();
            if (named.Count == 0)
                named = candidates.Where(c => c.GetComponent<Item>()?.Name == name || c.GetComponentInChildren<Text>()?.text == name).ToList();
            int index = m.Success ? int.Parse(m.Groups[2].Value) : 0;
            if (index >= named.Count)
                throw new ArgumentException("no such object: " + path);
            obj = named[index];
        }
        if (obj == null)
            throw new ArgumentException("no such object: " + path);
        return obj;
    }

    // What a person can act on is on screen.
    static GameObject Visible(string path)
    {
        GameObject obj = Find(path);
        if (!obj.activeInHierarchy)
            throw new ArgumentException("not on screen: " + path);
        return obj;
    }

    static string PathOf(GameObject obj)
    {
        string path = "";
        for (Transform t = obj.transform; t != null; t = t.parent)
            path = "/" + t.gameObject.name + path;
        return path;
    }

    // Clicking points at the object, selects it if it can be selected, and runs its click.
    static void Click(GameObject obj)
    {
        Engine.SetPointer(obj.transform.position.x, obj.transform.position.y);
        press(obj);
    }

    static void press(GameObject obj)
    {
        EventSystem.current.SetSelectedGameObject(obj.GetComponent<Selectable>() != null ? obj : null);
        if (obj.GetComponent<Button>() is Button button)
            button.onClick.Invoke();
        else if (!Fire(obj, EventTriggerType.PointerClick))
            throw new ArgumentException("nothing to click at " + PathOf(obj));
        Frames(1);
    }

    static void Type(string rest)
    {
        string[] words = rest.Split(' ', 2);
        GameObject obj = Visible(words[0]);
        string text = words.Length > 1 ? words[1] : "";
        EventSystem.current.SetSelectedGameObject(obj);
        if (obj.GetComponent<InputField>() is InputField field)
            field.text = text;
        else if (obj.GetComponent<TMP_InputField>() is TMP_InputField tmp_field)
            tmp_field.text = text;
        else
            throw new ArgumentException("not a text field: " + words[0]);
        Frames(1);
    }

    // choose PATH ENTRY: the entry's text or its number from 0.
    static void Choose(string rest)
    {
        string[] words = rest.Split(' ', 2);
        Dropdown dropdown = Visible(words[0]).GetComponent<Dropdown>() ?? throw new ArgumentException("not a dropdown: " + words[0]);
        string entry = words.Length > 1 ? words[1] : "";
        int index = dropdown.options.FindIndex(o => o.text == entry);
        dropdown.value = index >= 0 ? index : int.Parse(entry);
        Frames(1);
    }

    // point X Y (screen pixels), or point PATH: at a UI object, or at a map object on screen.
    static void Point(string rest)
    {
        string[] words = rest.Split(' ');
        if (words.Length == 2 && float.TryParse(words[0], out float x) && float.TryParse(words[1], out float y))
        {
            Engine.SetPointer(x, y);
        }
        else
        {
            GameObject obj = Find(rest);
            Vector3 at = obj.GetComponent<SpriteRenderer>() != null ? Camera.main.WorldToScreenPoint(obj.transform.position) : obj.transform.position;
            Engine.SetPointer(at.x, at.y);
        }
        Frames(1);
    }

    static void Hover(GameObject obj)
    {
        Engine.SetPointer(obj.transform.position.x, obj.transform.position.y);
        if (!Fire(obj, EventTriggerType.PointerEnter))
            throw new ArgumentException("nothing reacts to the pointer at " + PathOf(obj));
        Frames(1);
    }

    // drag PATH X Y: takes the object and lets go of it at X Y.
    static void Drag(string rest)
    {
        Match m = Regex.Match(rest, @"^(.+) (\S+) (\S+)$");
        GameObject obj = Visible(m.Groups[1].Value);
        float x = float.Parse(m.Groups[2].Value), y = float.Parse(m.Groups[3].Value);
        Engine.SetPointer(obj.transform.position.x, obj.transform.position.y);
        Fire(obj, EventTriggerType.BeginDrag);
        Engine.SetPointer(x, y);
        Fire(obj, EventTriggerType.Drag);
        Fire(obj, EventTriggerType.EndDrag);
        Frames(1);
    }

    // link PATH N: points at the Nth link (from 0) of the text at PATH, on its line, and clicks there.
    static void Link(string rest)
    {
        int split = rest.LastIndexOf(' ');
        GameObject obj = Visible(rest.Substring(0, Math.Max(split, 0)));
        TMP_Text text = obj.GetComponent<TMP_Text>() ?? throw new ArgumentException("not a text: " + rest);
        MatchCollection links = Regex.Matches(text.text, "<link=");
        int n = int.Parse(rest.Substring(split + 1));
        if (n >= links.Count)
            throw new ArgumentException("no such link: " + n);
        int line = text.text.Substring(0, links[n].Index).Count(c => c == '\n');
        Rect rect = ((RectTransform)obj.transform).rect;
        Engine.SetPointer(rect.x + rect.width / 2, rect.yMax - (line + 0.5f) * Engine.TextLineHeight);
        Transform clickable = obj.transform;
        while (clickable.GetComponent<Button>() == null)
            clickable = clickable.parent ?? throw new ArgumentException("nothing to click at " + rest);
        press(clickable.gameObject);
    }

    static bool Fire(GameObject obj, EventTriggerType type)
    {
        var trigger = obj.GetComponent<EventTrigger>();
        var entries = trigger?.triggers.Where(e => e.eventID == type).ToList();
        if (entries == null || entries.Count == 0)
            return false;
        var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
        foreach (var entry in entries)
            entry.callback.Invoke(data);
        return true;
    }
}
