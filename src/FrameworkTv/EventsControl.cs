/*
 * Replaces the base Repaint with a plain draw of BackgroundImage stretched over Rect, skipped when
 * no image is set.
 */
using Framework;
using UnityEngine;

namespace FrameworkTv
{
    class EventsControl : Framework.EventsControl
    {
        public EventsControl()
            : base()
        {
        }

        public override void Repaint()
        {
            if (BackgroundImage != null)
            {
                GUI.DrawTexture(Rect, BackgroundImage);
            }
        }
    }
}
