using System;
using System.Linq;
using UnityEngine;
using FrameworkTv;

namespace Widgets
{
    /// <summary>The TV library, FrameworkTv: a window of check boxes and a text box, fed keys.</summary>
    static class TvWindow
    {
        static CheckBox[] Colors;
        static TextBox Name;
        static readonly string[] Keys = { "left", "right", "up", "down", "enter" };

        public static void Build()
        {
            // The theme first: the label height and check box textures are made from it once.
            Global.FontSize = 28;
            Global.ForeColor = new Color(0.2f, 0.2f, 0.2f);
            Global.LineSizeF = Global.LineSizeB = 2;
            GDI.Init(60, Program.Width, false);
            // Esc on the last window: this caller just quits.
            GDI.Action4BeforeQuit = Application.Quit;

            // The first window does not slide in, so it takes keys at once.
            Window Main = new Window { Enter = false, BackgroundImage = Global.White };
            Main.AddChild(new Label { Text = "FrameworkTv widgets", AutoSize = true, Rect = new Rect(40, 30, 600, 32) });
            CheckBoxList Choice = new CheckBoxList(false) { Rect = new Rect(40, 100, 400, 140) };
            Main.AddChild(Choice);
            Colors = new[] { "Red", "Green", "Blue" }.Select((Text, i) =>
            {
                CheckBox Box = new CheckBox { Rect = new Rect(0, i * 45, 200, 32) };
                Box.Label.Text = Text;
                Choice.AddChild(Box);
                return Box;
            }).ToArray();
            Name = new TextBox { EmptyText = "name, 8 at most", MaxLength = 8, Rect = new Rect(40, 260, 400, 40) };
            Main.AddChild(Name);

            // What the arrow keys walk: Left/Right within a container, Up/Down from one to the
            // next. These two only steer (the list and the box draw themselves); Up/Down scroll
            // their Parent to show the one chosen.
            SelectsContainer Boxes = new SelectsContainer { Parent = Main }, Fields = new SelectsContainer { Parent = Main };
            Boxes.Controls.AddRange(Choice.Controls);
            Fields.Controls.Add(Name);
            Main.SelectContainers = new[] { Boxes, Fields };
        }

        public static bool Command(string[] Words, string Rest)
        {
            if (Words.Length == 1 && Keys.Contains(Words[0]))
            {
                Program.Key = new[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Return }[Array.IndexOf(Keys, Words[0])];
                return true;
            }
            if (Words[0] != "type" || Rest.Length == 0) { return false; }
            // FrameworkTv draws its text box in Repaint, and a text field takes typed text after a
            // mouse-down on it, so a click on the box comes with the text.
            Input.inputString = Rest;
            Program.Mouse(Name.Rect.x + 10, Name.Rect.y + 10, true, false, false);
            return true;
        }

        public static string State()
        {
            CheckBox Selected = SelectsContainer.SelectControl as CheckBox;
            return "selected: " + (Selected != null ? Selected.Label.Text : "text box") + " | checked: " + string.Join(",", Colors.Where(Box => Box.Checked).Select(Box => Box.Label.Text).DefaultIfEmpty("none"))
                + " | \"" + Name.Text + "\"" + (((Label)Name).ForeColor.a > 0 ? " (placeholder)" : string.Empty);
        }
    }
}
