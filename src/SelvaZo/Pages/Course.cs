/*
 * Shows one course's content box centred below the header, with a single selectable start control.
 * Its selection callback runs on alternating calls. One call lowers or raises GUI alpha by 0.01
 * between 0.5 and 1; the next restores full opacity, giving a pulsing highlight.
 */
using SelvaZo.Controls;
using FrameworkTv;
using UnityEngine;

namespace SelvaZo.Pages
{
    class Course : Window
    {
        public Course(LitJson.JsonData JSonData)
        {
            BackgroundImage = Home.Cttbg;
            AddChild(Home.Logo);

            var C = new CttBox(JSonData);

            AddChild(C);
            C.Rect.x = (Rect.width - C.Rect.width) / 2;
            C.Rect.y = Home.Header.Rect.height + GDI.GUIWidthScale * 60;

            SelectContainers = new SelectsContainer[1];
            SelectContainers[0] = new SelectsContainer();
            C.AddChild(SelectContainers[0]);
            SelectContainers[0].Rect.size = C.Rect.size;
            Color Color = Color.white;
            float Scale = 1;
            bool b = true;
            bool B = false;
            SelectContainers[0].SelectedControlAction = (SelectedControl) =>
            {
                if (B)
                {
                    B = false;
                    Color.a = 1;
                    GUI.color = Color;
                }
                else
                {
                    B = true;
                    // Reverses direction at either bound. Since Scale starts at 1, the first call
                    // fades.
                    if (Scale >= 1)
                    {
                        b = false;
                    }
                    else if (Scale <= 0.5F)
                    {
                        b = true;
                    }
                    if (b)
                    {
                        Scale += 0.01F;
                    }
                    else
                    {
                        Scale -= 0.01F;
                    }

                    Color.a = Scale;
                    GUI.color = Color;
                }
            };
            SelectContainers[0].AddChild(CttBox.start);
        }
    }
}
