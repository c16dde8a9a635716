/*
 * Shared theme values for the TV controls. White and Black are built when the type initializes.
 * Every other field keeps its default (a zero colour, a null texture or 0) until it is assigned
 * elsewhere.
 */
using System;
using UnityEngine;

namespace FrameworkTv
{
    /// <summary>
    /// 全局常量
    /// </summary>
    static class Global
    {
        public static Texture2D White = Framework.Global.GetSingleColorTexture(Color.white);
        public static Color WindowColor;
        public static Texture2D WindowColorT2D;
        public static Color Disable;
        public static Texture2D Black = Framework.Global.GetSingleColorTexture(Color.black), DisableT2d;
        public static Color TitleBackColor;
        public static Texture2D TitleBackT2d;
        public static Color TitleForeColor;
        public static Color ForeColor, NoteColor;
        public static Texture2D NoteColorT2d;
        public static Color BlackAlpha;
        public static Texture2D BlackAlphaT2d;
        public static Color WriteAlpha;
        public static Texture2D WriteAlphaT2d;
        /// <summary>
        /// Label.DefaultHeight and the CheckBox textures read this when their types initialize, so
        /// it must be set before those types are used.
        /// </summary>
        public static byte FontSize;
        public static byte TitleFontSize;
        public static float LineSizeF;
        public static byte LineSizeB;
        public static Action<Framework.Control> SelectedControlAction;
    }
}
