/*
 * Control that, on every repaint, runs the tap test on itself before drawing.
 */
using System;
using UnityEngine;

namespace Framework
{
    class EventsControl: Control
    {
        public Action OnClick;
        public Boolean Disable;
        public override void Repaint()
        {
            Events.OnClick(this);
            base.Repaint();
        }
    }
}
