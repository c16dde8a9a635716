/*
 * Holds the app's shared settings and startup work. Static fields give scaled sizes, font sizes,
 * colours with matching textures, server URLs and folder paths that other classes read; Init
 * writes the FrameworkTv theme and the quit prompt, and the constructor then builds the circle
 * textures, creates the cache and data folders, sets up UserBox from the saved uid and opens Home.
 * Init should run before the constructor, since the border circle uses the theme colour and line
 * width Init sets. Repaint paints the window background and resets Unity's GUI skin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FrameworkTv;
using UnityEngine;

using Framework;
using SelvaZo.Pages;
using SelvaZo.Controls;
using Global = Framework.Global;

namespace SelvaZo
{
    class Conf : Window
    {
        /// <summary>
        /// Sizes are design pixels times GDI.GUIWidthScale, rounded: at a scale of 0.5 the title
        /// bar is 68. The footer copies this value, which works because static fields initialise in
        /// textual order; placed above it, the footer would read 0.
        /// </summary>
        public static float PageTitleBarHeight = Mathf.Round(GDI.GUIWidthScale * 136);
        public static float PageFootBarHeight = Conf.PageTitleBarHeight;
        public static Texture2D CircleWhite;
        public static Texture2D CircleBorder;
        /// <summary>
        /// Nine pieces cut from CircleWhite by the constructor, numbered row by row from the
        /// top-left; null until a Conf is built.
        /// </summary>
        public static Texture2D[] CircleWhite_Split;

        public static UserBox UserBox;

        public static Color ActiveColor = new Color(0f, 0.8f, 1f);

        public static byte FontSize22 = 22;
        public static byte FontSize24 = 24;
        public static byte FontSize28 = 28;
        public static byte FontSize34 = 34;
        public static byte FontSize42 = 42;
        public static byte FontSize48 = 48;

        public static Color Gray2 = new Color(0.2f, 0.2f, 0.2f);
        /// <summary>
        /// Each texture is built from the colour field just above it, so a colour must stay
        /// declared before its texture.
        /// </summary>
        public static Texture2D Gray2T2d = Global.GetSingleColorTexture(Gray2);
        public static Color Gray3 = new Color(0.3f, 0.3f, 0.3f);
        public static Texture2D Gray3T2d = Global.GetSingleColorTexture(Gray3);
        public static Color Gray4 = new Color(0.4f, 0.4f, 0.4f);
        public static Texture2D Gray4T2d = Global.GetSingleColorTexture(Gray4);
        public static Color Gray6 = new Color(0.6f, 0.6f, 0.6f);
        public static Texture2D Gray6T2d = Global.GetSingleColorTexture(Gray6);
        public static Color Gray8 = new Color(0.8f, 0.8f, 0.8f);
        public static Texture2D Gray8T2d = Global.GetSingleColorTexture(Gray8);

        public static Color Red00 = new Color(0.84f, 0.07843f, 0.1f);
        public static Texture2D Red00T2d = Global.GetSingleColorTexture(Red00);
        public static Color Red01 = new Color(0.93333f, 0.22353f, 0.22353f);
        public static Texture2D Red01T2d = Global.GetSingleColorTexture(Red01);
        public static Color Red02 = new Color(0.917647f, 0.372549f, 0.388f);
        public static Texture2D Red02T2d = Global.GetSingleColorTexture(Red02);

        public static Color Blue00 = new Color(0.156863f, 0.839216f, 0.9843f);
        public static Texture2D Blue00T2d = Global.GetSingleColorTexture(Blue00);
        public static Color Blue01 = new Color(0.549f, 0.67843f, 0.866667f);
        public static Texture2D Blue01T2d = Global.GetSingleColorTexture(Blue01);
        public static Color Blue02 = new Color(0.89f, 0.9f, 0.91f);
        public static Texture2D Blue02T2d = Global.GetSingleColorTexture(Blue02);

        /// <summary>
        /// Set by the constructor, each ending in '/', so names such as "imgs/" can be appended
        /// directly.
        /// </summary>
        public static string CachePath, DataPath;
        public static Dictionary<string, string> TablesData, TablesCache;

        public static int Port = 8000;
        public static string DoMain = "api.taiji.example";
        public static string HttpUrl = "http://" + DoMain + '/';
        public static string ProjectUrl =  HttpUrl ;

        /// <summary>
        /// No trailing slash here: DownLoadImage appends the image name as given, so that name
        /// supplies its own leading '/'.
        /// </summary>
        public static string HttpUrl4Img = "http://img.taiji.example";
        public static string HttpUrl4Vdo = "http://video.taiji.example/";

        public static string Ver = "1";

        /// <summary>
        /// Both start at zero; Repaint assigns these same two objects to several skin styles, so
        /// the styles share them.
        /// </summary>
        private RectOffset InitRectOffset = new RectOffset();
        private Vector2 InitVector2;


        public static void Init()
        {
            FrameworkTv.Global.TitleBackColor = new Color(0.18f, 0.2f, 0.22f);
            FrameworkTv.Global.TitleBackT2d = Global.GetSingleColorTexture(FrameworkTv.Global.TitleBackColor);
            FrameworkTv.Global.TitleForeColor = Color.white;
            FrameworkTv.Global.WindowColor = Color.white;
            FrameworkTv.Global.WindowColorT2D = Global.GetSingleColorTexture(FrameworkTv.Global.WindowColor);
            FrameworkTv.Global.Disable = Conf.Gray8;
            FrameworkTv.Global.DisableT2d = Global.GetSingleColorTexture(FrameworkTv.Global.Disable);
            FrameworkTv.Global.NoteColor = Conf.Gray4;
            FrameworkTv.Global.NoteColorT2d = Global.GetSingleColorTexture(FrameworkTv.Global.NoteColor);
            FrameworkTv.Global.BlackAlpha = new Color(0f, 0f, 0f, 0.83f);
            FrameworkTv.Global.BlackAlphaT2d = Global.GetSingleColorTexture(FrameworkTv.Global.BlackAlpha);
            FrameworkTv.Global.WriteAlpha = new Color(1f, 1f, 1f, 0.83f);
            FrameworkTv.Global.WriteAlphaT2d = Global.GetSingleColorTexture(FrameworkTv.Global.WriteAlpha);
            FrameworkTv.Global.ForeColor = Conf.Gray3;
            FrameworkTv.Global.FontSize = 32;
            FrameworkTv.Global.TitleFontSize = 54;
            FrameworkTv.Global.LineSizeF = GDI.GUIWidthScale * 2;
            // Whole-pixel line width for texture borders; Mathf.Round rounds halves to even, so a
            // scale of 0.75 gives 1.5 and then 2.
            FrameworkTv.Global.LineSizeB = (byte)Mathf.Round(FrameworkTv.Global.LineSizeF);
            FrameworkTv.TextBox.Passwd = '●';

            Color OldTextColor = Color.white;
            Boolean B = false;
            Label SelectedLabel = null;
            // The captured locals make a two-step toggle: the first call stores the control, which
            // must be a Label or the cast throws, and its colour, then turns it green; the next
            // call restores that stored label whatever control it gets, and so on alternately.
            FrameworkTv.Global.SelectedControlAction = (SelectedControl) => { if (B) { B = false; SelectedLabel.ForeColor = OldTextColor; } else { B = true; SelectedLabel = (Label)SelectedControl; OldTextColor = SelectedLabel.ForeColor; SelectedLabel.ForeColor = new Color(0, 0.6f, 0.2f); } };

            GDI.Action4BeforeQuit = () =>
            {
                MessageBox MB = new MessageBox(true);
                MB.Content.Text = "是否要退出应用？";
                MB.ButtonOK.Text = "退出";
                MB.ButtonOK.OnClick = () =>
                {
                    // Every socket in UserBox.Sockets is closed before Application.Quit so open
                    // connections are shut when the app exits.
                    for (int i = 0; i < UserBox.Sockets.Count; i++) { UserBox.Sockets[i].Close(); }
                    Application.Quit();
                    MB.Close();
                };
            };
        }


        public Conf()
        {
            this.Enter = false;

            // A white square of 20 scaled pixels per side, passed to Fillet with half that side as
            // its radius; at scale 1 this is 20×20 with radius 10.
            Conf.CircleWhite = Global.Fillet(Global.Color2Texture2D(Color.white, (ushort)Mathf.Round(GDI.GUIWidthScale * 20), (ushort)Mathf.Round(GDI.GUIWidthScale * 20)), (ushort)Mathf.Round(GDI.GUIWidthScale * 10), null);
            // Fill alpha is 0, so only the border in TitleBackColor and LineSizeB shows; both come
            // from Init.
            Conf.CircleBorder = Global.Fillet(Global.Color2Texture2D(new Color(0.2f, 0.76f, 0.33f, 0), (ushort)Mathf.Round(GDI.GUIWidthScale * 20), (ushort)Mathf.Round(GDI.GUIWidthScale * 20)), (ushort)Mathf.Round(GDI.GUIWidthScale * 10), new Global.Border(FrameworkTv.Global.TitleBackColor, FrameworkTv.Global.LineSizeB));

            // Nine-slice cut with w and h half of CircleWhite's size. GetPixels counts y from the
            // bottom, so y = h is the top half: 0, 2, 6 and 8 are the top-left, top-right,
            // bottom-left and bottom-right corners, 1 and 7 one-pixel columns at x = w above and
            // below the centre, 3 and 5 one-pixel rows at y = h, and 4 the pixel at (w, h).
            Conf.CircleWhite_Split = new Texture2D[9];
            int w = Conf.CircleWhite.width / 2;
            int h = Conf.CircleWhite.height / 2;
            Conf.CircleWhite_Split[0] = new Texture2D(w, h);
            Conf.CircleWhite_Split[2] = new Texture2D(w, h);
            Conf.CircleWhite_Split[6] = new Texture2D(w, h);
            Conf.CircleWhite_Split[8] = new Texture2D(w, h);
            Conf.CircleWhite_Split[1] = new Texture2D(1, h);
            Conf.CircleWhite_Split[7] = new Texture2D(1, h);
            Conf.CircleWhite_Split[3] = new Texture2D(w, 1);
            Conf.CircleWhite_Split[5] = new Texture2D(w, 1);
            Conf.CircleWhite_Split[4] = new Texture2D(1, 1);
            Conf.CircleWhite_Split[0].SetPixels(Conf.CircleWhite.GetPixels(0, h, w, h));
            Conf.CircleWhite_Split[2].SetPixels(Conf.CircleWhite.GetPixels(w, h, w, h));
            Conf.CircleWhite_Split[6].SetPixels(Conf.CircleWhite.GetPixels(0, 0, w, h));
            Conf.CircleWhite_Split[8].SetPixels(Conf.CircleWhite.GetPixels(w, 0, w, h));
            Conf.CircleWhite_Split[1].SetPixels(Conf.CircleWhite.GetPixels(w, h, 1, h));
            Conf.CircleWhite_Split[7].SetPixels(Conf.CircleWhite.GetPixels(w, 0, 1, h));
            Conf.CircleWhite_Split[3].SetPixels(Conf.CircleWhite.GetPixels(0, h, w, 1));
            Conf.CircleWhite_Split[5].SetPixels(Conf.CircleWhite.GetPixels(w, h, w, 1));
            Conf.CircleWhite_Split[4].SetPixels(Conf.CircleWhite.GetPixels(w, h, 1, 1));
            // SetPixels changes only the CPU copy; Apply uploads it so the pieces draw with the
            // copied pixels.
            Conf.CircleWhite_Split[0].Apply(); Conf.CircleWhite_Split[1].Apply(); Conf.CircleWhite_Split[2].Apply(); Conf.CircleWhite_Split[3].Apply(); Conf.CircleWhite_Split[4].Apply(); Conf.CircleWhite_Split[5].Apply(); Conf.CircleWhite_Split[6].Apply(); Conf.CircleWhite_Split[7].Apply(); Conf.CircleWhite_Split[8].Apply(); 

            // The Unity path may lack a trailing '/', so one is added before names are appended.
            Conf.CachePath = Application.temporaryCachePath;  if (!Conf.CachePath.EndsWith("/")) { Conf.CachePath += '/'; }
            Conf.DataPath = Application.persistentDataPath;  if (!Conf.DataPath.EndsWith("/")) { Conf.DataPath += '/'; }

            if (!Directory.Exists(Conf.DataPath)) { Directory.CreateDirectory(Conf.DataPath); }
            if (!Directory.Exists(Conf.CachePath)) { Directory.CreateDirectory(Conf.CachePath); }

            foreach (string DirName in new string[] { "db" })
            {
                string DirPath = Conf.DataPath + DirName;
                if (!Directory.Exists(DirPath)) { Directory.CreateDirectory(DirPath); }
            }

            // imgs is the folder DownLoadImage caches into.
            foreach (string DirName in new string[] { "db", "imgs" })
            {
                string DirPath = Conf.CachePath + DirName;
                if (!Directory.Exists(DirPath)) { Directory.CreateDirectory(DirPath); }
            }

            Conf.TablesData = new Dictionary<string, string>();
            Conf.TablesCache = new Dictionary<string, string>();

            // Each table gets a folder under both db folders. The '/' is added only after the
            // directory check, so Directory gets the path without it; names in the list must be
            // unique or Dictionary.Add throws.
            foreach (string TableName in new string[] { "users" })
            {
                Conf.TablesData.Add(TableName, Conf.DataPath + "db/" + TableName);
                if (!Directory.Exists(Conf.TablesData[TableName])) { Directory.CreateDirectory(Conf.TablesData[TableName]); }
                Conf.TablesData[TableName] += '/';
            }
            foreach (string TableName in new string[] { "users" })
            {
                Conf.TablesCache.Add(TableName, Conf.CachePath + "db/" + TableName);
                if (!Directory.Exists(Conf.TablesCache[TableName])) { Directory.CreateDirectory(Conf.TablesCache[TableName]); }
                Conf.TablesCache[TableName] += '/';
            }


            // PlayerPrefs.GetString returns an empty string when no uid has been saved.
            Conf.UserBox = new UserBox(PlayerPrefs.GetString("uid"));
            Conf.UserBox.BackgroundImage = Conf.Red02T2d;
            Conf.UserBox.Rect.width = GDI.GUIWidthScale * 378;
            Conf.UserBox.Rect.height = GDI.GUIWidthScale * 624;

            // Home is created last, after the folders, tables and UserBox exist.
            new Home();

            this.Close = true;
        }

        /// <summary>
        /// Runs on every repaint: fills the window rect with WindowColorT2D, clears the skin
        /// backgrounds of text areas, text fields and buttons, and zeroes padding, margin and
        /// content offset for text areas, text fields, labels and toggles.
        /// </summary>
        public override void Repaint()
        {
            Graphics.DrawTexture(this.Rect, FrameworkTv.Global.WindowColorT2D);

            GUI.skin.textArea.focused.background = null;
            GUI.skin.textArea.hover.background = null;
            GUI.skin.textArea.normal.background = null;
            GUI.skin.textField.focused.background = null;
            GUI.skin.textField.hover.background = null;
            GUI.skin.textField.normal.background = null;
            GUI.skin.button.active.background = null;
            GUI.skin.button.hover.background = null;
            GUI.skin.button.normal.background = null;

            GUI.skin.textArea.padding = InitRectOffset;
            GUI.skin.textField.padding = InitRectOffset;
            GUI.skin.label.padding = InitRectOffset;
            GUI.skin.toggle.padding = InitRectOffset;
            //toggle按键

            GUI.skin.textArea.margin = InitRectOffset;
            GUI.skin.textField.margin = InitRectOffset;
            GUI.skin.label.margin = InitRectOffset;
            GUI.skin.toggle.margin = InitRectOffset;

            GUI.skin.textArea.contentOffset = InitVector2;
            GUI.skin.textField.contentOffset = InitVector2;
            GUI.skin.label.contentOffset = InitVector2;
            GUI.skin.toggle.contentOffset = InitVector2;
        }
    }
}
