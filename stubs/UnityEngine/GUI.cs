// Stand-in for the Unity engine's IMGUI (UnityEngine), not the engine itself: there is no
// renderer. GUI.Label, GUI.DrawTexture, Graphics.DrawTexture and the text fields record what they
// draw, with the rect after groups, into GUI.Drawn (what is clipped away by a group is left out),
// so a host can print or check a frame. Text is measured plainly from fontSize and character count.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Groups form a stack of screen offsets and clip rects, and every record and every text field
    /// hit-test passes through it. A text field keeps focus by its screen rect from one frame to
    /// the next and takes the characters typed into Input.
    /// </summary>
    public enum EventType { MouseDown = 0, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, Menu = 319
    }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type;
        public KeyCode keyCode;
        public Vector2 mousePosition;
        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
    }

    public class GUIContent
    {
        public string text;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public RectOffset padding = new RectOffset(), margin = new RectOffset();
        public Vector2 contentOffset;
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap, richText;

        static readonly Regex Tags = new Regex("</?(b|i|size|color)(=[^>]*)?>");
        internal string Plain(string text) { return text == null ? string.Empty : richText ? Tags.Replace(text, string.Empty) : text; }

        /// <summary>A wide (CJK) character is one font size across, any other half of one.</summary>
        float Width(char c) { return (c >= 0x2E80 ? 1f : 0.5f) * Size; }
        float Size { get { return fontSize > 0 ? fontSize : 13; } }
        float LineHeight { get { return Mathf.Round(Size * 1.15f); } }

        public Vector2 CalcSize(GUIContent content)
        {
            float widest = 0;
            string[] lines = Plain(content.text).Split('\n');
            foreach (string line in lines)
            {
                float w = 0;
                foreach (char c in line) { w += Width(c); }
                widest = Math.Max(widest, w);
            }
            return new Vector2(widest, LineHeight * lines.Length);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            int count = 0;
            foreach (string line in Plain(content.text).Split('\n'))
            {
                count++;
                float w = 0;
                foreach (char c in line)
                {
                    if (wordWrap && w + Width(c) > width && w > 0) { count++; w = 0; }
                    w += Width(c);
                }
            }
            return LineHeight * count;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), textField = new GUIStyle(), textArea = new GUIStyle(), button = new GUIStyle(), toggle = new GUIStyle();
    }

    public static class GUI
    {
        /// <summary>Host side: one thing drawn, with its rect on the screen.</summary>
        public class Item
        {
            public Rect rect;
            public string text;
            public Texture image;
            /// <summary>The text's colour (the style's text colour tinted by GUI.color).</summary>
            public Color color;
        }

        /// <summary>Host side: what was drawn since the host last cleared the list.</summary>
        public static readonly List<Item> Drawn = new List<Item>();

        public static GUISkin skin = new GUISkin();
        /// <summary>
        /// This is stored, and GUIUtility.ScaleAroundPivot changes it, but nothing here reads it:
        /// recorded rects are never scaled or moved by it, while Unity applies GUI.matrix to every
        /// control.
        /// </summary>
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static Color color = Color.white;
        /// <summary>
        /// This is never read here, so controls still take focus and typing when it is false and
        /// keep their colour; in Unity a false value disables controls and dims them.
        /// </summary>
        public static bool enabled = true;

        // Each group holds its screen offset and the visible part of the screen inside it.
        static readonly Stack<Rect[]> Groups = new Stack<Rect[]>();
        static Rect Offset { get { return Groups.Count > 0 ? Groups.Peek()[0] : new Rect(); } }
        static Rect Clip { get { return Groups.Count > 0 ? Groups.Peek()[1] : new Rect(0, 0, Screen.width, Screen.height); } }

        static Rect Intersect(Rect a, Rect b)
        {
            float x = Math.Max(a.x, b.x), y = Math.Max(a.y, b.y);
            return new Rect(x, y, Math.Max(0, Math.Min(a.xMax, b.xMax) - x), Math.Max(0, Math.Min(a.yMax, b.yMax) - y));
        }

        static Rect ToScreen(Rect rect) { return new Rect(rect.x + Offset.x, rect.y + Offset.y, rect.width, rect.height); }

        static void Record(Rect rect, string text, Texture image, Color textColor)
        {
            Rect screen = ToScreen(rect);
            Rect visible = Intersect(screen, Clip);
            Color tint = new Color(textColor.r * color.r, textColor.g * color.g, textColor.b * color.b, textColor.a * color.a);
            if (visible.width > 0 && visible.height > 0) { Drawn.Add(new Item { rect = screen, text = text, image = image, color = tint }); }
        }

        public static void BeginGroup(Rect position)
        {
            Rect screen = ToScreen(position);
            Groups.Push(new[] { screen, Intersect(screen, Clip) });
        }

        public static void EndGroup() { Groups.Pop(); }

        public static void DrawTexture(Rect position, Texture image)
        {
            if (image != null) { Record(position, null, image, Color.white); }
        }

        public static void Label(Rect position, GUIContent content) { Record(position, skin.label.Plain(content.text), null, skin.label.normal.textColor); }

        // The text field the last mouse-down landed in, by its rect on the screen.
        static Rect? Focused;

        static string Edit(Rect position, string text, int maxLength)
        {
            Rect screen = ToScreen(position);
            if (Input.GetMouseButtonDown(0) || (Event.current != null && Event.current.type == EventType.MouseDown))
            {
                Vector2 mouse = Event.current != null && Event.current.type == EventType.MouseDown ? Event.current.mousePosition : new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                if (screen.Contains(mouse)) { Focused = screen; }
                else if (Focused.Equals(screen)) { Focused = null; }
            }
            // Unity's text fields edit through key events, so Backspace deletes and arrow keys
            // move the caret. Here the focused field only appends the frame's typed characters to
            // its end, and then clears them so no other field takes them.
            if (Focused.Equals(screen) && Input.inputString.Length > 0)
            {
                text += Input.inputString;
                Input.inputString = string.Empty;
            }
            return text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }

        public static string TextField(Rect position, string text, int maxLength)
        {
            text = Edit(position, text, maxLength);
            Record(position, text, null, skin.textField.normal.textColor);
            return text;
        }

        public static string TextArea(Rect position, string text, int maxLength)
        {
            text = Edit(position, text, maxLength);
            Record(position, text, null, skin.textArea.normal.textColor);
            return text;
        }

        public static string PasswordField(Rect position, string password, char maskChar, int maxLength)
        {
            password = Edit(position, password, maxLength);
            Record(position, new string(maskChar, password.Length), null, skin.textField.normal.textColor);
            return password;
        }
    }

    public static class GUIUtility
    {
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            GUI.matrix = Matrix4x4.TRS(new Vector3(pivotPoint.x, pivotPoint.y, 0), Quaternion.identity, new Vector3(scale.x, scale.y, 1))
                * Matrix4x4.TRS(new Vector3(-pivotPoint.x, -pivotPoint.y, 0), Quaternion.identity, new Vector3(1, 1, 1)) * GUI.matrix;
        }
    }

    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture) { GUI.DrawTexture(screenRect, texture); }
    }
}
