using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Player;
using UnityEngine;
using Xunit;

namespace SelvaZo.Tests
{
    /// <summary>
    /// Starts the app as the Player does (the same Host and frames), against a course server
    /// started in-process on free loopback ports, with fresh data and cache folders, as if it
    /// were a new process.
    /// </summary>
    sealed class App : IDisposable
    {
        public static readonly TaijiServer.Server Server = StartServer();
        public readonly Host Host;
        public readonly string Folder;
        /// <summary>What the app and the server printed while this app ran.</summary>
        public readonly StringWriter Output = new StringWriter();
        readonly TextWriter OldOut = Console.Out, OldError = Console.Error;

        // A static constructor makes the server start before the first App, not at first use.
        static App() { }

        static TaijiServer.Server StartServer()
        {
            TaijiServer.Server server = new TaijiServer.Server(TaijiServer.Server.DefaultDataFile, TaijiServer.Server.FreePort(), TaijiServer.Server.FreePort(), "127.0.0.1");
            server.Start();
            // Conf's static fields read the GUI scale, so GDI is set up first, as Main.Start does.
            FrameworkTv.GDI.Init(60, 1920F, false);
            Conf.DoMain = "127.0.0.1";
            Conf.Port = server.LoginPort;
            Conf.HttpUrl = Conf.ProjectUrl = "http://127.0.0.1:" + server.HttpPort + "/";
            Conf.HttpUrl4Img = "http://127.0.0.1:" + server.HttpPort;
            Conf.HttpUrl4Vdo = Conf.HttpUrl;
            return server;
        }

        /// <param name="Uid">A user who signed in before: their saved profile and uid are in place.</param>
        /// <param name="Folder">The folders of an earlier run, to start again with what it saved.</param>
        public App(string Uid = null, string Folder = null)
        {
            Console.SetOut(TextWriter.Synchronized(Output));
            Console.SetError(Console.Out);
            this.Folder = Folder ?? Path.Combine(Path.GetTempPath(), "SelvaZo.Tests", Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = Path.Combine(this.Folder, "data");
            Application.temporaryCachePath = Path.Combine(this.Folder, "cache");
            // What a new process would start with: no windows, boxes or queued work, and the
            // handlers that Home1 and Home2 build once bound to the new Home.
            FrameworkTv.GDI.Windows.Clear();
            FrameworkTv.MessageBox.MessageBoxs.Clear();
            while (FrameworkTv.GDI.MainThreadActions.TryTake(out _)) { }
            FrameworkTv.GDI.KeyCode = KeyCode.None;
            Pages.RankList.LoadImgs.Clear();
            foreach (string Name in new[] { "Home1.SelectedControlAction", "Home2.SelectedControlAction", "Home2.ScrollAction" })
            {
                typeof(Pages.Home).Assembly.GetType("SelvaZo.Pages." + Name.Split('.')[0]).GetField(Name.Split('.')[1], BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
            if (Uid != null)
            {
                string Users = Path.Combine(Application.persistentDataPath, "db", "users");
                Directory.CreateDirectory(Users);
                TaijiServer.User User = Server.FindUser(Uid);
                File.WriteAllText(Path.Combine(Users, Uid), "{\"status\":1,\"data\":{\"uid\":\"" + Uid + "\",\"nickname\":\"" + User.Nickname + "\",\"sex\":\"" + User.Sex + "\",\"birthday\":\"" + User.Birthday + "\",\"pos_city\":\"" + User.PosCity + "\",\"head_img\":\"" + User.HeadImg + "\"}}");
                PlayerPrefs.SetString("uid", Uid);
            }
            Host = new Host();
            Host.Start();
            Frames(60);
        }

        /// <summary>Runs frames at about 60 a second; a script's exception fails the test.</summary>
        public void Frames(int Count)
        {
            for (int i = 0; i < Count; i++)
            {
                Host.Frame();
                Assert.Empty(Host.Errors);
                Thread.Sleep(5);
            }
        }

        /// <summary>Runs frames until the condition holds; false after five seconds.</summary>
        public bool Until(Func<bool> Condition)
        {
            Stopwatch Watch = Stopwatch.StartNew();
            while (!Condition())
            {
                if (Watch.ElapsedMilliseconds > 5000) { return false; }
                Frames(1);
            }
            return true;
        }

        /// <summary>Presses a key and lets the app settle for a second of frames.</summary>
        public void Press(KeyCode Key)
        {
            Host.Press(Key);
            Frames(60);
        }

        /// <summary>Presses a key and runs the frames that handle it.</summary>
        public void Key(KeyCode Key)
        {
            Host.Press(Key);
            Frames(3);
        }

        /// <summary>Presses Enter and waits until the window it opens has slid in.</summary>
        public T Open<T>() where T : FrameworkTv.Window
        {
            Key(KeyCode.Return);
            Assert.True(Until(() => Top is T && !((FrameworkTv.Window)Top).Enter), "not opened: " + typeof(T).Name + "\n" + Host.Screen());
            return (T)Top;
        }

        public List<string> Texts() { return Host.Texts().Select(Item => Item.text).ToList(); }

        public bool Shows(string Text) { return Texts().Any(t => t.Contains(Text)); }

        /// <summary>Runs frames until the text is on the screen.</summary>
        public void WaitFor(string Text)
        {
            Assert.True(Until(() => Shows(Text)), "never shown: " + Text + "\nscreen:\n" + Host.Screen() + "\noutput:\n" + Output);
        }

        public object Top { get { return FrameworkTv.GDI.Windows[0]; } }

        public void Dispose()
        {
            foreach (System.Net.Sockets.Socket Socket in Controls.UserBox.Sockets) { Socket.Close(); }
            Controls.UserBox.Sockets.Clear();
            Console.SetOut(OldOut);
            Console.SetError(OldError);
        }
    }
}
