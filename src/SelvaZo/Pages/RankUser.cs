/*
 * Builds one row of a ranking list: a centered rank label, a square face image, a nickname, a
 * right-aligned minutes label, and along the row's bottom a bar of five pieces whose end pieces
 * come from halves of shared static textures. The constructor only lays the pieces out from the
 * given width and height and FrameworkTv.GDI.GUIWidthScale; it sets no texts, face image or width
 * of the middle Gray4 piece. Repaint draws every piece inside a group at the row's Rect, so all
 * their Rects are relative to the row.
 */
using UnityEngine;

namespace SelvaZo.Pages
{
    class RankUser : FrameworkTv.EventsControl
    {
        /// <summary>
        /// CircBg_ and CircBg_R are the Conf.Gray8 track and its right end; Circle_L, Circle_ and
        /// Circle_R are the Conf.Gray4 left end, middle piece and right end.
        /// </summary>
        public Framework.Control CircBg_, CircBg_R, Circle_L, Circle_, Circle_R;
        public FrameworkTv.Label NickName, Minutes;
        public Framework.Control Face;
        public FrameworkTv.Label No = new FrameworkTv.Label();
        /// <summary>
        /// Half-width textures cut once, in the first constructor call, from CircBg and Circle and
        /// shared by every row.
        /// </summary>
        public static Texture2D CircBgR, CircleL, CircleR;
        /// <summary>
        /// Static initializers run when RankUser is first used, so GUIWidthScale must hold its
        /// final value by then; at scale 1.5 the side is 42 pixels and the last argument 21.
        /// </summary>
        public static Texture2D CircBg = Framework.Global.Fillet(Framework.Global.Color2Texture2D(Conf.Gray8, (ushort)Mathf.Round(FrameworkTv.GDI.GUIWidthScale * 28f), (ushort)Mathf.Round(FrameworkTv.GDI.GUIWidthScale * 28f)), (ushort)Mathf.Round(FrameworkTv.GDI.GUIWidthScale * 14));
        public static Texture2D Circle = Framework.Global.Fillet(Framework.Global.Color2Texture2D(Conf.Gray4, (ushort)Mathf.Round(FrameworkTv.GDI.GUIWidthScale * 28f), (ushort)Mathf.Round(FrameworkTv.GDI.GUIWidthScale * 28f)), (ushort)Mathf.Round(FrameworkTv.GDI.GUIWidthScale * 14));

        public RankUser(float Width, float Height, LitJson.JsonData JSonData)
        {
            Rect.width = Width;
            Rect.height = Height;
            No.TextAnchor = TextAnchor.MiddleCenter;
            No.RichText = true;
            No.Rect.width = FrameworkTv.GDI.GUIWidthScale * 100;
            No.Rect.height = Rect.height;
            Face = new Framework.Control();
            // Face is a square as tall as the row, placed right after No, with a 1×1 texture until
            // a caller gives it another.
            Face.BackgroundImage = new Texture2D(1,1);
            Face.Rect.x = No.Rect.width;
            Face.Rect.height = Face.Rect.width = Rect.height;
            NickName = new FrameworkTv.Label();
            NickName.FontSize = Conf.FontSize28;
            // NickName and Minutes share x = 192 scaled, run to the row's right edge and are 1.15
            // font sizes tall; Minutes sits right-aligned in the same box.
            NickName.Rect.x = FrameworkTv.GDI.GUIWidthScale * 192;
            NickName.Rect.width = Rect.width - NickName.Rect.x;
            NickName.Rect.height = 1.15f * NickName.GUIFontSize;
            NickName.Rect.width = Rect.width - NickName.Rect.x;
            Minutes = new FrameworkTv.Label();
            Minutes.ForeColor = Conf.Gray6;
            Minutes.FontSize = Conf.FontSize24;
            Minutes.TextAnchor = TextAnchor.MiddleRight;
            Minutes.Rect.x = NickName.Rect.x;
            Minutes.Rect.width = NickName.Rect.width;
            Minutes.Rect.height = NickName.Rect.height;
            
            // Each half is built only while its field is null; width / 2 is integer division, so
            // for a 27-pixel side a half is 13 wide and the right half starts at column 14,
            // skipping the middle column.
            if (CircBgR == null)
            {
                CircBgR = new Texture2D(CircBg.width / 2, CircBg.height);
                // Reads the right half: columns from width − half to width, over the full height.
                CircBgR.SetPixels(CircBg.GetPixels(CircBg.width - CircBgR.width, 0, CircBgR.width, CircBg.height));
                CircBgR.Apply();
            }
            if (CircleL == null)
            {
                CircleL = new Texture2D(Circle.width / 2, Circle.height);
                CircleL.SetPixels(Circle.GetPixels(0, 0, CircleL.width, Circle.height));
                CircleL.Apply();
            }
            if (CircleR == null)
            {
                CircleR = new Texture2D(Circle.width / 2, Circle.height);
                CircleR.SetPixels(Circle.GetPixels(Circle.width - CircleR.width, 0, CircleR.width, Circle.height));
                CircleR.Apply();
            }
            CircBg_ = new Framework.Control();
            CircBg_R = new Framework.Control();
            Circle_L = new Framework.Control();
            Circle_ = new Framework.Control();
            Circle_R = new Framework.Control();
            CircBg_.BackgroundImage = Conf.Gray8T2d;
            CircBg_R.BackgroundImage = CircBgR;
            Circle_L.BackgroundImage = CircleL;
            Circle_.BackgroundImage = Conf.Gray4T2d;
            Circle_R.BackgroundImage = CircleR;
            // All five pieces are 14 scaled high at the row's bottom; the end pieces are 7 scaled
            // wide, so at scale 1 a 14×28 half texture is drawn at 7×14.
            Circle_R.Rect.height = Circle_.Rect.height = Circle_L.Rect.height = CircBg_R.Rect.height = CircBg_.Rect.height = FrameworkTv.GDI.GUIWidthScale * 14;
            Circle_R.Rect.y = Circle_.Rect.y = Circle_L.Rect.y = CircBg_R.Rect.y = CircBg_.Rect.y = Rect.height - CircBg_.Rect.height;
            Circle_R.Rect.width = Circle_L.Rect.width = CircBg_R.Rect.width = FrameworkTv.GDI.GUIWidthScale * 7;
            Circle_L.Rect.x = NickName.Rect.x;
            // With scale 1 and a 600-wide row: Circle_L at 192, width 7; Circle_ and CircBg_ at
            // 199; CircBg_ is 600 − 199 − 7 = 394 wide; CircBg_R at 593, ending at 600.
            Circle_.Rect.x = CircBg_.Rect.x = Circle_L.Rect.x + Circle_L.Rect.width;
            CircBg_.Rect.width = Rect.width - Circle_.Rect.x - CircBg_R.Rect.width;
            CircBg_R.Rect.x = CircBg_.Rect.x + CircBg_.Rect.width;
            // Circle_R's x comes from Circle_'s width at this moment, so code that later changes
            // Circle_.Rect.width must move Circle_R too.
            Circle_R.Rect.x = Circle_.Rect.x + Circle_.Rect.width;
        }
        public override void Repaint()
        {
            // Pieces draw in this order, so the Gray4 pieces land over the Gray8 track.
            GUI.BeginGroup(Rect);
            No.Repaint();
            Face.Repaint();
            NickName.Repaint();
            Minutes.Repaint();
            CircBg_.Repaint();
            CircBg_R.Repaint();
            Circle_L.Repaint();
            Circle_.Repaint();
            Circle_R.Repaint();
            GUI.EndGroup();
        }
    }
}
