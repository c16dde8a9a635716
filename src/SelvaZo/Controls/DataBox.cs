/*
 * Lays out the text part of a course card in a fixed top-to-bottom stack: learner count, a divider
 * line, the title and the difficulty label. The divider and the difficulty label are static. The
 * first instance builds them, and each instance adds them as children. The star rows that
 * CourseBox caches in Levels sit to the right of that label.
 */
using System.Collections.Generic;
using Framework;
using FrameworkTv;
using UnityEngine;

namespace SelvaZo.Controls
{
    class DataBox : Container
    {
        public static Dictionary<byte, Container> Levels = new Dictionary<byte, Container>();

        public static Label Level;

        public Label Title;

        public Label XLCount;

        /// <summary>
        /// Empty-star texture: CourseBox uses X1 for the first level stars and X0 for the rest.
        /// </summary>
        public static Texture2D X0 = Resources.Load("X0") as Texture2D;

        public static Texture2D X1 = Resources.Load("X1") as Texture2D;

        private static Control Line;

        public DataBox()
        {
            XLCount = new Label();
            XLCount.ForeColor = Conf.Gray6;
            XLCount.FontSize = Conf.FontSize24;
            XLCount.TextAnchor = TextAnchor.MiddleCenter;
            XLCount.Rect.width = CourseBox.DefSize.x;
            XLCount.Rect.height = 54 * GDI.GUIWidthScale;
            if (Line == null)
            {
                Line = new Control();
                Line.BackgroundImage = Conf.Blue02T2d;
                Line.Rect.width = CourseBox.DefSize.x;
                Line.Rect.height = FrameworkTv.Global.LineSizeF;
                // Computed once from the first instance's count height, because the line is
                // static.
                Line.Rect.y = XLCount.Rect.height;
            }
            this.AddChild(Line);
            this.AddChild(XLCount);
            Title = new Label();
            this.AddChild(Title);
            Title.ForeColor = Conf.Gray2;
            Title.FontSize = Conf.FontSize28;
            Title.TextAnchor = TextAnchor.MiddleCenter;
            Title.Rect.width = CourseBox.DefSize.x;
            Title.Rect.height = 70 * GDI.GUIWidthScale;
            Title.Rect.y = Line.Rect.y + Line.Rect.height;
            if (Level == null)
            {
                Level = new Label();
                Level.ForeColor = Conf.Gray4;
                Level.FontSize = Conf.FontSize22;
                Level.Text = "难度";
                Level.Rect.x = 82 * GDI.GUIWidthScale;
                Level.Rect.y = Title.Rect.y + Title.Rect.height;
                // The width is one font size per character, so the two-character label is two font
                // sizes wide.
                Level.Rect.width = Level.GUIFontSize * Level.Text.Length;
                Level.Rect.height = 1.15f * Level.GUIFontSize;
            }
            this.AddChild(Level);
        }
    }
}
