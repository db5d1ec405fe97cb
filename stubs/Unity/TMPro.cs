// Stand-in for Unity (engine stand-in, see README.md): TextMeshPro (TMP_Text with link info, TMP_InputField with onSubmit, TMP_TextUtilities.FindIntersectingLink).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        public string text { get => m_text; set => m_text = value; }

        /// <summary>Computed from the current text.</summary>
        public TMP_TextInfo textInfo => TMP_TextInfo.Parse(m_text);
    }

    public class TMP_InputField : Selectable
    {
        [System.Serializable] public class SubmitEvent : UnityEngine.Events.UnityEvent<string> { }

        public string text = "";
        /// <summary>Invoked with the text when Enter is pressed while this field is the selected object.</summary>
        public SubmitEvent onSubmit = new SubmitEvent();
    }

    public class TMP_TextInfo
    {
        static readonly Regex link = new Regex("<link=(?:\"([^\"]*)\"|'([^']*)'|([^>]*))>(.*?)</link>", RegexOptions.Singleline);

        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];

        /// <summary>Each &lt;link="id"&gt;…&lt;/link&gt; in order, with the '\n'-separated line it starts on.</summary>
        internal static TMP_TextInfo Parse(string text)
        {
            var info = new TMP_TextInfo();
            if (string.IsNullOrEmpty(text)) return info;
            var links = new List<TMP_LinkInfo>();
            foreach (Match m in link.Matches(text))
            {
                string id = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                int line = 0;
                for (int i = 0; i < m.Index; i++) if (text[i] == '\n') line++;
                links.Add(new TMP_LinkInfo(id, line));
            }
            info.linkInfo = links.ToArray();
            return info;
        }
    }

    public struct TMP_LinkInfo
    {
        readonly string id;
        internal readonly int line;
        internal TMP_LinkInfo(string id, int line) { this.id = id; this.line = line; }
        public string GetLinkID() => id;
    }

    public static class TMP_TextUtilities
    {
        /// <summary>The index of the first link starting on the line under the pointer (lines of Engine.TextLineHeight
        /// pixels counted down from the top of the text's rect; x must be inside the rect), else -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null) return -1;
            var r = ((RectTransform)text.transform).rect;
            if (position.x < r.xMin || position.x >= r.xMax || position.y > r.yMax) return -1;
            int line = (int)((r.yMax - position.y) / Engine.TextLineHeight);
            var links = text.textInfo.linkInfo;
            for (int i = 0; i < links.Length; i++) if (links[i].line == line) return i;
            return -1;
        }
    }
}
