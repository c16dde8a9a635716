/*
 * Builds a fixed-size panel that describes one course entry from a JSON object. It shows a centred
 * title, a wrapped description, a participant count, the duration, a suitability line and a
 * difficulty row of star images. The cover image is downloaded into the panel background as the
 * last step. One static start label is created once, and each new box replaces its click handler.
 * That handler records the course on the server when a user id is present and then opens the video
 * window for the box's data. Difficulty rows are cached per level, and the same container is added
 * to every box with that level.
 */
using System;
using System.Collections.Generic;
using Network;
using Framework;
using FrameworkTv;
using SelvaZo;
using UnityEngine;
using System.Collections.Specialized;
using LitJson;

namespace SelvaZo.Pages
{
    class CttBox : Panel
    {
        /// <summary>
        /// Star textures for the difficulty row: X1 fills the first level positions and X0 fills
        /// the rest, up to five.
        /// </summary>
        public static Texture2D X0 = Resources.Load("X00") as Texture2D;
        public static Texture2D X1 = Resources.Load("X11") as Texture2D;
        public static Label start;
        /// <summary>
        /// Difficulty rows keyed by level. The first box with a given level builds the row and
        /// positions it against that box's label, and every later box with the same level reuses
        /// it.
        /// </summary>
        public static Dictionary<byte, Container> Levels = new Dictionary<byte, Container>();
        /// <summary>
        /// Hides the base DefSize. Both sides scale with GUIWidthScale, so the 1530 by 680 layout
        /// keeps its proportions on any screen width.
        /// </summary>
        public static new Vector2 DefSize = new Vector2(GDI.GUIWidthScale * 1530, GDI.GUIWidthScale * 680);
        public CttBox(JsonData JSonData)
        {
            Rect.size = DefSize;
            // One-pixel placeholder that API.DownLoadImage fills with the cover in the
            // constructor's last step.
            BackgroundImage = new Texture2D(1, 1);

            Label Label = new Label();
            AddChild(Label);
            Label.ForeColor = Color.white;
            Label.TextAnchor = TextAnchor.UpperCenter;
            Label.FontSize = Conf.FontSize42;
            Label.Rect.y = GDI.GUIWidthScale * 34;
            Label.Rect.width = Rect.width;
            // One line of text plus a little leading, taken from the rendered font size.
            Label.Rect.height = 1.15f * Label.GUIFontSize;
            Label.Text = (string)JSonData["title"];

            Label = new Label();
            AddChild(Label);
            Label.ForeColor = Color.white;
            Label.FontSize = Conf.FontSize28;
            Label.WordWarp = true;
            Label.Rect.x = GDI.GUIWidthScale * 44;
            Label.Rect.y = GDI.GUIWidthScale * 126;
            // Insets the wrapped description by 44 scaled units on both sides and lets it run down
            // to the bottom edge of the panel.
            Label.Rect.width = Rect.width - Label.Rect.x * 2;
            Label.Rect.height = Rect.height - Label.Rect.y;
            Label.Text = (string)JSonData["description"];

            Label = new Label();
            AddChild(Label);
            Label.ForeColor = Color.white;
            Label.TextAnchor = TextAnchor.UpperCenter;
            Label.FontSize = Conf.FontSize28;
            Label.Rect.y = GDI.GUIWidthScale * 328;
            Label.Rect.width = Rect.width;
            Label.Rect.height = 1.15f * Label.GUIFontSize;
            Label.Text = "已有" + JSonData["parson"] + "人参加习练";

            // The start label is static, so only the first box builds it and sets its size and
            // position. Every box has the same width, so the centring still holds for later boxes.
            if (start == null)
            {
                start = new Label();
                start.BackgroundImage = Conf.Gray4T2d;
                start.ForeColor = Color.white;
                start.TextAnchor = TextAnchor.UpperCenter;
                start.Text = "开始该组动作习练";
                start.Rect.width = start.GUIFontSize * 13;
                start.Rect.height = start.GUIFontSize * 3;
                start.Rect.x = (Rect.width - start.Rect.width) / 2;
                start.Rect.y = GDI.GUIWidthScale * 426;
            }
            // Assigned on every construction, so the shared label always acts on the JSON of the
            // most recently built box.
            start.OnClick = () =>
            {
                // An empty uid skips the server record but still opens the video window.
                if (Conf.UserBox.uid.Length > 0)
                {
                    NameValueCollection nvc = new NameValueCollection();
                    nvc.Add("uid", Conf.UserBox.uid);
                    nvc.Add("video_id", (string)JSonData["id"]);
                    nvc.Add("cate_id", (string)JSonData["cate_id"]);
                    API.UploadValues(API.add_course, nvc, null, new JsonData(), Conf.CachePath + API.add_course + "&type=" + nvc["type"] + "&p=" + nvc["p"]);
                }
                new VideosWindow(JSonData, 0);
            };

            Label = new Label();
            AddChild(Label);
            Label.ForeColor = Color.white;
            Label.FontSize = Conf.FontSize28;
            Label.Rect.x = GDI.GUIWidthScale * 44;
            Label.Rect.y = GDI.GUIWidthScale * 600;
            Label.Rect.width = Rect.width - Label.Rect.x;
            Label.Rect.height = 1.15f * Label.GUIFontSize;
            // video_total_time is divided by 60 and rounded, so "900" gives 15. float.Parse throws
            // if the value is not numeric.
            Label.Text = "时长：" + Mathf.Round(float.Parse((string)JSonData["video_total_time"]) / 60f) + "分钟";

            Label = new Label();
            AddChild(Label);
            Label.ForeColor = Color.white;
            Label.FontSize = Conf.FontSize28;
            Label.Rect.x = GDI.GUIWidthScale * 316;
            Label.Rect.y = GDI.GUIWidthScale * 600;
            Label.Rect.width = Rect.width - Label.Rect.x;
            Label.Rect.height = 1.15f * Label.GUIFontSize;
            Label.Text = "适于" + JSonData["suitable"];

            Label = new Label();
            AddChild(Label);
            Label.ForeColor = Color.white;
            Label.FontSize = Conf.FontSize28;
            Label.Rect.x = GDI.GUIWidthScale * 1200;
            Label.Rect.y = GDI.GUIWidthScale * 600;
            Label.Rect.width = Label.GUIFontSize * 2;
            Label.Rect.height = 1.15f * Label.GUIFontSize;
            Label.Text = "难度";

            // Control ends as the last star built, and that star sizes the row below. Together the
            // two loops build max(level, 5) stars, so Control is never null when the row is sized.
            Control Control = null;
            float StarSpacing = GDI.GUIWidthScale * 7;
            // byte.Parse throws on non-digits or on values outside 0 to 255.
            byte Level = byte.Parse((string)JSonData["level"]);
            if (!Levels.ContainsKey(Level))
            {
                Container Container = new Container();

                // Example for level 3, with s for GUIWidthScale: filled stars sit at x 0, 31s and
                // 62s, and empty ones at 93s and 124s. The row width is then 124s + 24s = 148s.
                for (byte Index = 0; Index < Level; Index++)
                {
                    Control = new Control();
                    Container.AddChild(Control);
                    Control.BackgroundImage = X1;
                    Control.Rect.width = GDI.GUIWidthScale * 24;
                    Control.Rect.height = GDI.GUIWidthScale * 22;
                    Control.Rect.x = (Control.Rect.width + StarSpacing) * Index;
                }

                for (byte Index = Level; Index < 5; Index++)
                {
                    Control = new Control();
                    Container.AddChild(Control);
                    Control.BackgroundImage = X0;
                    Control.Rect.width = GDI.GUIWidthScale * 24;
                    Control.Rect.height = GDI.GUIWidthScale * 22;
                    Control.Rect.x = (Control.Rect.width + StarSpacing) * Index;
                }

                Levels.Add(Level, Container);

                Container.Rect.height = Control.Rect.height;
                Container.Rect.width = Control.Rect.x + Control.Rect.width;
                // Placed 20 scaled units to the right of the difficulty label and centred on its
                // height. This position is kept for every later box that shares the row.
                Container.Rect.x = Label.Rect.x + Label.Rect.width + GDI.GUIWidthScale * 20;
                Container.Rect.y = Label.Rect.y + (Label.Rect.height - Container.Rect.height) / 2;
            }
            AddChild(Levels[Level]);

            API.DownLoadImage(BackgroundImage, (string)JSonData["cover_img"]["path"]);
        }
    }
}
