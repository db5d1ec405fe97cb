// Stand-in for Unity (engine stand-in, see README.md): Texture2D (PNG decoding), Sprite, SpriteRenderer, Resources, JsonUtility.
using System;
using System.Text.Json;
using StbImageSharp;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode = FilterMode.Bilinear;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Decodes PNG (or other stb-supported) bytes and takes their size; false on bad bytes.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                var img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = img.Width;
                height = img.Height;
                return true;
            }
            catch (Exception) { return false; }
        }
    }

    public class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite
        {
            texture = texture,
            rect = rect,
            name = texture == null ? "" : texture.name,
        };
    }

    /// <summary>A world-space sprite (not a UI graphic: pointer raycasts ignore it).</summary>
    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
    }

    public static class Resources
    {
        /// <summary>There are no built-in resources: always null.</summary>
        public static T Load<T>(string path) where T : Object => null;
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>Fills public fields; ArgumentException on an empty or malformed document, like Unity.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) throw new ArgumentException("JSON parse error: The document is empty.");
            try { return JsonSerializer.Deserialize<T>(json, options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
