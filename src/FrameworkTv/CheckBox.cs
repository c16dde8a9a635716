/*
 * A clickable check box drawn as an outline square, with a smaller filled square when checked,
 * followed by a text label. The control's rectangle is the label's rectangle widened by one row
 * height, which holds the box. Clicking toggles Checked.
 */
using Framework;
using UnityEngine;

namespace FrameworkTv
{
    /// <summary>
    /// 复选框
    /// </summary>
    class CheckBox : EventsControl
    {
        /// <summary>
        /// 复选框文字
        /// </summary>
        public Label Label;
        /// <summary>
        /// 选框是否选中
        /// </summary>
        public bool Checked;

        /// <summary>
        /// Built once when the type initializes, from GDI.GUIWidthScale and Global.FontSize, so
        /// both must be set by then. The outline is scale × FontSize on a side and the mark is half
        /// that: 60 and 30 for scale 2 and size 30.
        /// </summary>
        static Texture2D CheckedT2D = Framework.Global.Fillet(Framework.Global.Color2Texture2D(Global.ForeColor, (ushort)Mathf.Round(GDI.GUIWidthScale / 2 * Global.FontSize), (ushort)Mathf.Round(GDI.GUIWidthScale / 2 * Global.FontSize)), (ushort)Mathf.Round(GDI.GUIWidthScale / 4 * Global.FontSize), null),
            UnCheckedT2D = Framework.Global.Fillet(Framework.Global.Color2Texture2D(Color.clear, (ushort)Mathf.Round(GDI.GUIWidthScale * Global.FontSize), (ushort)Mathf.Round(GDI.GUIWidthScale * Global.FontSize)), (ushort)Mathf.Round(GDI.GUIWidthScale / 2 * Global.FontSize), new Framework.Global.Border(Global.ForeColor, Global.LineSizeB));
        Rect CheckedT2DRect, UnCheckedT2DRect;

        public CheckBox()
            : base()
        {
            Label = new Label();
            // Rect is a struct, so this copies the label's size; later changes to the label do not
            // resize the check box.
            Rect = Label.Rect;

            Label.Rect.x = Rect.height;
            Rect.width += Label.Rect.x;
            Label.Text = "CheckBox";

            // Centres the outline horizontally in the leading square and the mark inside the
            // outline. With row height 69, outline 60 and mark 30, the outline sits at x 4.5 and
            // the mark at (19.5, 15).
            UnCheckedT2DRect = new Rect((Rect.height - UnCheckedT2D.width) / 2, 0, UnCheckedT2D.width, UnCheckedT2D.height);
            CheckedT2DRect = new Rect((Rect.height - CheckedT2D.height) / 2, (UnCheckedT2DRect.height - CheckedT2D.height) / 2, CheckedT2D.width, CheckedT2D.height);

            OnClick = () =>
            {
                Checked = !Checked;
            };
        }

        public override void Repaint()
        {
            // The background is drawn first, under the box and label.
            base.Repaint();
            // Inside the group, the box and label rectangles are relative to the check box origin.
            GUI.BeginGroup(Rect);
            GUI.DrawTexture(UnCheckedT2DRect, UnCheckedT2D);
            if (Checked)
            {
                GUI.DrawTexture(CheckedT2DRect, CheckedT2D);
            }
            Label.Repaint();
            GUI.EndGroup();
        }
    }
}
