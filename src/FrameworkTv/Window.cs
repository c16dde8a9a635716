using UnityEngine;

namespace FrameworkTv
{
    /// <summary>
    /// 窗口类 管理子控件的显示
    /// </summary>
    class Window : Panel
    {
        /// <summary>
        /// 选项卡
        /// </summary>
        public SelectsContainer[] SelectContainers;
        /// <summary>
        /// 选项卡Id
        /// </summary>
        public byte SelectedId = 0;
        /// <summary>
        /// 是否要在显示窗口时把焦点给第一个控件？
        /// </summary>
        public bool Enter = true;
        /// <summary>
        /// 构造
        /// </summary>
        public Window()
        {
            PaintRect.width = Rect.width = GDI.width;
            PaintRect.height = Rect.height = GDI.height;
            // Any window after the first starts one width to the right, just off screen; the
            // newest window is inserted at index 0.
            if (GDI.Windows.Count > 0)
            {
                Rect.x = Rect.width;
            }
            GDI.Windows.Insert(0, this);
        }

        /// <summary>
        /// 是否可以被关闭?
        /// </summary>
        public bool Close;
    }
}
