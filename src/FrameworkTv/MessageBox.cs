/*
 * A full-screen panel, sized to GDI.width by GDI.height, that adds each new instance to the static
 * MessageBoxs list as it is constructed.
 */
using UnityEngine;

namespace FrameworkTv
{
    class MessageBox : Panel
    {
        public static System.Collections.Generic.List<MessageBox> MessageBoxs = new System.Collections.Generic.List<MessageBox>();
        public MessageBox()
        {
            PaintRect.width = Rect.width = GDI.width;
            PaintRect.height = Rect.height = GDI.height;
            MessageBoxs.Add(this);
        }
        public byte SelectedId = 0;//选项卡Id
        public SelectsContainer[] SelectContainers = new SelectsContainer[1];
    }
}
