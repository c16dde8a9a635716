/*
 * Draws a text label through Unity's immediate-mode GUI, sizing and aligning it on each repaint.
 * Repaint first runs the tap test and base drawing. It then writes its settings into the shared
 * GUI.skin.label style, which later users of that style inherit, and draws.
 */
using System;
using UnityEngine;

namespace Framework
{
    class Label : EventsControl
    {
        /// <summary>
        /// Fixed once during static initialisation from GDI.GUIWidthScale and Global.FontSize, so
        /// both must be set first. Example: scale 2 and font size 20 give 46.
        /// </summary>
        public static float DefaultHeight = Mathf.Round(GDI.GUIWidthScale * 1.15f * Global.FontSize);
        public Boolean AutoSize;
        public Boolean WordWarp;
        public Boolean RichText;
        public TextAnchor TextAnchor;
        public Vector2 ContentSize;
        public byte GUIFontSize;

        private GUIContent GUIContent = new GUIContent();
        public Label()
        {
            FontSize = Global.FontSize;
            // Runs after FontSize is set, so the starting width is the scaled font size.
            Rect.width = GUIFontSize;
            Rect.height = DefaultHeight;
            ForeColor = Global.ForeColor;
        }

        public string Text
        {
            get { return GUIContent.text; }
            set { GUIContent.text = value; }
        }

        /// <summary>
        /// Write-only: stores the pixel size used for drawing, scaled by GUIWidthScale unless
        /// UseSystemScale is on.
        /// </summary>
        public Byte FontSize
        {
            set
            {
                if (GDI.UseSystemScale)
                {
                    GUIFontSize = value;
                }
                else
                {
                    GUIFontSize = (Byte)Mathf.Round(GDI.GUIWidthScale * value);
                }
            }
        }
        public Color ForeColor;

        public override void Repaint()
        {
            base.Repaint();
            GUI.skin.label.normal.textColor = ForeColor;
            GUI.skin.label.wordWrap = WordWarp;
            GUI.skin.label.richText = RichText;
            GUI.skin.label.fontSize = GUIFontSize;
            GUI.skin.label.alignment = TextAnchor;
            if (AutoSize)
            {
                if (WordWarp)
                {
                    // With wrapping, width is kept and only the height is fitted.
                    Rect.height = GUI.skin.label.CalcHeight(GUIContent, Rect.width);
                }
                else
                {
                    ContentSize = GUI.skin.label.CalcSize(GUIContent);
                    // A zero measured width leaves the previous width in place.
                    if (ContentSize.x > 0)
                    {
                        Rect.width = ContentSize.x;
                    }
                    Rect.height = ContentSize.y;
                }
            }
            else if (!WordWarp)
            {
                // A centred single line wider than the box is drawn left-aligned so its start
                // stays visible; this lasts one draw because alignment is reset from TextAnchor
                // each Repaint.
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
