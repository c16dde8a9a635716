/*
 * Draws one option row: word-wrapped text with a check box image at the right. Each Repaint
 * resizes the row to the text's height plus equal top and bottom margins and centres the check box
 * vertically. It then draws both inside a GUI group, so their rectangles are relative to the row.
 * A ticked box is drawn wider.
 */
using FrameworkTv;
using UnityEngine;

namespace SelvaZo.Pages
{
	class CommentItem : EventsControl
    {
        public static Texture2D
            CheckBoxT2d0 = Resources.Load("check") as Texture2D,
            CheckBoxT2d1 = Resources.Load("checked") as Texture2D;
        /// <summary>
        /// Check box widths for the unticked and ticked states; the height stays at Size0.
        /// </summary>
        public static float Size0 = GDI.GUIWidthScale * 64, Size1 = GDI.GUIWidthScale * 74;
        
		public Label Text;
		public Rect CheckBoxRect = new Rect(0, 0, Size0, Size0);

		public bool Checked = false;

		public CommentItem()
		{
			Rect.height = Size0;
            BackgroundImage = Home.Cttbg;
            Text = new Label();
			Text.Rect.x = GDI.GUIWidthScale * 48;
			Text.Rect.y = GDI.GUIWidthScale * 50;
			Text.AutoSize = Text.WordWarp = true;
			Text.FontSize = Conf.FontSize42;
		}

		public override void Repaint()
		{
			base.Repaint();

            Rect.height = Text.Rect.y * 2 + Text.Rect.height;
            CheckBoxRect.y = (Rect.height - CheckBoxRect.height) / 2;


            GUI.BeginGroup(Rect);

            Text.Repaint();
            if (Checked)
            {
                CheckBoxRect.width = Size1;
                GUI.DrawTexture(CheckBoxRect, CheckBoxT2d1);
            }
            else
            {
                CheckBoxRect.width = Size0;
                GUI.DrawTexture(CheckBoxRect, CheckBoxT2d0);
            }
            GUI.EndGroup();
        }
	}
}
