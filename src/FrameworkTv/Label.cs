/*
 * A text label for the TV controls, drawn with GUI.Label through the shared label style. Font size
 * is scaled by GDI.GUIWidthScale unless GDI.UseSystemScale is set. On each Repaint, AutoSize fits
 * the rectangle to the text. Without AutoSize or wrapping, a centred label whose text is too wide
 * is drawn left-aligned so the start of the text stays visible.
 */
using Framework;
using UnityEngine;

namespace FrameworkTv
{
    /// <summary>
    /// 标签，用于显示文字。
    /// </summary>
    class Label : EventsControl
    {
        /// <summary>
        /// 是否自动调整Label的大小以适应文字？
        /// </summary>
        public bool AutoSize;
        /// <summary>
        /// 是否自动换行
        /// </summary>
        public bool WordWarp;
        /// <summary>
        /// Html呈现
        /// </summary>
        public bool RichText;
        /// <summary>
        /// 文字锚
        /// </summary>
        public TextAnchor TextAnchor;
        /// <summary>
        /// AutoSize启用时，每帧刷新一次文字长、宽
        /// </summary>
        public Vector2 ContentSize;

        /// <summary>
        /// 缩放后的文字大小
        /// </summary>
        public byte GUIFontSize;

        /// <summary>
        /// 默认高度
        /// </summary>
        public static float DefaultHeight = Mathf.Round(GDI.GUIWidthScale * 1.15f * Global.FontSize);

        /// <summary>
        /// Holds the text; Text reads and writes it directly.
        /// </summary>
        GUIContent GUIContent = new GUIContent();
        public Color ForeColor;

        public Label()
            : base()
        {
            FontSize = Global.FontSize;
            // Width starts at the scaled font size; AutoSize or the owner sets the real width.
            Rect.width = GUIFontSize;
            // DefaultHeight is scale × 1.15 × font size, rounded and read once at type
            // initialization: scale 1.5 and size 30 give 52.
            Rect.height = DefaultHeight;
            ForeColor = Global.ForeColor;
        }

        /// <summary>
        /// 文字
        /// </summary>
        public string Text
        {
            get
            {
                return GUIContent.text;
            }
            set
            {
                GUIContent.text = value;
            }
        }

        /// <summary>
        /// 设置文字大小
        /// </summary>
        public byte FontSize
        {
            set
            {
                // FontSize is write-only and stores its result in GUIFontSize. Scaled, 30 at scale
                // 1.5 becomes 45.
                if (GDI.UseSystemScale)
                {
                    GUIFontSize = value;
                }
                else
                {
                    GUIFontSize = (byte)Mathf.Round(GDI.GUIWidthScale * value);
                }
            }
        }

        public override void Repaint()
        {
            base.Repaint();
            // GUI.skin.label is shared by every label, so all of its settings are written before
            // each draw.
            GUI.skin.label.normal.textColor = ForeColor;
            GUI.skin.label.wordWrap = WordWarp;
            GUI.skin.label.richText = RichText;
            GUI.skin.label.fontSize = GUIFontSize;
            GUI.skin.label.alignment = TextAnchor;
            if (AutoSize)
            {
                // With wrapping the width is kept and only the height follows the text.
                if (WordWarp)
                {
                    Rect.height = GUI.skin.label.CalcHeight(GUIContent, Rect.width);
                }
                else
                {
                    ContentSize = GUI.skin.label.CalcSize(GUIContent);
                    // A zero measured width leaves the current width in place.
                    if (ContentSize.x > 0)
                    {
                        Rect.width = ContentSize.x;
                    }
                    Rect.height = ContentSize.y;
                }
            }
            else if (!WordWarp)
            {
                // Only the centred anchors fall back to the left. The change goes to the shared
                // style, not to TextAnchor, so it is checked again each frame and the label
                // re-centres once the text fits.
                switch (TextAnchor)
                {
                    case TextAnchor.UpperCenter:
                        ContentSize = GUI.skin.label.CalcSize(GUIContent);
                        if (ContentSize.x > Rect.width)
                        {
                            GUI.skin.label.alignment = TextAnchor.UpperLeft;
                        }
                        break;

                    case TextAnchor.MiddleCenter:
                        ContentSize = GUI.skin.label.CalcSize(GUIContent);
                        if (ContentSize.x > Rect.width)
                        {
                            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
                        }
                        break;

                    case TextAnchor.LowerCenter:
                        ContentSize = GUI.skin.label.CalcSize(GUIContent);
                        if (ContentSize.x > Rect.width)
                        {
                            GUI.skin.label.alignment = TextAnchor.LowerLeft;
                        }
                        break;
                }
            }
            GUI.Label(Rect, GUIContent);
        }
    }
}
