/*
 * Drives the TV-style UI from Unity GUI events. On each Repaint it slides the front window in from
 * the right or out to the right, and paints the window behind during a slide. It then paints the
 * front window, runs queued main-thread actions, and sets focus from the oldest open message box
 * or else the front window. Last, the key saved by the latest KeyUp is applied: Esc closes or
 * quits, arrows move focus, and other keys click the focused control.
 */
using Framework;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FrameworkTv
{
    /// <summary>
    /// UI管理器
    /// </summary>
    class GDI
    {
        /// <summary>
        /// 直接使用Text的字体大小不经过转换
        /// </summary>
        public static bool UseSystemScale;

        /// <summary>
        /// 窗口列表，第一个为当前显示的窗口
        /// </summary>
        public static List<Window> Windows = new List<Window>();

        /// <summary>
        /// Screen size is read once when the type initializes, so later resolution changes are not
        /// picked up.
        /// </summary>
        public static float width = Screen.width, height = Screen.height;

        /// <summary>
        /// GUI宽度，用于缩放UI
        /// </summary>
        public static float GUIWidth, GUIWidthScale, GUIHeight;

        /// <summary>
        /// 必须在主线程执行的操作
        /// Added from download and socket threads while OnGUI takes them, so the queue is thread-safe.
        /// </summary>
        public static System.Collections.Concurrent.BlockingCollection<System.Action> MainThreadActions = new System.Collections.Concurrent.BlockingCollection<System.Action>();
        /// <summary>
        /// Container holding focus this frame, or null when the front window has no select
        /// containers.
        /// </summary>
        public static SelectsContainer SelectContainer;

        /// <summary>
        /// Key from the last KeyUp, applied and reset to None on the next Repaint. Each key acts
        /// once, and only the latest one between repaints counts.
        /// </summary>
        public static KeyCode KeyCode;
        /// <summary>
        /// 在最后一个窗口按下ESC键时执行的操作
        /// </summary>
        public static Action Action4BeforeQuit;

        /// <summary>
        /// Receives each action taken from MainThreadActions.
        /// </summary>
        public static Action Action;

        /// <summary>
        /// 初始化GDI
        /// </summary>
        /// <param name="FrameRate"></param>
        /// <param name="Width">GUI宽度</param>
        public static void Init(int FrameRate, float Width, bool UseSystemScale)
        {
            Application.targetFrameRate = FrameRate;
            // The scale maps the logical GUI width onto the screen: a 1920×1080 screen with Width
            // 1280 gives GUIWidthScale 1.5 and GUIHeight 720. Label.DefaultHeight and the CheckBox
            // textures read this scale when their types initialize, so Init must run before them.
            GUIWidth = Width;
            GUIWidthScale = width / GUIWidth;
            GUIHeight = height / GUIWidthScale;
            GDI.UseSystemScale = UseSystemScale;
        }

        /// <summary>
        /// 清理内存
        /// </summary>
        public static void ClearMemory()
        {
            // Called after a window leaves the list, so that its unused assets are unloaded and a
            // collection runs.
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        public static void OnGUI()
        {
            // All window work happens during the Repaint event; other events only record keys.
            if (Event.current.type == EventType.Repaint)
            {
                // Windows must hold at least one window, and index 0 is the one shown.
                if (Windows[0].Close)
                {
                    // With a single window Close has no effect, so the last window is never
                    // removed here.
                    if (Windows.Count > 1)
                    {
                        if (Windows[0].Rect.x < width - 0.4f)
                        {
                            // Slide out: the gap to the right edge shrinks by 17% per frame plus
                            // one pixel. On a 1000-wide screen x goes 0, 171, about 313, and the
                            // window is dropped once it is within 0.4 of the edge.
                            Windows[0].Rect.x = (width - (width - Windows[0].Rect.x) * 0.83f + 1);
                            // The next window is painted first so it shows behind the one leaving.
                            Windows[1].Repaint();
                        }
                        else
                        {
                            // After removal the next window is in front and is painted below at
                            // its current x.
                            Windows.RemoveAt(0);
                            ClearMemory();
                        }
                    }
                }
                else if (Windows[0].Rect.x != 0)
                {
                    // Slide in: x becomes 83% of itself minus one pixel per frame, for example
                    // 1000, 829, about 687. It only moves while Enter is set.
                    if (Windows[0].Rect.x > 0.4f)
                    {
                        if (Windows[0].Enter)
                        {
                            Windows[0].Rect.x = Windows[0].Rect.x * 0.83f - 1;
                        }
                    }
                    else
                    {
                        // Once the slide ends, windows further back that are marked Close are
                        // dropped. The i-- keeps the element that shifts into slot i from being
                        // skipped.
                        for (byte i = 1; i < Windows.Count; i++)
                        {
                            if (Windows[i].Close)
                            {
                                Windows.RemoveAt(i);
                                ClearMemory();
                                i--;
                            }
                        }
                        // Pinning x to exactly 0 and clearing Enter ends the slide. From then on
                        // keys are recorded and Esc may close this window.
                        Windows[0].Rect.x = 0;
                        Windows[0].Enter = false;
                    }

                    if (Windows.Count > 1)
                    {
                        // The window behind shows through while the front one moves.
                        Windows[1].Repaint();
                    }
                }

                Windows[0].Repaint();

                // TryTake never blocks, so this drains whatever other threads queued before this
                // frame. The actions run on the main thread after the front window is drawn.
                while (MainThreadActions.TryTake(out Action))
                {
                    Action();
                }

                // With no message box, focus comes from the front window's selected container and
                // that container's current Index.
                if (MessageBox.MessageBoxs.Count == 0)
                {
                    // A window without select containers has no focused control, so only Esc acts on it.
                    if (Windows[0].SelectContainers == null || Windows[0].SelectContainers.Length == 0)
                    {
                        SelectContainer = null;
                    }
                    else
                    {
                        SelectContainer = Windows[0].SelectContainers[Windows[0].SelectedId];
                        SelectsContainer.SelectControl = (EventsControl)SelectContainer.Controls[SelectContainer.Index];
                    }
                }
                else
                {
                    // An open message box takes focus and is drawn over the window. MessageBoxs[0]
                    // is the oldest box, so boxes appear one at a time in creation order.
                    SelectContainer = MessageBox.MessageBoxs[0].SelectContainers[MessageBox.MessageBoxs[0].SelectedId];
                    SelectsContainer.SelectControl = (EventsControl)SelectContainer.Controls[SelectContainer.Index];
                    MessageBox.MessageBoxs[0].Repaint();
                }

                // Esc is always handled; other keys need a focused container.
                if (KeyCode == KeyCode.Escape || (KeyCode != KeyCode.None && SelectContainer != null))
                {
                    switch (KeyCode)
                    {
                        case KeyCode.Escape://ESC键
                            // Esc starts closing the front window only after it has finished
                            // entering. On the last window it calls Action4BeforeQuit, which must
                            // be assigned.
                            if (Windows.Count > 1)
                            {
                                if (!Windows[0].Enter)
                                {
                                    Windows[0].Close = true;
                                }
                            }
                            else
                            {
                                Action4BeforeQuit();
                            }
                            break;

                        // Left and Right step the index within the current container and stop at
                        // the first and last control without wrapping.
                        case KeyCode.LeftArrow:
                            if (MessageBox.MessageBoxs.Count == 0)
                            {
                                SelectContainer = Windows[0].SelectContainers[Windows[0].SelectedId];
                            }
                            else
                            {
                                SelectContainer = MessageBox.MessageBoxs[0].SelectContainers[MessageBox.MessageBoxs[0].SelectedId];
                            }
                            if (SelectContainer.Index > 0)
                            {
                                SelectContainer.Index--;
                                SelectsContainer.SelectControl = (EventsControl)SelectContainer.Controls[SelectContainer.Index];
                            }
                            break;

                        case KeyCode.RightArrow:
                            if (MessageBox.MessageBoxs.Count == 0)
                            {
                                SelectContainer = Windows[0].SelectContainers[Windows[0].SelectedId];
                            }
                            else
                            {
                                SelectContainer = MessageBox.MessageBoxs[0].SelectContainers[MessageBox.MessageBoxs[0].SelectedId];
                            }
                            if (SelectContainer.Index < SelectContainer.Controls.Count - 1)
                            {
                                SelectContainer.Index++;
                                SelectsContainer.SelectControl = (EventsControl)SelectContainer.Controls[SelectContainer.Index];
                            }
                            break;

                        case KeyCode.UpArrow:
                            if (MessageBox.MessageBoxs.Count == 0)
                            {
                                SelectContainer = Windows[0].SelectContainers[Windows[0].SelectedId];
                                // LineMaxCounts is the number of controls per row; below 1 the
                                // container is a single line. Up leaves the container when there
                                // is no row above: with 4 per row, index 2 leaves but index 6
                                // becomes 2.
                                if (SelectContainer.LineMaxCounts < 1 || SelectContainer.Index < SelectContainer.LineMaxCounts)
                                {
                                    if (Windows[0].SelectedId > 0)
                                    {
                                        // The previous container keeps its own Index, so focus
                                        // returns to the control last selected there.
                                        Windows[0].SelectedId--;
                                        SelectContainer = Windows[0].SelectContainers[Windows[0].SelectedId];
                                        SelectsContainer.SelectControl = (EventsControl)SelectContainer.Controls[SelectContainer.Index];
                                        // Reaching the first container scrolls its parent back to
                                        // the top-left.
                                        if (Windows[0].SelectedId == 0)
                                        {
                                            SelectContainer.Parent.Scroll.x = 0;
                                            SelectContainer.Parent.Scroll.y = 0;
                                        }
                                        else
                                        {
                                            // Without a ScrollParent handler, the parent scrolls
                                            // just enough to show the container fully. With y 900,
                                            // height 200, a 1000-high parent and Scroll.y 0, the
                                            // bottom overflows, so Scroll.y becomes -100. A
                                            // container above the view is aligned to the top
                                            // instead.
                                            if (SelectContainer.ScrollParent == null)
                                            {
                                                if (SelectContainer.Rect.y + SelectContainer.Parent.Scroll.y < 0)
                                                {
                                                    SelectContainer.Parent.Scroll.y = -SelectContainer.Rect.y;
                                                }
                                                else if (SelectContainer.Rect.y + SelectContainer.Rect.height + SelectContainer.Parent.Scroll.y > SelectContainer.Parent.Rect.height)
                                                {
                                                    SelectContainer.Parent.Scroll.y = -(SelectContainer.Rect.y + SelectContainer.Rect.height - SelectContainer.Parent.Rect.height);
                                                }

                                                if (SelectContainer.Rect.x + SelectContainer.Parent.Scroll.x < 0)
                                                {
                                                    SelectContainer.Parent.Scroll.x = -SelectContainer.Rect.x;
                                                }
                                                else if (SelectContainer.Rect.x + SelectContainer.Rect.width + SelectContainer.Parent.Scroll.x > SelectContainer.Parent.Rect.width)
                                                {
                                                    SelectContainer.Parent.Scroll.x = -(SelectContainer.Rect.x + SelectContainer.Rect.width - SelectContainer.Parent.Rect.width);
                                                }
                                            }
                                            else
                                            {
                                                SelectContainer.ScrollParent();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Moving within a grid changes only Index. SelectControl
                                    // catches up on the next Repaint, when focus is read again.
                                    SelectContainer.Index -= SelectContainer.LineMaxCounts;
                                }
                            }
                            else
                            {
                                // Inside a message box, Up and Down change rows and containers the
                                // same way but never scroll.
                                SelectContainer = MessageBox.MessageBoxs[0].SelectContainers[MessageBox.MessageBoxs[0].SelectedId];
                                if (SelectContainer.LineMaxCounts < 1 || SelectContainer.Index < SelectContainer.LineMaxCounts)
                                {
                                    if (MessageBox.MessageBoxs[0].SelectedId > 0)
                                    {
                                        MessageBox.MessageBoxs[0].SelectedId--;
                                        SelectContainer = MessageBox.MessageBoxs[0].SelectContainers[MessageBox.MessageBoxs[0].SelectedId];
                                        SelectsContainer.SelectControl = (EventsControl)SelectContainer.Controls[SelectContainer.Index];
                                    }
                                }
                                else
                                {
                                    SelectContainer.Index -= SelectContainer.LineMaxCounts;
                                }
                            }
                            break;

                        case KeyCode.DownArrow:
                            if (MessageBox.MessageBoxs.Count == 0)
                            {
                                SelectContainer = Windows[0].SelectContainers[Windows[0].SelectedId];
                                // Down moves one row when a row exists below: with 4 per row and
                                // 10 controls, index 5 goes to 9, while index 6 moves on to the
                                // next container.
                                if (SelectContainer.LineMaxCounts > 0 && SelectContainer.Index + SelectContainer.LineMaxCounts < SelectContainer.Controls.Count)
                                {
                                    SelectContainer.Index += SelectContainer.LineMaxCounts;
                                }
                                else if (Windows[0].SelectedId < Windows[0].SelectContainers.Length - 1)
                                {
                                    Windows[0].SelectedId++;
                                    SelectContainer = Windows[0].SelectContainers[Windows[0].SelectedId];
                                    SelectsContainer.SelectControl = (EventsControl)SelectContainer.Controls[SelectContainer.Index];
                                    // The newly focused container gets the same visibility scroll
                                    // as for Up.
                                    if (SelectContainer.ScrollParent == null)
                                    {
                                        if (SelectContainer.Rect.y + SelectContainer.Parent.Scroll.y < 0)
                                        {
                                            SelectContainer.Parent.Scroll.y = -SelectContainer.Rect.y;
                                        }
                                        else if (SelectContainer.Rect.y + SelectContainer.Rect.height + SelectContainer.Parent.Scroll.y > SelectContainer.Parent.Rect.height)
                                        {
                                            SelectContainer.Parent.Scroll.y = -(SelectContainer.Rect.y + SelectContainer.Rect.height - SelectContainer.Parent.Rect.height);
                                        }

                                        if (SelectContainer.Rect.x + SelectContainer.Parent.Scroll.x < 0)
                                        {
                                            SelectContainer.Parent.Scroll.x = -SelectContainer.Rect.x;
                                        }
                                        else if (SelectContainer.Rect.x + SelectContainer.Rect.width + SelectContainer.Parent.Scroll.x > SelectContainer.Parent.Rect.width)
                                        {
                                            SelectContainer.Parent.Scroll.x = -(SelectContainer.Rect.x + SelectContainer.Rect.width - SelectContainer.Parent.Rect.width);
                                        }
                                    }
                                    else
                                    {
                                        SelectContainer.ScrollParent();
                                    }
                                }
                            }
                            else
                            {
                                SelectContainer = MessageBox.MessageBoxs[0].SelectContainers[MessageBox.MessageBoxs[0].SelectedId];
                                if (SelectContainer.LineMaxCounts > 0 && SelectContainer.Index + SelectContainer.LineMaxCounts < SelectContainer.Controls.Count)
                                {
                                    SelectContainer.Index += SelectContainer.LineMaxCounts;
                                }
                                else if (MessageBox.MessageBoxs[0].SelectedId < MessageBox.MessageBoxs[0].SelectContainers.Length - 1)
                                {
                                    MessageBox.MessageBoxs[0].SelectedId++;
                                    SelectContainer = MessageBox.MessageBoxs[0].SelectContainers[MessageBox.MessageBoxs[0].SelectedId];
                                    SelectsContainer.SelectControl = (EventsControl)SelectContainer.Controls[SelectContainer.Index];
                                }
                            }
                            break;

                        // Home and Menu are ignored.
                        case KeyCode.Home:
                            break;

                        case KeyCode.Menu:
                            break;

                        default:
                            // Any other key clicks the focused control, if it has a handler.
                            if (SelectsContainer.SelectControl.OnClick != null)
                            {
                                SelectsContainer.SelectControl.OnClick();
                            }
                            break;
                    }
                }
                // Cleared on every Repaint, even when no branch used the key.
                KeyCode = KeyCode.None;
            }
            else if (Event.current.isKey && Event.current.type == EventType.KeyUp && !Windows[0].Close && !Windows[0].Enter)
            {
                // Only KeyUp is recorded, and only while the front window is neither closing nor
                // entering. Keys pressed during a slide are dropped.
                KeyCode = Event.current.keyCode;
            }
        }
    }
}
