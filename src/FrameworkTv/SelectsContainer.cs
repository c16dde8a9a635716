/*
 * A menu container that paints its children like Panel but exposes hooks. RepaintAction runs
 * before and after the paint, and ScrollAction runs first. The child that equals the static
 * SelectControl is drawn between two calls of SelectedControlAction. Child rects are moved by
 * Scroll only while they are drawn and are restored afterwards.
 */
using Framework;
using UnityEngine;

namespace FrameworkTv
{
    /// <summary>
    /// 菜单面板类
    /// </summary>
    class SelectsContainer : Container
    {
        /// <summary>
        /// 菜单面板的重绘事件
        /// </summary>
        public System.Action RepaintAction = () => { };
        /// <summary>
        /// 选中的子控件绘制委托
        /// </summary>
        public System.Action<Control> SelectedControlAction;
        /// <summary>
        /// 滚动时的回调函数
        /// </summary>
        public System.Action ScrollAction = () => { };
        /// <summary>
        /// 预定于 索引
        /// </summary>
        public int Index;
        /// <summary>
        /// 最大行数
        /// </summary>
        public int LineMaxCounts;
        /// <summary>
        /// 选中的控件
        /// </summary>
        public static EventsControl SelectControl = new EventsControl();
        /// <summary>
        /// 当滚动滚动一格父容器相应的也要滚动对应的距离的事件委托
        /// </summary>
        public System.Action ScrollParent;

        /// <summary>
        /// 绘制
        /// </summary>
        override public void Repaint()
        {
            // RepaintAction is called here and again after EndGroup, so one handler sees both the
            // start and the end of each paint.
            RepaintAction();
            // ScrollAction runs before any child is positioned, so a change it makes to Scroll
            // applies to this same frame.
            ScrollAction();
            if (BackgroundImage != null)
            {
                GUI.DrawTexture(Rect, BackgroundImage);
            }
            GUI.BeginGroup(Rect);
            b = 0;
            for (; b < Controls.Count;)
            {
                //判断控件是否需要被绘制
                if (!Controls[b].Hidden)
                {
                    //根据滚动的位移重计算子控件的坐标
                    Controls[b].Rect.x += Scroll.x;
                    Controls[b].Rect.y += Scroll.y;

                    //获取显示坐标
                    Framework.Events.GetShowRect(Controls[b]);

                    //防止Unity引擎抛出错误
                    if (Controls[b].PaintRect.width > 0 && Controls[b].PaintRect.height > 0)
                    {
                        // SelectControl is static, so all SelectsContainer instances compare
                        // against one shared selection.
                        if (SelectControl.Equals(Controls[b]))
                        {
                            // SelectedControlAction has no default value, so it must be assigned
                            // before a matching child is drawn. It runs once before and once after
                            // the child's Repaint, which wraps that paint.
                            SelectedControlAction(Controls[b]);
                            Controls[b].Repaint();//绘制该子控件
                            SelectedControlAction(Controls[b]);
                        }
                        else {
                            Controls[b].Repaint();//绘制该子控件
                        }
                    }
                    //恢复之前的控件坐标
                    Controls[b].Rect.x -= Scroll.x;
                    Controls[b].Rect.y -= Scroll.y;
                }
                b++;
            }
            GUI.EndGroup();
            RepaintAction();
        }
    }
}
