/*
 * Paints a container's background image and then its visible children inside a GUI group. Each
 * child's Rect is shifted by the scroll offset only while it is placed and drawn.
 */
using UnityEngine;

namespace FrameworkTv
{
    /// <summary>
    /// 提供对控制面板的类
    /// </summary>
    class Panel : Framework.Container
    {
        /// <summary>
        /// 绘制
        /// </summary>
        override public void Repaint()
        {
            if (BackgroundImage != null)
            {
                GUI.DrawTexture(Rect, BackgroundImage);
            }
            GUI.BeginGroup(Rect);
            // b is not a local variable, so it has to be reset to zero at the start of every
            // paint.
            b = 0;
            for (; b < Controls.Count;)
            {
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
                        //绘制该子控件
                        Controls[b].Repaint();
                    }
                    //恢复之前的控件坐标
                    Controls[b].Rect.x -= Scroll.x;
                    // Subtracting the offset again keeps Rect in unscrolled coordinates; otherwise
                    // Scroll would be added once more on every frame.
                    Controls[b].Rect.y -= Scroll.y;
                }
                b++;
            }
            GUI.EndGroup();
        }
    }
}
