/*
 * Stand-in for the game's engine (UnityEngine), not the engine itself: only the members the mod
 * calls. Drawing calls draw nothing; each is recorded in GUI.Calls with its rect on screen and its
 * text or texture name, so a run can print what a frame drew.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Vectors, rects and colours carry only the fields and operators the mod uses, and
    /// Event.current starts as a Repaint event, whereas Unity's is null outside OnGUI.
    /// </summary>
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 position => new Vector2(x, y);
        public Vector2 size => new Vector2(width, height);
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

        /// <summary>
        /// Prints four bare numbers with at most one decimal, unlike Unity's "(x:0.00, y:0.00,
        /// width:0.00, height:0.00)" form.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.#}, {1:0.#}, {2:0.#}, {3:0.#})", x, y, width, height);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);

        /// <summary>
        /// Up to two decimals, where Unity prints three, as in "RGBA(1.000, 1.000, 1.000, 1.000)".
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", r, g, b, a);
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static int FloorToInt(float f) => (int)System.Math.Floor(f);
        public static float InverseLerp(float a, float b, float value) => a == b ? 0f : Clamp((value - a) / (b - a), 0f, 1f);
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>
        /// Counts from when this class is first initialised, not from the start of the game as in
        /// Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    }

    public class Texture
    {
        public string name;
    }

    public class Texture2D : Texture
    {
    }

    public class RenderTexture : Texture
    {
    }

    public class Material
    {
        public string name;
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleLeft,
        MiddleCenter
    }

    public enum EventType
    {
        MouseDown,
        MouseUp,
        MouseDrag,
        Repaint,
        Layout,
        Used
    }

    public class Event
    {
        public static Event current = new Event { type = EventType.Repaint };

        public EventType type;
        public int button;
        public Vector2 mousePosition;
        public bool shift;

        public void Use() => type = EventType.Used;
    }

    /// <summary>
    /// One recorded drawing call: what drew it, its rect in screen coordinates, and its text or
    /// texture name.
    /// </summary>
    public record DrawCall(string Kind, Rect Rect, string What);

    public static class GUI
    {
        public static Color color = Color.white;
        public static readonly List<DrawCall> Calls = new List<DrawCall>();

        /// <summary>
        /// Screen position of the current scroll view's content origin; rects are drawn relative
        /// to it.
        /// </summary>
        internal static Vector2 origin;

        public static void DrawTexture(Rect position, Texture image) => Record("DrawTexture", position, image?.name);

        internal static void Record(string kind, Rect rect, string what)
        {
            Calls.Add(new DrawCall(kind, new Rect(rect.x + origin.x, rect.y + origin.y, rect.width, rect.height), what));
        }
    }
}
