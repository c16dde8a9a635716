using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Does the host's part, as Unity would: builds the scene (the video player, Main, and the
    /// surround-UI sphere), calls Start on each script, then per frame Update and OnGUI with a
    /// Layout event, a KeyUp event for a pending key, and a Repaint event.
    /// </summary>
    public class Host
    {
        public MediaPlayerCtrl Player;
        public Main Main;
        public GameObject Sphere;
        public List<MonoBehaviour> Scripts = new List<MonoBehaviour>();
        /// <summary>Exceptions the scripts threw; like Unity, the host prints them and goes on.</summary>
        public List<Exception> Errors = new List<Exception>();
        public bool Quit;
        KeyCode Pending = KeyCode.None;

        static Host Current;

        public Host()
        {
            // Like Unity, an exception on a script's own thread is printed and the app goes on.
            if (Current == null)
            {
                System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(E =>
                {
                    Current.Errors.Add(E);
                    Console.Error.WriteLine(E);
                    return true;
                });
            }
            Current = this;
            UnityEngine.Screen.SetResolution(1920, 1080, true);
            Player = new GameObject("MediaPlayer").AddComponent<MediaPlayerCtrl>();
            Main = new GameObject("Main").AddComponent<Main>();
            Main.MPC = Player;

            Sphere = new GameObject("SurroundUI");
            Sphere.AddComponent<MeshFilter>().mesh.uv = SphereUV(24, 12);
            Sphere.AddComponent<MeshRenderer>();
            Scripts.Add(Main);
            Scripts.Add(Sphere.AddComponent<SphereMirror>());
            VideoCopyTexture Copy = Sphere.AddComponent<VideoCopyTexture>();
            Copy.m_srcVideo = Player;
            Scripts.Add(Copy);
            Application.quitting += () => Quit = true;
        }

        /// <summary>The uvs of a sphere with the given number of segments and rings.</summary>
        static Vector2[] SphereUV(int Segments, int Rings)
        {
            List<Vector2> uv = new List<Vector2>();
            for (int ring = 0; ring <= Rings; ring++)
            {
                for (int segment = 0; segment <= Segments; segment++) { uv.Add(new Vector2(segment / (float)Segments, ring / (float)Rings)); }
            }
            return uv.ToArray();
        }

        void Call(MonoBehaviour Script, string Name)
        {
            MethodInfo Method = Script.GetType().GetMethod(Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (Method == null) { return; }
            try { Method.Invoke(Script, null); }
            catch (TargetInvocationException E)
            {
                Errors.Add(E.InnerException);
                Console.Error.WriteLine(E.InnerException);
            }
        }

        public void Start()
        {
            foreach (MonoBehaviour Script in Scripts) { Call(Script, "Start"); }
        }

        public void Press(KeyCode Key) { Pending = Key; }

        void OnGUI(Event Event)
        {
            Event.current = Event;
            foreach (MonoBehaviour Script in Scripts) { Call(Script, "OnGUI"); }
        }

        public void Frame()
        {
            foreach (MonoBehaviour Script in Scripts) { Call(Script, "Update"); }
            OnGUI(new Event { type = EventType.Layout });
            if (Pending != KeyCode.None)
            {
                OnGUI(new Event { type = EventType.KeyUp, keyCode = Pending });
                Pending = KeyCode.None;
            }
            GUI.Drawn.Clear();
            OnGUI(new Event { type = EventType.Repaint });
        }

        /// <summary>The visible texts drawn in the last Repaint inside the screen, top to bottom.</summary>
        public List<GUI.Item> Texts()
        {
            return GUI.Drawn.Where(Item => !string.IsNullOrEmpty(Item.text) && Item.color.a > 0 && Item.rect.x < UnityEngine.Screen.width && Item.rect.y < UnityEngine.Screen.height && Item.rect.xMax > 0 && Item.rect.yMax > 0)
                .OrderBy(Item => Math.Round(Item.rect.y)).ThenBy(Item => Item.rect.x).ToList();
        }

        public string Screen()
        {
            return string.Join("\n", Texts().Select(Item => string.Format("  ({0,4},{1,4}) #{2:X2}{3:X2}{4:X2}  {5}", Math.Round(Item.rect.x), Math.Round(Item.rect.y),
                (int)Math.Round(Item.color.r * 255), (int)Math.Round(Item.color.g * 255), (int)Math.Round(Item.color.b * 255), Item.text.Replace("\n", " "))));
        }
    }
}
