/*
 * A full-screen window that puts itself first in GDI.Windows. If another window is already listed,
 * it starts one screen width to the right.
 */
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// 窗口。
    /// </summary>
    class Window : ControlContainer
    {
        public bool Close;
        public bool Enter = true;

        public Window()
        {
            Rect.width = PaintRect.width = GDI.width;
            Rect.height = PaintRect.height = GDI.height;
            if (GDI.Windows.Count > 0)
            {
                Rect.x = Rect.width;
            }
            GDI.Windows.Insert(0, this);
        }
    }
}
