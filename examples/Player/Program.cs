using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Runs the app as Unity would and reads commands from standard input: left right up down
    /// enter esc, end (the playing video ends), wait N (frames), quit. After each command it runs
    /// about a second of frames and prints the texts on the screen.
    /// </summary>
    static class Program
    {
        static readonly Dictionary<string, KeyCode> Keys = new Dictionary<string, KeyCode>
        {
            { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow }, { "up", KeyCode.UpArrow },
            { "down", KeyCode.DownArrow }, { "enter", KeyCode.Return }, { "esc", KeyCode.Escape }
        };

        static void Run(Host Host, int Frames)
        {
            for (int i = 0; i < Frames && !Host.Quit; i++)
            {
                Host.Frame();
                Thread.Sleep(16);
            }
        }

        static void Main()
        {
            Host Host = new Host();
            Host.Start();
            Run(Host, 60);
            Console.WriteLine("--- start ---\n" + Host.Screen());
            string Line;
            while (!Host.Quit && (Line = Console.ReadLine()) != null)
            {
                string[] Words = Line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (Words.Length == 0) { continue; }
                int Frames = 60;
                if (Words[0] == "quit") { break; }
                else if (Keys.ContainsKey(Words[0])) { Host.Press(Keys[Words[0]]); }
                else if (Words[0] == "end") { if (Host.Player.OnEnd != null) { Host.Player.OnEnd(); } }
                else if (Words[0] == "wait" && Words.Length > 1 && int.TryParse(Words[1], out Frames)) { }
                else
                {
                    Console.WriteLine("commands: left right up down enter esc end, wait N, quit");
                    continue;
                }
                Run(Host, Frames);
                Console.WriteLine("--- " + Line.Trim() + " ---\n" + Host.Screen());
            }
            if (Host.Quit) { Console.WriteLine("--- the app quit ---"); }
            // The login socket's receive thread would keep the process alive.
            Environment.Exit(0);
        }
    }
}
