/*
 * A container whose children can be dragged with a single touch along either axis, with optional
 * momentum after release and an optional rubber-band overshoot (Waterfall). Scroll.x and Scroll.y
 * hold the content offset, which runs from 0 down to the negative limits kept in Scroll.width and
 * Scroll.height. While a touch inside the panel moves, Repaint claims GDI.TouchControl and adds
 * the touch delta. On release the last step is stored in Inertia and, if OnInertia is set,
 * replayed with decay on later frames. Out-of-range offsets are then snapped or eased back.
 */
using System;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// 面板，支持滚动条
    /// </summary>
    class Panel : ControlContainer
    {
        /// <summary>
        /// Turn horizontal and vertical dragging on, respectively.
        /// </summary>
        public bool ScrollBarX, ScrollBarY;
        /// <summary>
        /// When set, drags past the ends move at one fifth of the finger speed, and overshoot eases
        /// back instead of snapping.
        /// </summary>
        public bool Waterfall;

        public bool OnInertia;
        /// <summary>
        /// x and y hold the touch position from the last moving frame, and width and height hold
        /// the release target. Their difference is the per-frame momentum.
        /// </summary>
        public Rect Inertia;

        /// <summary>
        /// Remaining momentum step per axis during the inertia phase.
        /// </summary>
        float ResistanceX, ResistanceY;

        public Panel()
            : base()
        {
        }

        public override void Repaint()
        {
            // Dragging needs exactly one touch. Any other touch count goes to the inertia and
            // settle path below.
            if ((ScrollBarX || ScrollBarY) && Events.TouchCount == 1)
            {
                // Hit test against the panel's on-screen area, which starts at Events.AbsVector2
                // and has PaintRect's size.
                if (Events.AbsVector2.x < Events.TouchList[0].Cur.x && Events.AbsVector2.x + PaintRect.width > Events.TouchList[0].Cur.x &&
                    Events.AbsVector2.y < Events.TouchList[0].Cur.y && Events.AbsVector2.y + PaintRect.height > Events.TouchList[0].Cur.y)
                {
                    // Children are drawn and offered the touch first; the panel only scrolls when
                    // no control has taken it yet.
                    base.Repaint();
                    if (GDI.TouchControl == null)
                    {
                        if (Events.TouchList[0].phase == TouchPhase.Stationary || Events.TouchList[0].phase == TouchPhase.Moved)
                        {
                            // Remember where the touch is on this frame so the release can measure
                            // the last step.
                            Inertia.x = Events.TouchList[0].Cur.x;
                            Inertia.y = Events.TouchList[0].Cur.y;

                            // Events.V picks the axis: below -3 scrolls horizontally and above 0
                            // scrolls vertically. Either axis also needs content larger than the
                            // panel.
                            if (ScrollBarX && Events.V < -3 && Rect.width < InnerControlRect.width)
                            {
                                GDI.TouchControl = this;
                                if (Waterfall && (Scroll.x >= 0 || Scroll.x <= Scroll.width))
                                {
                                    // Rubber-band drag at one fifth of the finger movement.
                                    Scroll.x += Events.TouchList[0].Delta.x * 0.2f;
                                }
                                else
                                {
                                    // Without Waterfall the offset is clamped to the range from
                                    // Scroll.width to 0. With Scroll.width = -500, a result of
                                    // -520 becomes -500 and a result of 12 becomes 0.
                                    Scroll.x += Events.TouchList[0].Delta.x;
                                    if (Scroll.x > 0)
                                    {
                                        Scroll.x = 0;
                                    }
                                    if (Scroll.x < Scroll.width)
                                    {
                                        Scroll.x = Scroll.width;
                                    }
                                }
                            }

                            if (ScrollBarY && Events.V > 0 && Rect.height < InnerControlRect.height)
                            {
                                GDI.TouchControl = this;
                                if (Waterfall && (Scroll.y >= 0 || Scroll.y <= Scroll.height))
                                {
                                    Scroll.y += Events.TouchList[0].Delta.y * 0.2f;
                                }
                                else
                                {
                                    Scroll.y += Events.TouchList[0].Delta.y;
                                    if (Scroll.y > 0)
                                    {
                                        Scroll.y = 0;
                                    }
                                    if (Scroll.y < Scroll.height)
                                    {
                                        Scroll.y = Scroll.height;
                                    }
                                }
                            }
                        }

                        // On release only the axis chosen by Events.V gets momentum: its target is
                        // the release position. The other axis keeps its target equal to its
                        // start, which gives it zero momentum.
                        if (Events.TouchList[0].phase == TouchPhase.Ended)
                        {
                            if (Events.V > 0)
                            {
                                Inertia.width = Inertia.x;
                                Inertia.height = Events.TouchList[0].Cur.y;
                            }
                            else
                            {
                                Inertia.width = Events.TouchList[0].Cur.x;
                                Inertia.height = Inertia.y;
                            }
                        }
                    }
                }
                else
                {
                    base.Repaint();
                }
            }
            else if (Events.TouchList[0].phase != TouchPhase.Stationary)
            {
                // Reached when no single touch is dragging the panel, unless the first touch entry
                // is Stationary. Momentum only runs when OnInertia is set.
                if (OnInertia)
                {
                    // Momentum continues while either axis is still more than 0.0005 away from its
                    // release target.
                    if (Math.Abs(Inertia.width - Inertia.x) > 0.0005f || Math.Abs(Inertia.height - Inertia.y) > 0.0005f)
                    {
                        if (ScrollBarX)
                        {
                            // Momentum moves the offset only while it lies strictly inside the
                            // range. At or past an end, the offset is pinned to that end.
                            if (Scroll.x < 0)
                            {
                                if (Scroll.x > Scroll.width)
                                {
                                    Scroll.x += Inertia.width - Inertia.x;
                                }
                                else
                                {
                                    Scroll.x = Scroll.width;
                                }
                            }
                            else
                            {
                                Scroll.x = 0;
                            }
                        }
                        if (ScrollBarY)
                        {
                            if (Scroll.y < 0)
                            {
                                if (Scroll.y > Scroll.height)
                                {
                                    Scroll.y += Inertia.height - Inertia.y;
                                }
                                else
                                {
                                    Scroll.y = Scroll.height;
                                }
                            }
                            else
                            {
                                Scroll.y = 0;
                            }
                        }

                        // Each frame the start closes 5% of its gap to the target, so the step
                        // decays geometrically: a 20-pixel step gives 20, 19, 18.05 and so on,
                        // roughly 380 pixels in all. Once the gap is under 1 it is closed
                        // outright, which stops the momentum on the next frame.
                        ResistanceX = Inertia.width - Inertia.x;
                        ResistanceY = Inertia.height - Inertia.y;
                        if (Math.Abs(ResistanceX) < 1)
                        {
                            Inertia.x = Inertia.width;
                        }
                        else
                        {
                            Inertia.x += ResistanceX * 0.05f;
                        }
                        if (Math.Abs(ResistanceY) < 1)
                        {
                            Inertia.y = Inertia.height;
                        }
                        else
                        {
                            Inertia.y += ResistanceY * 0.05f;
                        }
                    }
                }

                // Overshoot eases back by 17% per frame: an offset of 100 past the top becomes 83,
                // then about 68.9. Past the far end, the distance beyond the limit shrinks the
                // same way, but only when the content is at least as large as the panel.
                if (Waterfall)
                {
                    if (Scroll.x > 0)
                    {
                        Scroll.x *= 0.83f;
                    }
                    else if (Scroll.x < Scroll.width && InnerControlRect.width >= Rect.width)
                    {
                        Scroll.x = Scroll.width - (Scroll.width - Scroll.x) * 0.83f;
                    }

                    if (Scroll.y > 0)
                    {
                        Scroll.y *= 0.83f;
                    }
                    else if (Scroll.y < Scroll.height && InnerControlRect.height >= Rect.height)
                    {
                        Scroll.y = Scroll.height - (Scroll.height - Scroll.y) * 0.83f;
                    }
                }
                else
                {
                    // Without Waterfall any overshoot snaps straight back to the nearest end.
                    if (Scroll.x > 0)
                    {
                        Scroll.x = 0;
                    }
                    else if (Scroll.x < Scroll.width && InnerControlRect.width >= Rect.width)
                    {
                        Scroll.x = Scroll.width;
                    }

                    if (Scroll.y > 0)
                    {
                        Scroll.y = 0;
                    }
                    else if (Scroll.y < Scroll.height && InnerControlRect.height >= Rect.height)
                    {
                        Scroll.y = Scroll.height;
                    }
                }

                // Children are drawn after this frame's offsets are settled.
                base.Repaint();
            }
            else
            {
                base.Repaint();
            }
        }
    }
}
