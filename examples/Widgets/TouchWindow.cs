/*
 * Builds one Framework window of sample controls, then drives it with Program's frame loop:
 * Command turns tap, drag and type words into mouse frames or typed text, and State reads the kept
 * controls and the last Repaint back as one line. Build must run before Command or State, since
 * both use the arrays it fills. Command returns false for anything it cannot parse, and the caller
 * then prints the usage line.
 */
using System;
using System.Linq;
using UnityEngine;
using Framework;

namespace Widgets
{
    /// <summary>The touch library, Framework: a window of its controls, fed taps, drags and typed text.</summary>
    static class TouchWindow
    {
        static TextBox[] Boxes;
        static CheckBox[] Colors;
        static Texture2D[] Tiles;

        /// <summary>
        /// Sets the Rect before adding, and returns the same control with its own type, so callers
        /// can keep or chain it.
        /// </summary>
        static T Add<T>(ControlContainer Parent, T Control, float X, float Y, float Width, float Height) where T : Control
        {
            Control.Rect = new Rect(X, Y, Width, Height);
            Parent.AddChild(Control);
            return Control;
        }

        static Window Open(string Title)
        {
            Window Window = new Window { BackgroundImage = Global.White };
            // The title spans the full width at 70 high, so all content starts at y 90 or lower.
            Add(Window, new Label { Text = Title, FontSize = Global.TitleFontSize, ForeColor = Global.TitleForeColor, BackgroundImage = Global.TitleBackT2d }, 0, 0, Program.Width, 70);
            return Window;
        }

        public static void Build()
        {
            // The theme first: the label height and check box textures are made from it once.
            Global.FontSize = 28;
            Global.TitleFontSize = 40;
            Global.ForeColor = new Color(0.2f, 0.2f, 0.2f);
            Global.TitleForeColor = Color.white;
            Global.TitleBackT2d = Global.BlackAlphaT2d = Global.GetSingleColorTexture(new Color(0, 0, 0, 0.8f));
            Global.WindowColorT2D = Global.White;
            Global.LineSizeF = Global.LineSizeB = 2;
            GDI.Init(60, Program.Width, false);
            Texture2D Gray = Global.GetSingleColorTexture(new Color(0.9f, 0.9f, 0.9f));

            Window Main = Open("Framework widgets");
            Panel List = Add(Main, new Panel { ScrollBarY = true, OnInertia = true, Waterfall = true, BackgroundImage = Gray }, 20, 90, 300, 400);
            // Item i sits at y i*45-35: item 1 at 10, item 20 at 865 ending at 897, far past the
            // 400-high panel, so the list has content to scroll.
            for (int i = 1; i <= 20; i++) { Add(List, new Label { Text = "Item " + i }, 10, i * 45 - 35, 280, 32); }
            // State reports these boxes in this order: name, password, notes.
            Boxes = new[]
            {
                Add(Main, new TextBox { EmptyText = "name, 8 at most", MaxLength = 8, BackgroundImage = Gray }, 360, 90, 400, 40),
                Add(Main, new TextBox { EmptyText = "password", IsPassword = true, BackgroundImage = Gray }, 360, 150, 400, 40),
                Add(Main, new TextBox { EmptyText = "notes", Multiline = true, WordWarp = true, MaxLength = 200, BackgroundImage = Gray }, 360, 210, 400, 100)
            };
            CheckBoxList Choice = Add(Main, new CheckBoxList(false), 360, 330, 400, 130);
            // ToArray forces the lazy Select, so every box is made and added right here.
            Colors = new[] { "Red", "Green", "Blue" }.Select((Text, i) =>
            {
                CheckBox Box = new CheckBox { Rect = new Rect(0, i * 45, 200, 32) };
                Box.Label.Text = Text;
                // This single-choice overload adds the clear-others handler after the box's own
                // toggle, so a tapped box ends checked and the others unchecked.
                Choice.AddChild(Box);
                return Box;
            }).ToArray();
            Add(Main, new Label { Text = "Open a message box", AutoSize = true, OnClick = () => new MessageBox(true).Content.Text = "OK and 取消 close this box, so does Esc." }, 360, 480, 300, 32);
            Add(Main, new Label { Text = "Open a window", AutoSize = true, OnClick = () => Add(Open("Second window"), new Label { Text = "Esc slides it out." }, 40, 100, 300, 32) }, 360, 530, 300, 32);

            // A 250x250 picture cut into 100x100 frames: nine, the last column and row 50 thick.
            Tiles = Add(Main, new AnimationImages(), 800, 90, 100, 100).SplitTexture2D(Global.Color2Texture2D(Color.red, 250, 250), 100, 100);
            // A 40x40 picture with round corners stretched over 300x150 by its nine slices.
            Add(Main, new BackGround { BackgroundImage = Global.Fillet(Global.Color2Texture2D(new Color(0.6f, 0.8f, 1f), 40, 40), 20) }, 800, 260, 300, 150).SlicedBGI = true;
            // Placed inside the background's 800-1100 by 260-410 area, so the text is drawn over
            // the sliced picture.
            Add(Main, new Label { Text = "BackGround, nine slices" }, 820, 315, 260, 32);
        }

        public static bool Command(string[] Words, string Rest)
        {
            // One slot for each word after the command word.
            float[] N = new float[Words.Length - 1];
            // True only if every extra word parses as a number, so "tap 5 x" is rejected.
            bool Numbers = Enumerable.Range(0, N.Length).All(i => float.TryParse(Words[i + 1], out N[i]));
            if (Words[0] == "tap" && Numbers && N.Length == 2)
            {
                // A press frame and then a release frame at the same point make a tap.
                Program.Mouse(N[0], N[1], true, false, false);
                Program.Mouse(N[0], N[1], false, false, true);
            }
            else if (Words[0] == "drag" && Numbers && N.Length == 4)
            {
                // The last step comes with the release, as from a finger still moving as it lifts.
                Program.Mouse(N[0], N[1], true, false, false);
                // Nine held steps between the ends. Example: drag 100 100 100 500 gives y 140, 180
                // … 460, then the release at 500.
                for (int i = 1; i < 10; i++) { Program.Mouse(N[0] + (N[2] - N[0]) * i / 10, N[1] + (N[3] - N[1]) * i / 10, false, true, false); }
                Program.Mouse(N[2], N[3], false, false, true);
            }
            else if (Words[0] == "type" && Rest.Length > 0)
            {
                // The text box the last tap landed in takes it; \n stands for a new line.
                Input.inputString = Rest.Replace("\\n", "\n");
                // One frame lets the text box read the input, and Frame then clears it.
                Program.Frame();
            }
            else { return false; }
            // True makes the caller run 60 more frames and print the screen.
            return true;
        }

        public static string State()
        {
            // The highest tile index among drawn images, or -1 if none was drawn. Example: tile
            // index 2 is shown as "frame 3/9".
            int Tile = GUI.Drawn.Select(Item => Array.IndexOf(Tiles, Item.image)).DefaultIfEmpty(-1).Max();
            // A placeholder is drawn as text either way; its colour says whether it shows.
            return "checked: " + string.Join(",", Colors.Where(Box => Box.Checked).Select(Box => Box.Label.Text).DefaultIfEmpty("none"))
                + string.Concat(Boxes.Select(Box => " | \"" + Box.Text.Replace("\n", "⏎") + "\"" + (((Label)Box).ForeColor.a > 0 ? " (placeholder)" : string.Empty)))
                + " | frame " + (Tile < 0 ? "-" : Tile + 1 + "/9") + " | windows " + GDI.Windows.Count + " | message boxes " + MessageBox.MessageBoxs.Count;
        }
    }
}
