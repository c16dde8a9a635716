/*
 * A modal dialog with a text area and either an OK button or OK and Cancel; both buttons close it
 * by removing it from MessageBoxs. InitControls builds the controls and sizes them horizontally.
 * The vertical layout waits for the first Repaint, where Init uses the auto-sized content height
 * to centre the box and place the frame. Each Repaint draws a dark backdrop, a nine-piece white
 * frame from Conf.CircleWhite_Split and then the children; Escape also closes the dialog.
 */
using Framework;
using FrameworkTv;
using UnityEngine;

namespace SelvaZo
{
    class MessageBox : FrameworkTv.MessageBox
    {
        #region 字段

        public Label ButtonOK;
        public Label ButtonCanel;
        public Label Content;

        private Container Container;

        public Control Line1;
        public Control Line2;

        /// <summary>
        /// One rect per frame texture; Init writes indices 0 to 8, so the split must hold at least
        /// nine.
        /// </summary>
        public Rect[] Rects = new Rect[Conf.CircleWhite_Split.Length];

        private bool init = true;
        byte b;
        #endregion

        #region 构造函数
        public MessageBox() { InitControls(false); }
        public MessageBox(string content)
        {
            InitControls(false);
            Content.Text = content;
        }
        /// <summary>
        /// Builds the two-button form.
        /// </summary>
        public MessageBox(bool ShowCanel) { InitControls(true); }
        #endregion

        private void InitControls(bool ShowCanel)
        {

            // Starts one width off to the right; Init moves it to 0 after the first paint has
            // sized the content.
            Rect.x = Rect.width;
            Content = new Label()
            {
                AutoSize = true,
                WordWarp = true,
            };
            Content.Rect.x = Content.GUIFontSize;
            Content.Rect.y = Content.GUIFontSize * 2;
            Container = new Container();
            Container.AddChild(Content);
            Container.Rect.height = 1;


            ButtonOK = new Label();
            ButtonOK.Text = "确定";
            ButtonOK.Rect.height = 108 * GDI.GUIWidthScale;
            ButtonOK.TextAnchor= TextAnchor.MiddleCenter;
            ButtonOK.OnClick = () =>
            {
                this.Close();
            };

            // The text area is a third of the dialog wide and centred, with the text inset one
            // font size from each side.
            Container.Rect.width = Rect.width / 3;
            Content.Rect.width = Container.Rect.width - Content.Rect.x * 2;
            Container.Rect.x = (Rect.width - Container.Rect.width) / 2;

            SelectContainers[0] = new SelectsContainer()
            {
                Rect = new Rect(Container.Rect.x, 0, Container.Rect.width, ButtonOK.Rect.height),
                SelectedControlAction = FrameworkTv.Global.SelectedControlAction,
            };
            SelectContainers[0].AddChild(ButtonOK);
            Line1 = new Control();
            Line1.BackgroundImage = Conf.Gray8T2d;
            Line1.Rect.height = FrameworkTv.Global.LineSizeF;
            if (ShowCanel)
            {
                ButtonCanel = new Label();
                SelectContainers[0].AddChild(ButtonCanel);
                ButtonCanel.Text = "取消";
                ButtonCanel.Rect.height = ButtonOK.Rect.height;
                ButtonCanel.TextAnchor = ButtonOK.TextAnchor;
                ButtonCanel.OnClick = ButtonOK.OnClick;
                // With Cancel, each button takes half of the button strip and Cancel shares the
                // close action of OK; Index 1 matches Cancel, the second child added.
                ButtonCanel.Rect.width = ButtonOK.Rect.width = SelectContainers[0].Rect.width / 2;
                ButtonCanel.Rect.x = ButtonOK.Rect.x + ButtonOK.Rect.width;
                SelectContainers[0].Index = 1;

                Line2 = new Control();
                this.AddChild(Line2);
                Line2.BackgroundImage = Line1.BackgroundImage;
                // Vertical divider at the left edge of Cancel, in dialog coordinates.
                Line2.Rect.x = SelectContainers[0].Rect.x + ButtonCanel.Rect.x;
                Line2.Rect.width = FrameworkTv.Global.LineSizeF;
                Line2.Rect.height = SelectContainers[0].Rect.height;
            }
            else
            {
                ButtonOK.Rect.width = SelectContainers[0].Rect.width;
            }
            this.AddChild(SelectContainers[0]);
            this.AddChild(Container);
            this.AddChild(Line1);
        }
        public void Close()
        {
            MessageBoxs.Remove(this);
        }
        private void Init()
        {
            Rect.x = 0f;
            // The top and bottom margins both equal the content's y offset of two font sizes, so
            // the box wraps the text evenly and is centred with the button strip directly under
            // it.
            Container.Rect.height = Content.Rect.height + Content.Rect.y * 2;
            Container.Rect.y = (Rect.height - Container.Rect.height) / 2;
            SelectContainers[0].Rect.y = Container.Rect.y + Container.Rect.height;

            Line1.Rect.x = SelectContainers[0].Rect.x;
            Line1.Rect.y = SelectContainers[0].Rect.y;
            Line1.Rect.width = SelectContainers[0].Rect.width;

            if (Line2 != null)
            {
                Line2.Rect.y = Line1.Rect.y;
            }
            // Rects is a 3×3 grid in row order: the corners and outer strips are 10 wide or high,
            // and the middle column and row stretch. At scale 1 with a 600×200 box and a 108-high
            // button strip, the columns are 10, 580 and 10 and the rows 10, 288 and 10, covering
            // 600×308.
            Rects[0].width = Rects[6].width = Rects[5].width = Rects[3].width = Rects[2].width = Rects[8].width = 10 * GDI.GUIWidthScale;
            Rects[1].width = Rects[4].width = Rects[7].width = Container.Rect.width - Rects[0].width * 2;

            Rects[0].height = Rects[1].height = Rects[2].height = Rects[6].height = Rects[7].height = Rects[8].height = 10 * GDI.GUIWidthScale;
            Rects[3].height = Rects[4].height = Rects[5].height = Container.Rect.height + ButtonOK.Rect.height - Rects[0].height * 2;

            Rects[0].x = Rects[3].x = Rects[6].x = Container.Rect.x;
            Rects[1].x = Rects[4].x = Rects[7].x = Rects[0].x + Rects[0].width;
            Rects[2].x = Rects[5].x = Rects[8].x = Rects[1].x + Rects[1].width;

            Rects[0].y = Rects[1].y = Rects[2].y = Container.Rect.y;
            Rects[3].y = Rects[4].y = Rects[5].y = Rects[0].y + Rects[0].height;
            Rects[6].y = Rects[7].y = Rects[8].y = Rects[3].y + Rects[3].height;

        }
        public override void Repaint()
        {
            GUI.DrawTexture(Rect, FrameworkTv.Global.BlackAlphaT2d);
            for (b = 0; b < Rects.Length; b++)
            {
                GUI.DrawTexture(Rects[b], Conf.CircleWhite_Split[b]);
            }
            base.Repaint();
            // Init runs after base.Repaint so the content has been auto-sized once.
            if (init)
            {
                init = false;
                Init();
            }
            if (GDI.KeyCode == KeyCode.Escape)
            {
                // The key is cleared so nothing else handles the same Escape.
                GDI.KeyCode = KeyCode.None;
                MessageBoxs.Remove(this);
            }
        }
    }
}
