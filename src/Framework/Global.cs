/*
 * Holds the app-wide theme colours, matching textures and font sizes, which are left unset here.
 * Also provides helpers that build or transform Texture2D images pixel by pixel. Each texture
 * helper writes through SetPixel and finishes with one Apply, so pixels are uploaded once at the
 * end. Helpers that read pixels need readable source textures. time2string and UnixTime turn Unix
 * seconds into a relative-time label. Border and Line describe an outline per side, but Fillet
 * uses only the Color and Size properties, which read the top line.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Framework
{
    static class Global
    {
        public static Color WindowColor;
        public static Texture2D WindowColorT2D;
        public static Color Disable;
        public static Texture2D DisableT2d;
        public static Color TitleBackColor;
        public static Texture2D TitleBackT2d;
        public static Color TitleForeColor;
        public static Color ForeColor;
        public static Color NoteColor;
        public static Texture2D NoteColorT2d;
        public static Color BlackAlpha;
        public static Texture2D BlackAlphaT2d;
        public static Color WriteAlpha;
        public static Texture2D WriteAlphaT2d;

        /// <summary>
        /// Built during static initialisation as a 1x1 white texture, usable as a stretched fill.
        /// </summary>
        public static Texture2D White = GetSingleColorTexture(UnityEngine.Color.white);

        public static Byte FontSize;
        public static Byte TitleFontSize;
        public static float LineSizeF;
        public static Byte LineSizeB;

        /// <summary>
        /// tt[i] is the divisor for unit name ts[i] and tt[i + 1] its upper bound, so tt has one
        /// more entry than ts and the loop can always read tt[i + 1].
        /// </summary>
        private static UInt32[] tt = new UInt32[] { 1, 60, 3600, 86400, 604800, 2592000, 31536000, UInt32.MaxValue };
        private static String[] ts = new String[] { "秒", "分钟", "小时", "天", "星期", "个月", "年" };

        public static DateTime UnixTimeStart = new DateTime(1970, 1, 1);
        /// <summary>
        /// Takes a past Unix time in seconds and returns the elapsed time in the largest fitting
        /// unit, rounded down by integer division, plus the suffix. Example: 7200 seconds ago fails
        /// 60 and 3600, passes 86400 at i = 2, and gives 7200 / 3600 = 2 with ts[2]. A t later than
        /// now wraps the unsigned subtraction, in the default unchecked context, into a very large
        /// value.
        /// </summary>
        public static string time2string(UInt32 t)
        {
            // The cast drops the fractional second of the current time.
            t = (UInt32)UnixTime() - t;
            for (Byte i = 0; i < ts.Length; i++)
            {
                if(t < tt[i + 1])
                {
                    return t / tt[i] + ts[i] + "前";
                }
            }
            // Reached only when t equals UInt32.MaxValue, since that is the last bound; it then
            // formats the local date t seconds back.
            return new DateTime((DateTime.Now.Ticks - t * 10000000L)).ToString("yyyy年MM月dd日");
        }

        public static double UnixTime(DateTime DateTime)
        {
            // UnixTimeStart has Unspecified kind, so the result uses whatever clock the argument
            // is in; the no-argument overload uses UTC, as a Unix timestamp does.
            return DateTime.Subtract(UnixTimeStart).TotalSeconds;
        }

        public static double UnixTime()
        {
            return DateTime.UtcNow.Subtract(UnixTimeStart).TotalSeconds;
        }

        /// <summary>
        /// Recolours the texture in place: each pixel takes Color's RGB but keeps its own alpha, so
        /// a shape's outline and soft edges survive. Color is a struct copy, so changing its alpha
        /// here leaves the caller's value alone.
        /// </summary>
        public static void ReplaceTexture2DPixColor(ref Texture2D Texture2D, Color Color)
        {
            for (UInt16 y = 0; y < Texture2D.height; y++)
            {
                for (UInt16 x = 0; x < Texture2D.width; x++)
                {
                    Color.a = Texture2D.GetPixel(x, y).a;
                    Texture2D.SetPixel(x, y, Color);
                }
            }
            Texture2D.Apply();
        }

        /// <summary>
        /// Same recolouring into a new texture of equal size, leaving the source untouched.
        /// </summary>
        public static Texture2D ReplaceTexture2DPixColor(Texture2D Texture2D, Color Color)
        {
            Texture2D result = new Texture2D(Texture2D.width, Texture2D.height);
            for (UInt16 y = 0; y < Texture2D.height; y++)
            {
                for (UInt16 x = 0; x < Texture2D.width; x++)
                {
                    Color.a = Texture2D.GetPixel(x, y).a;
                    result.SetPixel(x, y, Color);
                }
            }
            result.Apply();
            return result;
        }

        public static Texture2D GetSingleColorTexture(Color c)
        {
            Texture2D result = new Texture2D(1, 1);
            result.SetPixel(0, 0, c);
            result.Apply();
            return result;
        }

        /// <summary>
        /// With V set, builds a 1-pixel-wide vertical fade, otherwise a 1-pixel-high horizontal one.
        /// Alpha is multiplied cumulatively row (column) after row, so it falls off faster than
        /// linearly, and row 0 is always fully transparent. Example with Size 4 and alpha 1: rows
        /// 3, 2, 1 get 0.75, 0.375, 0.094.
        /// </summary>
        public static Texture2D GrayAlphaTexture(Boolean V, Byte Size, Color Color)
        {
            Texture2D result;
            if (V)
            {
                result = new Texture2D(1, Size);
                Byte i;
                // Counts down with the decrement inside the body because a Byte cannot go below 0,
                // so a test of i >= 0 would never end the loop.
                for (i = Size; i > 0;)
                {
                    i--;
                    if (i > 0)
                    {
                        Color.a *= i / (float)Size;
                    }
                    else
                    {
                        Color.a = 0;
                    }
                    result.SetPixel(0, i, Color);
                }
            }
            else
            {
                result = new Texture2D(Size, 1);
                for (Byte i = Size; i > 0;)
                {
                    i--;
                    if (i > 0) { Color.a *= i / (float)Size; } else { Color.a = 0; }
                    result.SetPixel(i, 0, Color);
                }
            }
            result.Apply();
            return result;
        }

        /// <summary>
        /// Fills every pixel of a new W by H texture with C.
        /// </summary>
        public static Texture2D Color2Texture2D(UnityEngine.Color C, UInt16 W, UInt16 H)
        {
            Texture2D Result = new Texture2D(W, H);
            for (UInt16 y = 0; y < Result.height; y++)
            {
                for (UInt16 x = 0; x < Result.width; x++)
                {
                    Result.SetPixel(x, y, C);
                }
            }
            Result.Apply();
            return Result;
        }

        /// <summary>
        /// Copies by encoding the source to PNG and loading it back; LoadImage replaces the size
        /// given to the constructor with the PNG's own, and the source must be readable.
        /// </summary>
        public static Texture2D CopyTexture2D(Texture2D SourceTexture2D)
        {
            Texture2D Texture2D = new Texture2D(SourceTexture2D.width, SourceTexture2D.height);
            Texture2D.LoadImage(SourceTexture2D.EncodeToPNG());
            Texture2D.Apply();
            return Texture2D;
        }

        /// <summary>
        /// Samples the source bilinearly at x / Width and y / Height, so for Width 4 the samples
        /// fall at 0, 0.25, 0.5 and 0.75 of the source width. The result keeps the source format
        /// and has no mipmaps.
        /// </summary>
        public static Texture2D ScaleTexture2D(Texture2D Texture2D, UInt16 Width, UInt16 Height)
        {
            Texture2D result = new Texture2D(Width, Height, Texture2D.format, false);
            for (UInt16 y = 0; y < result.height; y++)
            {
                for (UInt16 x = 0; x < result.width; x++)
                {
                    result.SetPixel(x, y, Texture2D.GetPixelBilinear((float)x / result.width, (float)y / result.height));
                }
            }
            result.Apply();
            return result;
        }

        /// <summary>
        /// Returns a copy with all four corners rounded to radius R, optionally drawing a
        /// Border.Size border in Border.Color along every edge and around the arcs. Unity textures
        /// put y = 0 at the bottom, so centre 0 is bottom-left, 1 bottom-right, 2 top-left and 3
        /// top-right, each R - 1 pixels in from both edges. Example: a 100 by 40 texture with R 10
        /// has centres (9, 9), (90, 9), (9, 30) and (90, 30).
        /// </summary>
        public static Texture2D Fillet(Texture2D Texture2D, UInt16 R, Border Border = null)
        {
            Texture2D Result = new Texture2D(Texture2D.width, Texture2D.height);
            Result.SetPixels(Texture2D.GetPixels());
            UInt16[][] Centres = new UInt16[][]
            {
                new UInt16[]
                {
                    (UInt16)(R - 1),
                    (UInt16)(R - 1)
                },
                new UInt16[]
                {
                    (UInt16)(Result.width - R),
                    (UInt16)(R - 1)
                },
                new UInt16[]
                {
                    (UInt16)(R - 1),
                    (UInt16)(Result.height - R)
                },
                new UInt16[]
                {
                    (UInt16)(Result.width - R),
                    (UInt16)(Result.height - R)
                }
            };
            for (UInt16 y = 0; y < Result.height; y++)
            {
                for (UInt16 x = 0; x < Result.width; x++)
                {
                    // Pixels within Border.Size of any side take the border colour before the
                    // corner pass adjusts them.
                    if (Border != null && (x <= Border.Size || y <= Border.Size || x >= Result.width - Border.Size - 1 || y >= Result.height - Border.Size - 1))
                    {
                        Result.SetPixel(x, y, Border.Color);
                    }
                    // Each pixel is tested against all four corners; the UInt16 coordinates are
                    // promoted to int in the distance sum, so differences below zero stay negative
                    // rather than wrapping.
                    for (UInt16 i = 0; i < Centres.Length; i++)
                    {
                        // Inside is the distance inside the corner circle's edge; negative means
                        // outside the arc.
                        float Inside = (R - 1) - Mathf.Sqrt((x - Centres[i][0]) * (x - Centres[i][0]) + (y - Centres[i][1]) * (y - Centres[i][1]));
                        // True only when (x, y) lies beyond centre i on both axes, in that
                        // corner's square; the corner pass never touches other pixels. The three
                        // negations compared with false amount to an OR of the first three cases.
                        if (
                                (
                                    !(i == 0 && x < Centres[0][0] && y < Centres[0][1]) &&
                                    !(i == 1 && x > Centres[1][0] && y < Centres[1][1]) &&
                                    !(i == 2 && x < Centres[2][0] && y > Centres[2][1])
                                ) == false ||
                                i == 3 && x > Centres[3][0] && y > Centres[3][1]
                            )
                        {
                            // Outside the arc, alpha is scaled by 1 + Inside, fading over one
                            // pixel: Inside -0.3 keeps 70% of the alpha, and one pixel or more out
                            // gives zero or less. With a border, the fading pixel starts from the
                            // border colour so the rounded edge stays border-coloured.
                            if (Inside < 0)
                            {
                                Color pixel;
                                if (Border != null)
                                {
                                    pixel = Border.Color;
                                }
                                else
                                {
                                    pixel = Result.GetPixel(x, y);
                                }
                                float a = pixel.a * (1f + Inside);
                                if (a < pixel.a)
                                {
                                    pixel.a = a;
                                }
                                Result.SetPixel(x, y, pixel);
                            }
                            else if (Border != null)
                            {
                                // Inside the arc, Blend is 1 within Border.Size of the edge, 0
                                // beyond Size + 1 and partial in between, mixing the pixel toward
                                // the border colour. Example: Size 2, Inside 2.5 gives Blend 0.5.
                                Color pixel = Result.GetPixel(x, y);
                                float Blend = 1f - Math.Max(Math.Min(Inside - Border.Size, 1), 0);
                                pixel.r += (Border.Color.r - pixel.r) * Blend;
                                pixel.g += (Border.Color.g - pixel.g) * Blend;
                                pixel.b += (Border.Color.b - pixel.b) * Blend;
                                pixel.a += (Border.Color.a - pixel.a) * Blend;
                                Result.SetPixel(x, y, pixel);
                            }
                        }
                    }
                }
            }
            Result.Apply();
            return Result;
        }

        /// <summary>
        /// Same rounding and border steps as the copying overload, but written into the given
        /// texture, which is also returned; it must be readable.
        /// </summary>
        public static Texture2D Fillet(ref Texture2D Texture2D, UInt16 R, Border Border = null)
        {
            UInt16[][] Centres = new UInt16[][]
            {
                new UInt16[]
                {
                    (UInt16)(R - 1),
                    (UInt16)(R - 1)
                },
                new UInt16[]
                {
                    (UInt16)(Texture2D.width - R),
                    (UInt16)(R - 1)
                },
                new UInt16[]
                {
                    (UInt16)(R - 1),
                    (UInt16)(Texture2D.height - R)
                },
                new UInt16[]
                {
                    (UInt16)(Texture2D.width - R),
                    (UInt16)(Texture2D.height - R)
                }
            };
            for (UInt16 y = 0; y < Texture2D.height; y++)
            {
                for (UInt16 x = 0; x < Texture2D.width; x++)
                {
                    if (Border != null && (x <= Border.Size || y <= Border.Size || x >= Texture2D.width - Border.Size - 1 || y >= Texture2D.height - Border.Size - 1))
                    {
                        Texture2D.SetPixel(x, y, Border.Color);
                    }
                    for (UInt16 i = 0; i < Centres.Length; i++)
                    {
                        float Inside = (R - 1) - Mathf.Sqrt((x - Centres[i][0]) * (x - Centres[i][0]) + (y - Centres[i][1]) * (y - Centres[i][1]));
                        if (
                                (
                                    !(i == 0 && x < Centres[0][0] && y < Centres[0][1]) &&
                                    !(i == 1 && x > Centres[1][0] && y < Centres[1][1]) &&
                                    !(i == 2 && x < Centres[2][0] && y > Centres[2][1])
                                ) == false ||
                                i == 3 && x > Centres[3][0] && y > Centres[3][1]
                            )
                        {
                            if (Inside < 0)
                            {
                                Color pixel;
                                if (Border != null)
                                {
                                    pixel = Border.Color;
                                }
                                else
                                {
                                    pixel = Texture2D.GetPixel(x, y);
                                }
                                float a = pixel.a * (1f + Inside);
                                if (a < pixel.a)
                                {
                                    pixel.a = a;
                                }
                                Texture2D.SetPixel(x, y, pixel);
                            }
                            else if (Border != null)
                            {
                                Color pixel = Texture2D.GetPixel(x, y);
                                float Blend = 1f - Math.Max(Math.Min(Inside - Border.Size, 1), 0);
                                pixel.r += (Border.Color.r - pixel.r) * Blend;
                                pixel.g += (Border.Color.g - pixel.g) * Blend;
                                pixel.b += (Border.Color.b - pixel.b) * Blend;
                                pixel.a += (Border.Color.a - pixel.a) * Blend;
                                Texture2D.SetPixel(x, y, pixel);
                            }
                        }
                    }
                }
            }
            Texture2D.Apply();
            return Texture2D;
        }

        /// <summary>
        /// Keeps one Line per side in lines, in the order Top, Right, Bottom, Left. The Color and
        /// Size getters report only the top line, while their setters write all four.
        /// </summary>
        public class Border
        {
            public Line[] lines = new Line[4];

            /// <summary>
            /// Sides start with a clear colour and size 0.
            /// </summary>
            public Border()
            {
                Init();
            }

            public Border(UnityEngine.Color Color)
            {
                Init(Color);
            }

            public Border(UnityEngine.Color Color, Byte Size)
            {
                Init(Color);
                lines[0].Size = lines[1].Size = lines[2].Size = lines[3].Size = Size;
            }

            /// <summary>
            /// Replaces all four lines with new ones, dropping any earlier per-side settings.
            /// </summary>
            public void Init()
            {
                lines[0] = new Line();
                lines[1] = new Line();
                lines[2] = new Line();
                lines[3] = new Line();
            }

            public void Init(UnityEngine.Color Color)
            {
                Init();
                lines[0].Color = lines[1].Color = lines[2].Color = lines[3].Color = Color;
            }

            public Line Top
            {
                get { return lines[0]; }
                set { lines[0] = value; }
            }
            public Line Right
            {
                get { return lines[1]; }
                set { lines[1] = value; }
            }
            public Line Bottom
            {
                get { return lines[2]; }
                set { lines[2] = value; }
            }
            public Line Left
            {
                get { return lines[3]; }
                set { lines[3] = value; }
            }

            public UnityEngine.Color Color
            {
                get { return lines[0].Color; }
                set
                {
                    lines[0].Color = value;
                    lines[1].Color = value;
                    lines[2].Color = value;
                    lines[3].Color = value;
                }
            }
            public Byte Size
            {
                get { return lines[0].Size; }
                set
                {
                    lines[0].Size = value;
                    lines[1].Size = value;
                    lines[2].Size = value;
                    lines[3].Size = value;
                }
            }
        }

        public class Line
        {
            public UnityEngine.Color Color = UnityEngine.Color.clear;
            public Byte Size;
        }
    }
}
