/*
 * Builds one course card from a JSON record: an image area on top and a DataBox below with the
 * learner count, the title and a row of five star icons for the difficulty level. Each level's
 * star row is built once, cached in DataBox.Levels and added to every card with that level, so
 * cards with the same level share one container. Repaint draws only the image and the data box,
 * inside a GUI group so their rects are relative to the card.
 */
using Framework;
using FrameworkTv;
using UnityEngine;

namespace SelvaZo.Controls
{
    class CourseBox : EventsControl
    {
        public static Vector2 DefSize = new Vector2(380 * GDI.GUIWidthScale, 580 * GDI.GUIWidthScale);

        public Control Image
        {
            get { return image; }
            set { image = value; }
        }
        private static Label Null;

        /// <summary>
        /// Placeholder label for when there are no courses; it is created on first read and then
        /// shared by every caller.
        /// </summary>
        public static Label NULL
        {
            get
            {
                if (Null == null)
                {
                    Null = new Label();
                    Null.BackgroundImage = FrameworkTv.Global.BlackAlphaT2d;
                    Null.TextAnchor = TextAnchor.MiddleCenter;
                    Null.Text = "没有课程";
                    Null.Rect.size = DefSize;
                }
                return Null;
            }
        }

        public int ParentJsonIndex;

        public DataBox DataBoxx;

        public LitJson.JsonData JSonData;

        private Control image;

        public CourseBox(LitJson.JsonData jsondata, int JsonIndex)
        {
            ParentJsonIndex = JsonIndex;
            JSonData = jsondata;
            Rect.size = DefSize;

            Image = new EventsControl();
            Image.Rect.width = Rect.width;

            DataBoxx = new DataBox();
            DataBoxx.BackgroundImage = FrameworkTv.Global.White;
            DataBoxx.Rect.width = Rect.width;
            DataBoxx.Rect.height = 172 * GDI.GUIWidthScale;
            // The chained assignment puts the data box under the image and gives the image the
            // rest of the card: at scale 1, 580 − 172 leaves a 408-high image with the box at y
            // 408.
            DataBoxx.Rect.y = Image.Rect.height = Rect.height - DataBoxx.Rect.height;

            DataBoxx.XLCount.Text = JSonData["parson"] + "人正在习练";
            DataBoxx.Title.Text = (string)JSonData["title"];
            // byte.Parse throws unless the level text is a whole number from 0 to 255.
            byte level = byte.Parse((string)JSonData["level"]);
            if (!DataBox.Levels.ContainsKey(level))
            {
                Container box = new Container();
                Control item = null;
                byte i = 0;
                float StarSpacing = 7 * GDI.GUIWidthScale;
                // Filled stars are placed for the level, then empty ones up to five, each 24 wide
                // on a 31 step at scale 1. Level 3 gives filled stars at x 0, 31 and 62 and empty
                // ones at 93 and 124, a row 148 wide. A level above 5 gets only filled stars.
                for (; i < level; i++)
                {
                    item = new Control();
                    box.AddChild(item);
                    item.BackgroundImage = DataBox.X1;
                    item.Rect.width = 24 * GDI.GUIWidthScale;
                    item.Rect.height = 22 * GDI.GUIWidthScale;
                    item.Rect.x = (item.Rect.width + StarSpacing) * i;
                }
                for (; i < 5; i++)
                {
                    item = new Control();
                    box.AddChild(item);
                    item.BackgroundImage = DataBox.X0;
                    item.Rect.width = 24 * GDI.GUIWidthScale;
                    item.Rect.height = 22 * GDI.GUIWidthScale;
                    item.Rect.x = (item.Rect.width + StarSpacing) * i;
                }
                DataBox.Levels.Add(level, box);
                //初始话的时候就定位好，以后就不需要做调整
                box.Rect.height = item.Rect.height;
                box.Rect.width = item.Rect.x + item.Rect.width;
                // The row sits to the right of the shared difficulty label, which exists here
                // because the DataBox constructed above creates it.
                box.Rect.x = DataBox.Level.Rect.x + DataBox.Level.Rect.width + (20 * GDI.GUIWidthScale);
                box.Rect.y = DataBox.Level.Rect.y;
            }
            DataBoxx.AddChild(DataBox.Levels[level]);
        }
        public override void Repaint()
        {
            GUI.BeginGroup(Rect);
            Image.Repaint();
            DataBoxx.Repaint();
            GUI.EndGroup();
        }
    }
}
