/*
 * Hosts the main window: a white header with a logo, the user's face and a row of three tab
 * labels, with one content panel below that is swapped when the selected tab changes. Repaint
 * drives everything. It feeds queued cover images to a single HttpClient one at a time. It then
 * copies the tab container's Index into the Index property, whose setter replaces Controls[0] with
 * Home1, Home2 or Home3 and clears the image queue. Each of the tab row's two actions flips a flag
 * on every call, so calls pair up: the first sets up a scaled highlight or red text and the second
 * undoes it. Content panels reach back into this window for Labels, SelectContainers, LoadImgs and
 * the JSonData fields.
 */
using System;
using System.Collections.Generic;
using Network;
using Framework;
using FrameworkTv;
using SelvaZo;
using SelvaZo.Controls;
using UnityEngine;
using LitJson;

namespace SelvaZo.Pages
{
    class Home : Window
    {
        /// <summary>
        /// Single-colour background given to whichever content panel is in Controls[0].
        /// </summary>
        public static Texture2D Cttbg = Framework.Global.GetSingleColorTexture(new Color(0.77255f, 0.812f, 0.843f));


        public static Control Header;
        public static Control Logo;
        public static Control Face;
        public Label[] Labels;

        /// <summary>
        /// Response buffers for the content panels. Home1 sends its first course request into
        /// JSonData0.
        /// </summary>
        public JsonData JSonData0 = new JsonData(), JSonData1 = new JsonData(), JSonData2 = new JsonData();

        Network.HttpClient HttpClient = new Network.HttpClient();
        /// <summary>
        /// Queue of placeholder textures and their URLs. Content panels append to it, and Repaint
        /// downloads the head item.
        /// </summary>
        public List<T2dFromUrl> LoadImgs = new List<T2dFromUrl>();
        /// <summary>
        /// The item currently being downloaded. Repaint compares it with the queue head so the same
        /// item is not requested twice.
        /// </summary>
        T2dFromUrl BusyT2dFromUrl;
        void ChgFree(T2dFromUrl Done)
        {
            // Removes the finished item, which a tab switch may already have cleared.
            LoadImgs.Remove(Done);
        }
        public override void Repaint()
        {
            Graphics.DrawTexture(Rect, FrameworkTv.Global.WindowColorT2D);
            // A new download starts only when the head item changes and the client is free, so
            // each queued image is requested once, in order, through one HttpClient.
            if (LoadImgs.Count > 0 && BusyT2dFromUrl != LoadImgs[0] && !HttpClient.IsBusy)
            {
                // Done is a separate local, so each callback removes the item it started even
                // after BusyT2dFromUrl has moved on.
                T2dFromUrl Done = BusyT2dFromUrl = LoadImgs[0];
                API.DownLoadImage
                    (
                        BusyT2dFromUrl.Image,
                            BusyT2dFromUrl.url,
                        // A failed download is removed as well, so the images after it still load.
                        API.OnError(() => ChgFree(Done)),
                        () => ChgFree(Done),
                        HttpClient
                    );
            }
            // Runs before base.Repaint, so a newly chosen tab swaps the panel before the children
            // are drawn. The setter ignores an unchanged value.
            Index = (byte)SelectContainers[0].Index;
            base.Repaint();
        }

        /// <summary>
        /// Starts at 0 to match the Home1 the constructor adds, so the first repaint does not
        /// rebuild it.
        /// </summary>
        byte index;
        public byte Index
        {
            get
            {
                return index;
            }
            set
            {
                if (index == value)
                    return;

                index = value;
                // Values other than 0 to 2 keep the current panel, but the layout and clearing
                // below still run.
                switch (index)
                {
                    case 0:
                        Controls[0] = new Home1(this);
                        break;
                    case 1:
                        Controls[0] = new Home2(this);
                        break;
                    case 2:
                        Controls[0] = new Home3(this);
                        break;
                }
                // The new panel goes straight into Controls[0] rather than through AddChild.
                // Parent is therefore set by hand, and the panel keeps its slot below the header.
                Controls[0].Parent = this;
                Controls[0].BackgroundImage = Cttbg;
                Controls[0].Rect.width = Rect.width;
                Controls[0].Rect.y = Header.Rect.height;
                Controls[0].Rect.height = Rect.height - Controls[0].Rect.y;

                // Drops the previous panel's pending downloads. A later ChgFree for an item
                // already in flight then removes nothing.
                LoadImgs.Clear();
                GDI.ClearMemory();
            }
        }
        public Home()
        {
            #region Header
            Header = new Control();
            Header.BackgroundImage = FrameworkTv.Global.White;
            Header.Rect.width = Rect.width;
            Header.Rect.height = GDI.GUIWidthScale * 220;

            Logo = new Control();
            Logo.BackgroundImage = Resources.Load("logo@3x") as Texture2D;
            Logo.Rect.width = GDI.GUIWidthScale * 122;
            Logo.Rect.height = GDI.GUIWidthScale * 110;
            Logo.Rect.x = GDI.GUIWidthScale * 184;
            Logo.Rect.y = (Header.Rect.height - Logo.Rect.height) / 2;

            Face = new Control();
            // With a head_img URL, the face waits for the download. The callback scales it to 128
            // by 128, round-trips it through PNG and passes 64, half that side, to Fillet. Without
            // one, the stored FacePic is shown as it is.
            if (Conf.UserBox.JSonData.ContainsKey("head_img"))
            {
                API.DownLoadImage
                    (
                        Conf.UserBox.FacePic,
                        (string)Conf.UserBox.JSonData["head_img"],
                        null,
                        () =>
                        {
                            Face.BackgroundImage = Framework.Global.ScaleTexture2D(Conf.UserBox.FacePic, 128, 128);
                            Face.BackgroundImage.LoadImage(Face.BackgroundImage.EncodeToPNG());
                            Framework.Global.Fillet(ref Face.BackgroundImage, 64);
                        }
                    );
            }
            else
            {
                Face.BackgroundImage = Conf.UserBox.FacePic;
            }
            Face.Rect.width = GDI.GUIWidthScale * 104;
            Face.Rect.height = Face.Rect.width;
            Face.Rect.x = Rect.width - GDI.GUIWidthScale * 200 - Face.Rect.width;
            Face.Rect.y = (Header.Rect.height - Face.Rect.height) / 2;

            Conf.UserBox.Rect.x = Logo.Rect.x + Logo.Rect.height;
            #endregion

            #region SelectsContainer
            // Section titles for the content panels. Home1 adds Labels[0] as its first child, so
            // these labels must exist before Home1 is constructed.
            Labels = new Label[2];
            for (byte Index = 0; Index < Labels.Length; Index++)
            {
                Labels[Index] = new Label();
                Labels[Index].FontSize = Conf.FontSize42;
                Labels[Index].Rect.x = GDI.GUIWidthScale * 120;
                Labels[Index].Rect.width = Labels[Index].GUIFontSize * 4;
                Labels[Index].Rect.height = GDI.GUIWidthScale * 164;
                Labels[Index].TextAnchor = TextAnchor.MiddleLeft;
            }
            Labels[0].Text = "全部习练";
            Labels[1].Text = "课程分类";

            // Only the tab row is created here. Home1 resizes this array and puts its card row at
            // index 1.
            SelectContainers = new SelectsContainer[1];
            SelectContainers[0] = new SelectsContainer();
            SelectContainers[0].Rect.x = Logo.Rect.x + Logo.Rect.width + GDI.GUIWidthScale * 112;
            SelectContainers[0].Rect.y = Logo.Rect.y;
            SelectContainers[0].Rect.width = Rect.width - SelectContainers[0].Rect.x * 2;
            SelectContainers[0].Rect.height = Logo.Rect.height;

            Label LabelSelected = new Label(), LabelSelectedP = new Label();
            float ScaleM = 1;
            bool BSelect = false;
            bool bSelect = false;
            Vector2 P2d = new Vector2(0, 0);
            // A bar 6 scaled units high, with its y set to centre a FontSize48 line in the tab
            // row. Its x and width follow the selected label each time the bar is drawn.
            Rect rectSelect = new Rect(0, SelectContainers[0].Rect.y + (SelectContainers[0].Rect.height - GDI.GUIWidthScale * Conf.FontSize48) / 2, 0, GDI.GUIWidthScale * 6);
            // On a first call, the scale grows by 0.003 while the same label stays selected and
            // stops once it passes 1.03; for example, 1.01 reaches 1.031 after seven pairs. A
            // newly selected label resets the scale to 1.01. The GUI is then scaled around the
            // label's centre and the underline is drawn, and the second call resets GUI.matrix to
            // identity.
            SelectContainers[0].SelectedControlAction = (SelectedControl) =>
            {
                if (BSelect)
                {
                    BSelect = false;
                    GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1));
                }
                else
                {
                    BSelect = true;
                    if (LabelSelected.Equals(SelectedControl))
                    {
                        if (ScaleM < 1.03f)
                            ScaleM += 0.003f;
                    }
                    else
                    {
                        ScaleM = 1.01f;
                    }
                    LabelSelected = (Label)SelectedControl;
                    P2d = new Vector2(LabelSelected.Rect.x + LabelSelected.Rect.width / 2,
                        LabelSelected.Rect.y + LabelSelected.Rect.height / 2);
                    GUIUtility.ScaleAroundPivot(new Vector2(ScaleM, ScaleM), P2d);
                    rectSelect.x = SelectedControl.Rect.x;
                    rectSelect.width = SelectedControl.Rect.width;
                    GUI.DrawTexture(rectSelect, Conf.Red00T2d);
                }
            };

            // The first call colours the selected tab label red and remembers it. The next call
            // turns that same label back to Gray2, even if the selection has changed since.
            SelectContainers[0].RepaintAction = () =>
            {
                if (bSelect)
                {
                    bSelect = false;
                    LabelSelectedP.ForeColor = Conf.Gray2;
                }
                else
                {
                    bSelect = true;
                    LabelSelectedP = (Label)SelectContainers[0].Controls[SelectContainers[0].Index];
                    LabelSelectedP.ForeColor = Conf.Red00;
                }
            };

            string[] LabelTexts = new string[] { "我的习练", "全部课程", "设置" };
            for (byte Index = 0; Index < LabelTexts.Length; Index++)
            {
                Label Label = new Label();
                SelectContainers[0].AddChild(Label);
                Label.ForeColor = Conf.Gray2;
                Label.FontSize = Conf.FontSize48;
                Label.TextAnchor = TextAnchor.MiddleCenter;
                Label.Text = LabelTexts[Index];
                // Label width is the font size times the number of characters.
                Label.Rect.width = Label.GUIFontSize * Label.Text.Length;
                Label.Rect.height = SelectContainers[0].Rect.height;
                // Spacing uses the first label's width plus 224 scaled units. The first label is
                // added at Index 0, so its width is already set when later labels read it.
                Label.Rect.x = (SelectContainers[0].Controls[0].Rect.width + GDI.GUIWidthScale * 224) * Index;
            }
            #endregion

            // Added first so the content panel is Controls[0]. That is the slot the Index setter
            // replaces and the slot the lines below lay out.
            AddChild(new Home1(this));

            AddChild(Header);
            Controls[0].BackgroundImage = Cttbg;
            Controls[0].Rect.y = Header.Rect.height;
            Controls[0].Rect.width = Rect.width;
            Controls[0].Rect.height = Rect.height - Controls[0].Rect.y;

            AddChild(Logo);
            AddChild(Face);
            AddChild(SelectContainers[0]);
        }
    }
}
