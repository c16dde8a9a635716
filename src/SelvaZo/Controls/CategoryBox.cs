/*
 * A tile of DefSize, 1020×520 scaled, showing a JSON record's "title" in large white text and its
 * "count" as a smaller line beneath, both centred across the tile.
 */
using UnityEngine;
using FrameworkTv;

namespace SelvaZo.Controls
{
    class CategoryBox : EventsControl
    {
        public static Vector2 DefSize = new Vector2(GDI.GUIWidthScale * 1020, GDI.GUIWidthScale * 520);
        private LitJson.JsonData JSonData;
        public Label Label1, Label2;

        public CategoryBox(LitJson.JsonData jsondata):base()
        {
            this.JSonData = jsondata;
            Rect.size = DefSize;

            Label1 = new Label();
            Label2 = new Label();

            Label1.TextAnchor = Label2.TextAnchor = TextAnchor.MiddleCenter;
            Label1.ForeColor = Label2.ForeColor = Color.white;
            Label1.FontSize = Conf.FontSize48;
            Label2.FontSize = Conf.FontSize28;
            Label1.Rect.height = Label1.GUIFontSize * 1.15f;
            Label2.Rect.height = Label2.GUIFontSize * 1.15f;
            // Label1's bottom edge sits on the vertical centre and Label2 starts one Label2 height
            // below it, leaving a gap of that size between them.
            Label1.Rect.y = Rect.height / 2 - Label1.Rect.height;
            Label2.Rect.y = Rect.height / 2 + Label2.Rect.height;
            Label1.Rect.width = Label2.Rect.width = Rect.width;

            // The explicit string cast needs "title" to be a JSON string; count is concatenated as
            // the JsonData's text.
            Label1.Text = (string)JSonData["title"];
            Label2.Text = "共" + JSonData["count"] + "个课件";
        }

        public override void Repaint()
        {
            base.Repaint();
            
            GUI.BeginGroup(Rect);

            Label1.Repaint();
            Label2.Repaint();

            GUI.EndGroup();
        }
    }
}
