/*
 * Turns Unity touch input, or the left mouse button when no touch is present, into per-frame
 * TouchItem records with top-left-origin coordinates and timestamps in DateTime ticks. GDI.OnGUI
 * calls Update at the start of each repaint, before any control is tested. OnClick then checks
 * whether that frame ended a short, still tap inside a control. If so, it stores the control's
 * handler in GDI.OnClick for GDI to run later. GetShowRect leaves a control's absolute position in
 * the shared AbsVector2, which OnClick reads, so the call order per control decides which position
 * a tap is tested against.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Framework
{
    class Events
    {
        /// <summary>
        /// Tap time limit in DateTime ticks of 100 ns, so 2,000,000 is 0.2 seconds.
        /// </summary>
        public const int MinTickInternal = 2000000;
        public static Byte TouchCount = 0;
        /// <summary>
        /// Vertical minus horizontal distance of touch 0 from where it began: positive for a mostly
        /// vertical drag, negative for a mostly horizontal one. It is reset to 0 only when there is
        /// no touch and no mouse button activity.
        /// </summary>
        public static float V;

        /// <summary>
        /// Positions are screen pixels with y measured down from the top (GDI.height minus Unity's
        /// y). Delta and DeltaTick hold the change since the last Update that saw this touch move,
        /// not since Begin.
        /// </summary>
        public class TouchItem
        {
            public TouchPhase phase = TouchPhase.Stationary;
            public Vector2 Begin = new Vector2();
            public Vector2 Cur = new Vector2();
            public Vector2 Delta = new Vector2();
            public long BeginTick;
            public long CurTick;
            public long DeltaTick;
        }

        /// <summary>
        /// Holds at most two touches; Update creates missing slots for real touches, but the mouse
        /// path uses slot 0 directly and expects GDI.Init to have filled it.
        /// </summary>
        public static TouchItem[] TouchList = new TouchItem[2];

        public static float TouchMaxSize = GDI.width / 8;

        /// <summary>
        /// Mutable struct that hides UnityEngine.Vector2 inside Events; because TouchItem is a
        /// class, its Vector2 fields can be written member by member in place.
        /// </summary>
        public struct Vector2
        {
            public float x;
            public float y;
        }

        /// <summary>
        /// Absolute top-left of the control last measured by GetShowRect.
        /// </summary>
        public static Vector2 AbsVector2;
        public static bool Disable = false;
        private static float ft;

        public struct Rect
        {
            public float x;
            public float y;
            public float width;
            public float height;
        }

        public static void Update()
        {
            TouchCount = (Byte)Input.touchCount;
            if (Input.touchCount > 0)
            {
                // Touches beyond the second are ignored, though TouchCount still reports them.
                for (Byte i = 0; i < TouchCount && i < TouchList.Length; i++)
                {
                    if (TouchList[i] == null)
                    {
                        TouchList[i] = new TouchItem();
                    }
                    TouchList[i].phase = Input.touches[i].phase;
                    // Stationary and Canceled only update phase, keeping positions and timings
                    // from the last move.
                    if (TouchList[i].phase == TouchPhase.Began)
                    {
                        TouchList[i].Begin.x = TouchList[i].Cur.x = Input.touches[i].position.x;
                        TouchList[i].Begin.y = TouchList[i].Cur.y = GDI.height - Input.touches[i].position.y;
                        TouchList[i].BeginTick = TouchList[i].CurTick = DateTime.Now.Ticks;
                        TouchList[i].Delta.x = TouchList[i].Delta.y = TouchList[i].DeltaTick = 0;
                    }
                    else if (TouchList[i].phase == TouchPhase.Moved || TouchList[i].phase == TouchPhase.Ended)
                    {
                        // Ended is handled like Moved so the release position and time are
                        // recorded for OnClick.
                        TouchList[i].Delta.x = Input.touches[i].position.x - TouchList[i].Cur.x;
                        TouchList[i].Delta.y = GDI.height - Input.touches[i].position.y - TouchList[i].Cur.y;
                        TouchList[i].DeltaTick = DateTime.Now.Ticks - TouchList[i].CurTick;
                        TouchList[i].Cur.x = Input.touches[i].position.x;
                        TouchList[i].Cur.y = GDI.height - Input.touches[i].position.y;
                        TouchList[i].CurTick = DateTime.Now.Ticks;
                        // V always follows touch 0, whichever touch moved.
                        V = Math.Abs(TouchList[0].Begin.y - TouchList[0].Cur.y) - Math.Abs(TouchList[0].Begin.x - TouchList[0].Cur.x);
                    }
                }
            }
            else
            {
                // The mouse drives slot 0 with the same Began/Moved/Ended phases. With no button
                // event, phase keeps its last value, often Ended, but TouchCount stays 0, which
                // stops OnClick firing again.
                if (Input.GetMouseButtonDown(0))
                {
                    TouchList[0].phase = TouchPhase.Began;
                    TouchList[0].Begin.x = TouchList[0].Cur.x = Input.mousePosition.x;
                    TouchList[0].Begin.y = TouchList[0].Cur.y = GDI.height - Input.mousePosition.y;
                    TouchList[0].BeginTick = TouchList[0].CurTick = DateTime.Now.Ticks;
                    TouchList[0].Delta.x = TouchList[0].Delta.y = TouchList[0].DeltaTick = 0;
                    TouchCount = 1;
                }
                else if (Input.GetMouseButton(0))
                {
                    TouchList[0].phase = TouchPhase.Moved;
                    TouchList[0].Delta.x = Input.mousePosition.x - TouchList[0].Cur.x;
                    TouchList[0].Delta.y = GDI.height - Input.mousePosition.y - TouchList[0].Cur.y;
                    TouchList[0].DeltaTick = DateTime.Now.Ticks - TouchList[0].CurTick;
                    TouchList[0].Cur.x = Input.mousePosition.x;
                    TouchList[0].Cur.y = GDI.height - Input.mousePosition.y;
                    TouchList[0].CurTick = DateTime.Now.Ticks;
                    V = Math.Abs(TouchList[0].Begin.y - TouchList[0].Cur.y) - Math.Abs(TouchList[0].Begin.x - TouchList[0].Cur.x);
                    TouchCount = 1;
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    TouchList[0].phase = TouchPhase.Ended;
                    TouchList[0].Delta.x = Input.mousePosition.x - TouchList[0].Cur.x;
                    TouchList[0].Delta.y = GDI.height - Input.mousePosition.y - TouchList[0].Cur.y;
                    TouchList[0].DeltaTick = DateTime.Now.Ticks - TouchList[0].CurTick;
                    TouchList[0].Cur.x = Input.mousePosition.x;
                    TouchList[0].Cur.y = GDI.height - Input.mousePosition.y;
                    TouchList[0].CurTick = DateTime.Now.Ticks;
                    TouchCount = 1;
                }
                else
                {
                    V = 0;
                }
            }
        }

        /// <summary>
        /// A tap counts only on the frame touch 0 ends, with exactly one touch, held under
        /// MinTickInternal, moved under 2 pixels per axis, and ending strictly inside AbsVector2
        /// plus PaintRect's size. Example: begin (100, 200), end (101, 200) after 1,500,000 ticks
        /// passes the time and movement checks. The handler is stored, not called, so if several
        /// controls match in one frame the last tested wins.
        /// </summary>
        public static void OnClick(EventsControl Control)
        {
            if (!Disable && !Control.Disable && Control.OnClick != null)
                if (TouchList[0].phase == TouchPhase.Ended)
                    if (TouchCount == 1)
                        if (TouchList[0].CurTick - TouchList[0].BeginTick < MinTickInternal)
                            if (Math.Abs(TouchList[0].Cur.x - TouchList[0].Begin.x) < 2)
                                if (Math.Abs(TouchList[0].Cur.y - TouchList[0].Begin.y) < 2)
                                    if(AbsVector2.x < TouchList[0].Cur.x && AbsVector2.x + Control.PaintRect.width > TouchList[0].Cur.x)
                                        if (AbsVector2.y < TouchList[0].Cur.y && AbsVector2.y + Control.PaintRect.height > TouchList[0].Cur.y)
                                            GDI.OnClick = Control.OnClick;
        }

        /// <summary>
        /// Adds Rect.x and Rect.y up the parent chain, clamping at 0 after each step, so negative
        /// offsets are dropped rather than subtracted. Example: child x -10 under parent x 30 gives
        /// 0, then 30, not 20.
        /// </summary>
        public static void GetAbsVector2(Control Control, ref Vector2 Vector2)
        {
            Vector2.x = Mathf.Max(Control.Rect.x, 0);
            Vector2.y = Mathf.Max(Control.Rect.y, 0);
            while (Control.Parent != null)
            {
                Vector2.x = Mathf.Max(Vector2.x + Control.Parent.Rect.x, 0);
                Vector2.y = Mathf.Max(Vector2.y + Control.Parent.Rect.y, 0);
                Control = Control.Parent;
            }
        }

        /// <summary>
        /// Needs a non-null Parent whose PaintRect is already computed. PaintRect.x and y become
        /// the amount cut from the control's left and top, and width and height what stays visible
        /// within the parent's PaintRect size.
        /// </summary>
        public static void GetShowRect(Control Control)
        {
            GetAbsVector2(Control, ref AbsVector2);
            Control.PaintRect.width = Control.Rect.width;
            Control.PaintRect.height = Control.Rect.height;
            if (Control.Rect.x < 0)
            {
                Control.PaintRect.x = Control.Parent.PaintRect.x - Control.Rect.x;
            }
            else
            {
                Control.PaintRect.x = Mathf.Max(Control.Parent.PaintRect.x - Control.Rect.x, 0);
            }
            if (Control.Rect.y < 0)
            {
                Control.PaintRect.y = Control.Parent.PaintRect.y - Control.Rect.y;
            }
            else
            {
                Control.PaintRect.y = Mathf.Max(Control.Parent.PaintRect.y - Control.Rect.y, 0);
            }
            Control.PaintRect.width -= Control.PaintRect.x;
            Control.PaintRect.height -= Control.PaintRect.y;
            // ft is the control's offset past the parent's cut; when positive, width is trimmed so
            // ft plus width fits the parent's visible width. Example: parent PaintRect x 0, width
            // 100; child x 80, width 50: ft 80, overflow 30, width becomes 20.
            ft = Control.Rect.x - Control.PaintRect.x - Control.Parent.PaintRect.x;
            if (ft > 0)
            {
                if (ft + Control.PaintRect.width > Control.Parent.PaintRect.width)
                {
                    Control.PaintRect.width -= ft + Control.PaintRect.width - Control.Parent.PaintRect.width;
                }
            }
            else
            {
                // The control starts at or before the parent's visible area, so its width is only
                // capped to the parent's.
                if (Control.PaintRect.width > Control.Parent.PaintRect.width)
                {
                    Control.PaintRect.width -= Control.PaintRect.width - Control.Parent.PaintRect.width;
                }
            }
            // Same clipping for the vertical axis.
            ft = Control.Rect.y - Control.PaintRect.y - Control.Parent.PaintRect.y;
            if (ft > 0)
            {
                if (ft + Control.PaintRect.height > Control.Parent.PaintRect.height)
                {
                    Control.PaintRect.height -= ft + Control.PaintRect.height - Control.Parent.PaintRect.height;
                }
            }
            else
            {
                if (Control.PaintRect.height > Control.Parent.PaintRect.height)
                {
                    Control.PaintRect.height -= Control.PaintRect.height - Control.Parent.PaintRect.height;
                }
            }
        }
   }
}
