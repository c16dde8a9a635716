/*
 * Stacks its controls in a column on every repaint. The first control keeps its y, and each later
 * one goes below the previous with a small gap, so rows that change height stay stacked.
 */
using FrameworkTv;
using UnityEngine;

namespace SelvaZo.Pages
{
    class CommentList : SelectsContainer
    {
		byte previousIndex = 0, currentIndex = 0;
		float padding = GDI.GUIWidthScale * 2;

		public CommentList()
		{
		}

		public override void Repaint()
		{
			previousIndex = 0;
			currentIndex = 0;
			for (; currentIndex < Controls.Count;)
			{
				if (currentIndex > 0)
				{
					Controls[currentIndex].Rect.y = Controls[previousIndex].Rect.y + Controls[previousIndex].Rect.height + padding;
					previousIndex++;
				}
				currentIndex++;
			}
			base.Repaint();
		}
    }
}
