/*
 * A full-screen prompt with a title strip, a scrollable content panel and an OK button, plus an
 * optional cancel button, centred over a translucent backdrop. Each instance adds itself to the
 * static MessageBoxs list while it is built. It leaves that list through Close or when Repaint
 * sees the GDI.OnlyESC flag. The vertical layout waits for the first Repaint, after the content
 * label has been drawn once, so the panel can be sized from Content's height.
 */
using Framework;
using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// 提示框，替代Window的所有特性
    /// </summary>
    class MessageBox : ControlContainer
    {
        public Label Title, ButtonOK, ButtonCanel, Content;
        Panel Panel;
        bool init = true;

        /// <summary>
        /// Shared registry of open boxes. Boxes are appended, so index 0 is the oldest box still
        /// open.
        /// </summary>
        public static List<ControlContainer> MessageBoxs = new List<ControlContainer>();

        public MessageBox()
        {
            InitControls();
        }

        public MessageBox(string content)
        {
            InitControls();
            Content.Text = content;
        }

        public MessageBox(bool ShowCanel)
        {
            InitControls();
            if (ShowCanel)
            {
                // The cancel button copies OK's height, look and click handler, so clicking it
                // also closes the box. A later change to ButtonOK.OnClick is not carried over to
                // it.
                ButtonCanel = new Label();
                AddChild(ButtonCanel);
                ButtonCanel.Text = "取消";
                ButtonCanel.Rect.height = ButtonOK.Rect.height;
                ButtonCanel.BackgroundImage = ButtonOK.BackgroundImage;
                ButtonCanel.TextAnchor = ButtonOK.TextAnchor;
                ButtonCanel.OnClick = ButtonOK.OnClick;
            }
        }

        void InitControls()
        {
            Rect.width = PaintRect.width = GDI.width;
            Rect.height = PaintRect.height = GDI.height;
            // Parks the box one screen width to the right until Init moves it to 0 on the first
            // Repaint.
            Rect.x = Rect.width;

            Title = new Label();
            Title.Text = "提示";
            Title.FontSize = Global.TitleFontSize;
            Title.Rect.height = GDI.GUIWidthScale * 100;
            Title.ForeColor = Global.TitleForeColor;
            Title.BackgroundImage = Global.TitleBackT2d;
            Title.TextAnchor = TextAnchor.MiddleCenter;

            Content = new Label();
            Content.AutoSize = true;
            Content.WordWarp = true;
            Content.Rect.x = Content.GUIFontSize;
            // Top and bottom padding inside the panel. Init adds it twice to Content's height, so
            // the text sits centred vertically.
            Content.Rect.y = (Title.Rect.height - Label.DefaultHeight) / 2;

            Panel = new Panel();
            Panel.AddChild(Content);
            Panel.ScrollBarY = true;
            // Placeholder height, replaced by Init once Content's height is known.
            Panel.Rect.height = 1;
            Panel.BackgroundImage = Global.WindowColorT2D;

            ButtonOK = new Label();
            ButtonOK.Text = "确定";
            ButtonOK.BackgroundImage = Global.White;
            ButtonOK.Rect.height = GDI.GUIWidthScale * 108;
            ButtonOK.TextAnchor = TextAnchor.MiddleCenter;
            ButtonOK.OnClick = () =>
            {
                Close();
            };

            // Title, panel and button share two thirds of the box width and are centred: a
            // 1080-wide box gives each of them a width of 720 at x = 180.
            Title.Rect.width = Panel.Rect.width = ButtonOK.Rect.width = Rect.width * 2 / 3;
            Title.Rect.x = Panel.Rect.x = ButtonOK.Rect.x = (Rect.width - Title.Rect.width) / 2;
            Content.Rect.width = Panel.Rect.width - Content.Rect.x * 2;


            AddChild(Title);
            AddChild(Panel);
            AddChild(ButtonOK);

            // Every constructor runs this, so each box is listed as soon as it exists.
            MessageBoxs.Add(this);
        }

        public void Close()
        {
            MessageBoxs.Remove(this);
        }

        /// <summary>
        /// Runs once from the first Repaint: it brings the box on screen, applies the dark
        /// backdrop, centres the panel vertically and places the title directly above it and the
        /// button directly below.
        /// </summary>
        void Init()
        {
            Rect.x = 0;
            BackgroundImage = Global.BlackAlphaT2d;
            Panel.Rect.height = Content.Rect.height + Content.Rect.y * 2;
            Panel.Rect.y = (Rect.height - Panel.Rect.height) / 2;
            Title.Rect.y = Panel.Rect.y - Title.Rect.height;
            ButtonOK.Rect.y = Panel.Rect.y + Panel.Rect.height;
            if (ButtonCanel != null)
            {
                ButtonCanel.Rect.y = ButtonOK.Rect.y;
                // With a cancel button, OK shrinks to half the panel width and cancel takes the
                // right half. A 720-wide panel at x = 180 puts OK at 180 and cancel at 540, each
                // 360 wide.
                ButtonCanel.Rect.width = ButtonOK.Rect.width = Panel.Rect.width / 2;
                ButtonCanel.Rect.x = ButtonOK.Rect.x + ButtonOK.Rect.width;
            }
        }

        public override void Repaint()
        {
            base.Repaint();
            // Init runs after base.Repaint so the layout uses Content's size as it stands after
            // the first draw.
            if (init)
            {
                init = false;
                Init();
            }

            // The flag is cleared here, so one Esc press removes only the box whose Repaint sees
            // it first.
            if (GDI.OnlyESC)
            {
                GDI.OnlyESC = false;
                MessageBoxs.Remove(this);
            }
        }
    }
}
