using System;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Widgets
{
    /// <summary>
    /// A host for the UI libraries: `touch` builds a window of Framework's controls, `tv` one of
    /// FrameworkTv's. After each command from standard input it runs about a second of frames and
    /// prints the texts drawn, top to bottom, and the state text can't show.
    /// </summary>
    static class Program
    {
        public const int Width = 1280, Height = 720;
        public static KeyCode Key = KeyCode.None;
        static Action OnGUI;
        static bool Quit;

        /// <summary>Layout, KeyUp for a pending key, Repaint; then this frame's input is cleared.</summary>
        public static void Frame()
        {
            Event.current = new Event { type = EventType.Layout };
            OnGUI();
            if (Key != KeyCode.None)
            {
                Event.current = new Event { type = EventType.KeyUp, keyCode = Key };
                OnGUI();
                Key = KeyCode.None;
            }
            GUI.Drawn.Clear();
            Event.current = new Event { type = EventType.Repaint };
            OnGUI();
            Input.MouseDown = Input.MouseHeld = Input.MouseUp = false;
            Input.inputString = string.Empty;
            Thread.Sleep(16);
        }

        /// <summary>One frame with the mouse at (X, Y) from the top left of the screen.</summary>
        public static void Mouse(float X, float Y, bool Down, bool Held, bool Up)
        {
            Input.mousePosition = new Vector3(X, Height - Y, 0);
            Input.MouseDown = Down;
            Input.MouseHeld = Held;
            Input.MouseUp = Up;
            Frame();
        }

        static void Main(string[] Args)
        {
            string Mode = Args.Length == 1 ? Args[0] : string.Empty;
            if (Mode != "touch" && Mode != "tv")
            {
                Console.WriteLine("usage: Widgets touch|tv");
                return;
            }
            // The libraries read the screen size once, so it is set before they are touched.
            UnityEngine.Screen.SetResolution(Width, Height, false);
            Application.quitting += () => Quit = true;
            if (Mode == "tv") { TvWindow.Build(); } else { TouchWindow.Build(); }
            OnGUI = Mode == "tv" ? FrameworkTv.GDI.OnGUI : Framework.GDI.OnGUI;
            Func<string[], string, bool> Command = Mode == "tv" ? TvWindow.Command : TouchWindow.Command;
            string Line = "start";
            for (int Frames = 60; Line != null;)
            {
                for (int i = 0; i < Frames && !Quit; i++) { Frame(); }
                Console.WriteLine("--- " + Line + " ---");
                foreach (GUI.Item Item in GUI.Drawn.Where(Item => !string.IsNullOrEmpty(Item.text) && Item.color.a > 0 && Item.rect.x < Width && Item.rect.y < Height && Item.rect.xMax > 0 && Item.rect.yMax > 0)
                    .OrderBy(Item => Math.Round(Item.rect.y)).ThenBy(Item => Item.rect.x))
                {
                    Console.WriteLine("  ({0,4},{1,4})  {2}", Math.Round(Item.rect.x), Math.Round(Item.rect.y), Item.text.Replace("\n", "⏎"));
                }
                Console.WriteLine("  [" + (Mode == "tv" ? TvWindow.State() : TouchWindow.State()) + "]");
                if (Quit)
                {
                    Console.WriteLine("--- Application.Quit ---");
                    return;
                }
                for (Frames = 0; Frames == 0 && (Line = Console.ReadLine()?.Trim()) != null;)
                {
                    string[] Words = Line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (Words.Length == 0) { continue; }
                    if (Words[0] == "quit") { return; }
                    if (Words.Length == 2 && Words[0] == "wait" && int.TryParse(Words[1], out Frames)) { continue; }
                    Key = Line == "esc" ? KeyCode.Escape : KeyCode.None;
                    if (Key != KeyCode.None || Command(Words, Line.Substring(Words[0].Length).Trim())) { Frames = 60; }
                    else { Console.WriteLine("commands: " + (Mode == "tv" ? "left right up down enter" : "tap X Y, drag X1 Y1 X2 Y2,") + " esc, type TEXT, wait N, quit"); }
                }
            }
        }
    }
}
