/*
 * A settings tile: an icon loaded from Resources by name, centred horizontally, with a white
 * centred caption below it. Both are drawn after the base control, inside a GUI group so their
 * rects are relative to the tile.
 */
using Framework;
using FrameworkTv;
using UnityEngine;

namespace SelvaZo.Controls
{
    class SettingsBox : EventsControl
    {
        public static Vector2 Size = new Vector2(378 * GDI.GUIWidthScale, 290 * GDI.GUIWidthScale);
        private EventsControl Icon;
        private Label Title;
        public SettingsBox(string title, string imgname)
        {
            Rect.size = Size;
            Icon = new EventsControl();
            Title = new Label();
            Icon.BackgroundImage = Resources.Load(imgname) as Texture2D;
            Icon.Rect.y = 80 * GDI.GUIWidthScale;
            Icon.Rect.height = 96 * GDI.GUIWidthScale;
            // Keeps the image's aspect ratio at a height of 96: a 200×100 texture gets width 192.
            // If the resource is missing, the image is null and this line throws.
            Icon.Rect.width = Icon.Rect.height * Icon.BackgroundImage.width / Icon.BackgroundImage.height;
            Icon.Rect.x = (Rect.width - Icon.Rect.width) / 2;
            Title.ForeColor = Color.white;
            Title.TextAnchor = TextAnchor.MiddleCenter;
            Title.FontSize = Conf.FontSize28;
            Title.Text = title;
            Title.Rect.width = Rect.width;
            Title.Rect.y = 188 * GDI.GUIWidthScale;
            Title.Rect.height = 1.15f * Title.GUIFontSize;
        }
        public override void Repaint()
        {
            base.Repaint();
            GUI.BeginGroup(Rect);
            Icon.Repaint();
            Title.Repaint();
            GUI.EndGroup();
        }
    }
}
