/*
 * Builds retained-mode controls on top of Unity's immediate-mode GUI: each control keeps its own
 * Rect and draws itself in Repaint. Containers wrap their children in GUI.BeginGroup, so a child's
 * Rect is relative to its parent. The controls cover a frame animation cut from a sprite sheet, a
 * nine-slice background, a check box with a single-select list, and a scrolling container with an
 * optional vertical flow layout. ControlContainer also has an OnGUI pass that descends only into
 * nested containers and TextBox children. The scroll offset is added to child Rects only while
 * drawing and is removed again afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// Cycles through Images at a fixed rate, drawing the current frame over the whole Rect on each
    /// Repaint.
    /// </summary>
    class AnimationImages : EventsControl
    {
        /// <summary>
        /// Filled by the instance SplitTexture2D, which replaces the array through its ref
        /// parameter.
        /// </summary>
        Texture2D[] Images = new Texture2D[0];

        public AnimationImages()
        {

        }

        byte Index;
        /// <summary>
        /// Tick at which the next frame is due; zero means no frame has been timed yet.
        /// </summary>
        long NextFrameTime;
        public override void Repaint()
        {
            base.Repaint();
            // On the first paint the due time is set to now, so the frame advances on the next
            // paint after this one.
            if (NextFrameTime == 0)
            {
                NextFrameTime = DateTime.Now.Ticks;
            }
            if (DateTime.Now.Ticks > NextFrameTime)
            {
                Index++;
                if (Index >= Images.Length)
                {
                    Index = 0;
                }
                // 666666 ticks of 100 ns each is about 66.7 ms, so the animation runs at roughly
                // 15 frames per second whenever Repaint is called often enough.
                NextFrameTime = DateTime.Now.Ticks + 666666;
            }
            if (Images[Index] == null)
            {
                Debug.Log(Index);
                return;
            }
            GUI.DrawTexture(Rect, Images[Index]);
        }
        /// <summary>
        /// Cuts a sheet into tiles from the top-left corner, left to right and then row by row
        /// downward, because GetPixels counts y from the bottom. The tiles at the right edge and on
        /// the last row are cut smaller to fit. The result is stored through Texture2Ds and also
        /// returned. Width and Height are local copies, so changing them here does not affect the
        /// caller.
        /// </summary>
        public static Texture2D[] SplitTexture2D(Texture2D Texture2D, int Width, int Height, ref Texture2D[] Texture2Ds)
        {
            // y starts at the top row. If Height exceeds the texture height, y is negative, the
            // loop never runs, and the returned array holds only nulls.
            int x = 0, y = Texture2D.height - Height, a, index = 0, c;
            // Example: a 100x70 sheet with 40x30 tiles gives ceil(2.5)*ceil(2.33) = 3*3 = 9 slots.
            Texture2Ds = new Texture2D[Mathf.CeilToInt(Texture2D.width / (float)Width) * Mathf.CeilToInt(Texture2D.height / (float)Height)];
            while (y >= 0)
            {
                c = Width;
                while (x < Texture2D.width)
                {
                    // In the 100-wide example, the third tile starts at x=80, so a=20 and that
                    // tile is only 20 wide.
                    a = Texture2D.width - x;
                    if (a < Width)
                    {
                        Width = a;
                    }
                    Texture2Ds[index] = new Texture2D(Width, Height);
                    Texture2Ds[index].SetPixels(Texture2D.GetPixels(x, y, Width, Height));
                    Texture2Ds[index].Apply();
                    index++;
                    x += Width;
                }
                x = 0;
                // Restores the full tile width that was shrunk for the right-edge tile, so the
                // next row starts at full width.
                Width = c;

                // With the 100x70 example, rows are cut at y=40 and y=10. Then y=10 is less than
                // 30, so the last row is cut at y=0 with Height=10. After that, y==0 ends the
                // loop.
                if (y == 0)
                {
                    return Texture2Ds;
                }
                else if (y < Height)
                {
                    Height = y;
                    y = 0;
                }
                else
                {
                    y -= Height;
                }
            }
            return Texture2Ds;
        }
        /// <summary>
        /// Splits a sheet straight into this control's frame list.
        /// </summary>
        public Texture2D[] SplitTexture2D(Texture2D Texture2D, int Width, int Height)
        {
            return SplitTexture2D(Texture2D, Width, Height, ref this.Images);
        }
    }

    /// <summary>
    /// Draws BackgroundImage as a nine-slice: the four corners keep their size while the edges and
    /// the center stretch to fill Rect.
    /// </summary>
    class BackGround : EventsControl
    {
        public T2dAndRect[] T2dAndRects;
        /// <summary>
        /// This field hides the one declared on Control, so Control.Repaint does not draw it.
        /// </summary>
        public Texture2D BackgroundImage;
        public BackGround()
        {

        }
        /// <summary>
        /// Setting true cuts BackgroundImage into nine textures and lays them out. Setting false
        /// drops them. When no image is assigned, either value does nothing.
        /// </summary>
        public bool SlicedBGI
        {
            set
            {
                if (BackgroundImage != null)
                {
                    if (value)
                    {
                        T2dAndRects = new T2dAndRect[9];
                        for (byte i = 0; i < T2dAndRects.Length; i++)
                        {
                            T2dAndRects[i] = new T2dAndRect();
                        }
                        // Slots 0 to 3 are the corners, each half the image's width and height.
                        // Their Rect x and y stay at zero until BGIMapsRect runs.
                        for (byte i = 0; i < 4; i++)
                        {
                            T2dAndRects[i].Texture2D = new Texture2D(BackgroundImage.width / 2, BackgroundImage.height / 2);
                            T2dAndRects[i].Rect.width = T2dAndRects[i].Texture2D.width;
                            T2dAndRects[i].Rect.height = T2dAndRects[i].Texture2D.height;
                        }
                        // Slots 4 and 5 are 1-pixel-wide columns as tall as a corner, stretched
                        // sideways for the top and bottom edges.
                        for (byte i = 4; i < 6; i++)
                        {
                            T2dAndRects[i].Texture2D = new Texture2D(1, T2dAndRects[0].Texture2D.height);
                            T2dAndRects[i].Rect.height = T2dAndRects[i].Texture2D.height;
                        }
                        // Slots 6 and 7 are 1-pixel-high rows as wide as a corner, stretched
                        // vertically for the left and right edges.
                        for (byte i = 6; i < 8; i++)
                        {
                            T2dAndRects[i].Texture2D = new Texture2D(T2dAndRects[0].Texture2D.width, 1);
                            T2dAndRects[i].Rect.width = T2dAndRects[i].Texture2D.width;
                        }
                        // Slot 8 is a single pixel that fills the center.
                        T2dAndRects[8].Texture2D = new Texture2D(1, 1);
                        // GetPixels counts y from the bottom. Slot 0 is therefore the top-left
                        // corner, 1 the top-right, 2 the bottom-left and 3 the bottom-right.
                        T2dAndRects[0].Texture2D.SetPixels(BackgroundImage.GetPixels(0, BackgroundImage.height - T2dAndRects[0].Texture2D.height, T2dAndRects[0].Texture2D.width, T2dAndRects[0].Texture2D.height));
                        T2dAndRects[1].Texture2D.SetPixels(BackgroundImage.GetPixels(BackgroundImage.width - T2dAndRects[1].Texture2D.width, BackgroundImage.height - T2dAndRects[1].Texture2D.height, T2dAndRects[1].Texture2D.width, T2dAndRects[1].Texture2D.height));
                        T2dAndRects[2].Texture2D.SetPixels(BackgroundImage.GetPixels(0, 0, T2dAndRects[2].Texture2D.width, T2dAndRects[2].Texture2D.height));
                        T2dAndRects[3].Texture2D.SetPixels(BackgroundImage.GetPixels(BackgroundImage.width - T2dAndRects[3].Texture2D.width, 0, T2dAndRects[3].Texture2D.width, T2dAndRects[3].Texture2D.height));

                        // The edge strips are sampled at the column or row just inside the right
                        // or top corner.
                        T2dAndRects[4].Texture2D.SetPixels(BackgroundImage.GetPixels(BackgroundImage.width - T2dAndRects[0].Texture2D.width, BackgroundImage.height - T2dAndRects[4].Texture2D.height, T2dAndRects[4].Texture2D.width, T2dAndRects[4].Texture2D.height));
                        T2dAndRects[5].Texture2D.SetPixels(BackgroundImage.GetPixels(BackgroundImage.width - T2dAndRects[2].Texture2D.width, 0, T2dAndRects[5].Texture2D.width, T2dAndRects[5].Texture2D.height));
                        T2dAndRects[6].Texture2D.SetPixels(BackgroundImage.GetPixels(0, BackgroundImage.height - T2dAndRects[2].Texture2D.height, T2dAndRects[6].Texture2D.width, T2dAndRects[6].Texture2D.height));
                        T2dAndRects[7].Texture2D.SetPixels(BackgroundImage.GetPixels(BackgroundImage.width - T2dAndRects[7].Texture2D.width, BackgroundImage.height - T2dAndRects[3].Texture2D.height, T2dAndRects[7].Texture2D.width, T2dAndRects[7].Texture2D.height));
                        T2dAndRects[8].Texture2D.SetPixels(BackgroundImage.GetPixels(T2dAndRects[2].Texture2D.width, T2dAndRects[2].Texture2D.height, T2dAndRects[8].Texture2D.width, T2dAndRects[8].Texture2D.height));
                        // Apply uploads the pixels written by SetPixels; until it runs, the
                        // textures draw without them.
                        T2dAndRects[0].Texture2D.Apply();
                        T2dAndRects[1].Texture2D.Apply();
                        T2dAndRects[2].Texture2D.Apply();
                        T2dAndRects[3].Texture2D.Apply();
                        T2dAndRects[4].Texture2D.Apply();
                        T2dAndRects[5].Texture2D.Apply();
                        T2dAndRects[6].Texture2D.Apply();
                        T2dAndRects[7].Texture2D.Apply();
                        T2dAndRects[8].Texture2D.Apply();
                        BGIMapsRect();
                    }
                    else
                    {
                        T2dAndRects = null;
                    }
                }
            }
        }
        /// <summary>
        /// Positions the pieces inside the current Rect, so it has to run again whenever Rect is
        /// resized. Example: 32x32 corners in a 200x100 Rect put the right column at x=168 and the
        /// bottom row at y=68, with stretched middles 136 wide and 36 high.
        /// </summary>
        public void BGIMapsRect()
        {
            T2dAndRects[1].Rect.x = T2dAndRects[7].Rect.x = T2dAndRects[3].Rect.x = Rect.width - T2dAndRects[1].Rect.width;
            T2dAndRects[2].Rect.y = T2dAndRects[5].Rect.y = T2dAndRects[3].Rect.y = Rect.height - T2dAndRects[2].Rect.height;

            T2dAndRects[4].Rect.x = T2dAndRects[8].Rect.x = T2dAndRects[5].Rect.x = T2dAndRects[0].Rect.width;
            T2dAndRects[6].Rect.y = T2dAndRects[8].Rect.y = T2dAndRects[7].Rect.y = T2dAndRects[0].Rect.height;

            T2dAndRects[4].Rect.width = T2dAndRects[8].Rect.width = T2dAndRects[5].Rect.width = Rect.width - T2dAndRects[0].Rect.width * 2;
            T2dAndRects[6].Rect.height = T2dAndRects[8].Rect.height = T2dAndRects[7].Rect.height = Rect.height - T2dAndRects[0].Rect.height * 2;
        }
        /// <summary>
        /// The center is drawn first so the corners and edges cover it. The group makes the piece
        /// Rects relative to this control.
        /// </summary>
        public override void Repaint()
        {
            base.Repaint();
            GUI.BeginGroup(Rect);
            GUI.DrawTexture(T2dAndRects[8].Rect, T2dAndRects[8].Texture2D);
            GUI.DrawTexture(T2dAndRects[0].Rect, T2dAndRects[0].Texture2D);
            GUI.DrawTexture(T2dAndRects[1].Rect, T2dAndRects[1].Texture2D);
            GUI.DrawTexture(T2dAndRects[2].Rect, T2dAndRects[2].Texture2D);
            GUI.DrawTexture(T2dAndRects[3].Rect, T2dAndRects[3].Texture2D);
            GUI.DrawTexture(T2dAndRects[4].Rect, T2dAndRects[4].Texture2D);
            GUI.DrawTexture(T2dAndRects[5].Rect, T2dAndRects[5].Texture2D);
            GUI.DrawTexture(T2dAndRects[6].Rect, T2dAndRects[6].Texture2D);
            GUI.DrawTexture(T2dAndRects[7].Rect, T2dAndRects[7].Texture2D);
            GUI.EndGroup();
        }
    }

    /// <summary>
    /// A square box followed by a Label; a click toggles Checked.
    /// </summary>
    class CheckBox : EventsControl
    {
        /// <summary>
        /// These textures are static, so they are built once and shared by every check box. Their
        /// sizes scale with GDI.GUIWidthScale and Global.FontSize.
        /// </summary>
        static Texture2D CheckedT2D = Global.Fillet(Global.Color2Texture2D(Global.ForeColor, (ushort)Mathf.Round(GDI.GUIWidthScale / 2 * Global.FontSize), (ushort)Mathf.Round(GDI.GUIWidthScale / 2 * Global.FontSize)), (ushort)Mathf.Round(GDI.GUIWidthScale / 4 * Global.FontSize));
        static Texture2D UnCheckedT2D = Global.Fillet(Global.Color2Texture2D(Color.clear, (ushort)Mathf.Round(GDI.GUIWidthScale * Global.FontSize), (ushort)Mathf.Round(GDI.GUIWidthScale * Global.FontSize)), (ushort)Mathf.Round(GDI.GUIWidthScale / 2 * Global.FontSize), new Global.Border(Global.ForeColor, Global.LineSizeB));
        public Label Label;
        Rect CheckedT2DRect, UnCheckedT2DRect;
        public bool Checked;

        public CheckBox()
        {
            Label = new Label();
            // Rect is a struct, so this takes a copy of the label's size. The label is then moved
            // right by one height, which leaves a square for the box.
            Rect = Label.Rect;
            Label.Rect.x = Rect.height;
            Rect.width += Label.Rect.x;
            Label.Text = "CheckBox";
            // The box is centered horizontally in that square and the mark is centered in the box.
            // Example: height 30, box 24, mark 12 give the box x=3 and the mark x=9, y=6, so both
            // are centered at 15,12.
            UnCheckedT2DRect = new Rect((Rect.height - UnCheckedT2D.width) / 2, 0, UnCheckedT2D.width, UnCheckedT2D.height);
            CheckedT2DRect = new Rect((Rect.height - CheckedT2D.height) / 2, (UnCheckedT2DRect.height - CheckedT2D.height) / 2, CheckedT2D.width, CheckedT2D.height);
            // This assignment replaces any earlier OnClick handler.
            OnClick = delegate()
            {
                Checked = !Checked;
            };
        }

        public override void Repaint()
        {
            // The tap test and the background come first, so the background lies under the box.
            base.Repaint();
            // Inside the group the box, the mark and the label are all placed relative to this
            // control.
            GUI.BeginGroup(Rect);
            GUI.DrawTexture(UnCheckedT2DRect, UnCheckedT2D);
            if (Checked)
            {
                GUI.DrawTexture(CheckedT2DRect, CheckedT2D);
            }
            Label.Repaint();
            GUI.EndGroup();
        }
    }
    /// <summary>
    /// Holds check boxes; when MultSelect is false, clicking one clears every child and checks only
    /// that one.
    /// </summary>
    class CheckBoxList : ControlContainer
    {
        bool MultSelect;

        public CheckBoxList(bool MultSelect)
        {
            this.MultSelect = MultSelect;
        }
        /// <summary>
        /// Here the handler is added with +=, so the box's own toggle runs first and the clear-all
        /// runs after it. The clicked box always ends up checked. Every child must be a CheckBox,
        /// or the cast in the handler throws.
        /// </summary>
        public void AddChild(CheckBox CheckBox)
        {
            // The cast picks the Container.AddChild overload instead of calling this method again.
            AddChild(CheckBox as Control);
            if (MultSelect)
            {

            }
            else
            {
                CheckBox.OnClick += delegate()
                {
                    for (byte i = 0; i < Controls.Count; i++)
                    {
                        ((CheckBox)Controls[i]).Checked = false;
                    }
                    CheckBox.Checked = true;
                };
            }
        }
        public void AddChild(CheckBox[] CheckBoxs)
        {
            for (byte j = 0; j < CheckBoxs.Length; j++)
            {
                AddChild(CheckBoxs[j] as Control);
                if (MultSelect)
                {

                }
                else
                {
                    // Gives each handler its own copy of the index. The loop variable j is shared
                    // by all iterations, so handlers that captured it would all read its final
                    // value.
                    byte I = j;
                    // Unlike the single overload, = replaces the toggle handler, but the result is
                    // the same: the clicked box ends up checked alone.
                    CheckBoxs[j].OnClick = delegate ()
                    {
                        for (byte i = 0; i < Controls.Count; i++)
                        {
                            ((CheckBox)Controls[i]).Checked = false;
                        }
                        CheckBoxs[I].Checked = true;
                    };
                }
            }
        }
    }

    /// <summary>
    /// Draws its children in list order inside a group, so their Rects are relative to this
    /// control.
    /// </summary>
    class Container : EventsControl
    {
        public List<Control> Controls = new List<Control>();
        public Container()
        {

        }
        /// <summary>
        /// Also records this container as the child's Parent.
        /// </summary>
        public void AddChild(Control Control)
        {
            Control.Parent = this;
            Controls.Add(Control);
        }
        /// <summary>
        /// An instance field used as the loop index by the drawing passes here and in
        /// ControlContainer.
        /// </summary>
        public ushort b;
        /// <summary>
        /// x and y hold the scroll offset; ControlContainer.Repaint stores the content overflow in
        /// width and height.
        /// </summary>
        public Rect Scroll;
        public override void Repaint()
        {
            base.Repaint();
            GUI.BeginGroup(Rect);
            for (b = 0; b < Controls.Count; b++)
            {
                Controls[b].Repaint();
            }
            GUI.EndGroup();
        }
    }

    /// <summary>
    /// A container that scrolls its children, skips those that are hidden or not visible, and can
    /// stack children vertically.
    /// </summary>
    class ControlContainer : Container
    {
        /// <summary>
        /// Bounding size of the children's unscrolled Rects, rebuilt on each Repaint.
        /// </summary>
        public Rect InnerControlRect;
        public float Spacing;
        /// <summary>
        /// Children after this index are stacked under the previous child. The default
        /// ushort.MaxValue can never be exceeded, so stacking is off.
        /// </summary>
        public ushort FlowLayoutIndex = ushort.MaxValue;
        public ControlContainer()
        {

        }
        /// <summary>
        /// Descends only into ControlContainer and TextBox children, with the same scroll offset
        /// and visibility test that Repaint uses.
        /// </summary>
        public void OnGUI()
        {
            GUI.BeginGroup(Rect);
            for (b = 0; Controls.Count > b; b++)
            {
                if ((Controls[b] is ControlContainer || Controls[b] is TextBox))
                {
                    if (!Controls[b].Hidden)
                    {
                        // The offset is added only for the visibility test and the call, then
                        // removed, so the stored Rect stays in content space.
                        Controls[b].Rect.x += Scroll.x;
                        Controls[b].Rect.y += Scroll.y;
                        Events.GetShowRect(Controls[b]);
                        if (Controls[b].PaintRect.width > 0 && Controls[b].PaintRect.height > 0)
                        {
                            // While Events.Disable is set, the child runs with GUI.enabled false,
                            // and GUI.enabled is set back to true afterwards.
                            if (Events.Disable)
                            {
                                GUI.enabled = false;
                                if (Controls[b] is TextBox)
                                    (Controls[b] as TextBox).OnGUI();
                                else
                                    (Controls[b] as ControlContainer).OnGUI();
                                GUI.enabled = true;
                            }
                            else
                            {
                                if (Controls[b] is TextBox)
                                    (Controls[b] as TextBox).OnGUI();
                                else
                                    (Controls[b] as ControlContainer).OnGUI();
                            }
                        }
                        Controls[b].Rect.x -= Scroll.x;
                        Controls[b].Rect.y -= Scroll.y;
                    }
                }
            }
            GUI.EndGroup();
        }
        public override void Repaint()
        {
            // Only the tap test and background of the base classes: Container.Repaint would draw
            // the children a second time, unscrolled.
            Events.OnClick(this);
            if (BackgroundImage != null) { GUI.DrawTexture(Rect, BackgroundImage); }
            // Starting from 1, the extent is rebuilt from every child, including hidden ones.
            InnerControlRect.width = 1;
            InnerControlRect.height = 1;
            GUI.BeginGroup(Rect);
            for (b = 0; Controls.Count > b; b++)
            {
                // Example: FlowLayoutIndex 0 and Spacing 5, with child 0 at y=0 and 20 high, put
                // child 1 at y=25. This uses the previous child's Rect after its scroll offset was
                // removed.
                if (b > FlowLayoutIndex)
                {
                    Controls[b].Rect.y = Controls[b - 1].Rect.y + Controls[b - 1].Rect.height + Spacing;
                }
                if (!Controls[b].Hidden)
                {
                    Controls[b].Rect.x += Scroll.x;
                    Controls[b].Rect.y += Scroll.y;
                    // A child is drawn only when the PaintRect it has after Events.GetShowRect has
                    // area.
                    Events.GetShowRect(Controls[b]);
                    if (Controls[b].PaintRect.width > 0 && Controls[b].PaintRect.height > 0)
                    {
                        Controls[b].Repaint();
                    }
                    Controls[b].Rect.x -= Scroll.x;
                    Controls[b].Rect.y -= Scroll.y;
                }
                // InnerControlRect.x and y are never set here, so they stay at their current
                // values, which is zero unless set elsewhere.
                if (Controls[b].Rect.x + Controls[b].Rect.width > InnerControlRect.width)
                {
                    InnerControlRect.width = Controls[b].Rect.x + Controls[b].Rect.width - InnerControlRect.x;
                }
                if (Controls[b].Rect.y + Controls[b].Rect.height > InnerControlRect.height)
                {
                    InnerControlRect.height = Controls[b].Rect.y + Controls[b].Rect.height - InnerControlRect.y;
                }
            }
            GUI.EndGroup();
            // Becomes negative by the amount the children overflow. Example: a 100-high Rect whose
            // content reaches y=250 gives Scroll.height = -150.
            Scroll.width = Rect.width - InnerControlRect.width;
            Scroll.height = Rect.height - InnerControlRect.height;
        }
    }

    /// <summary>
    /// Base of all controls: a Rect in the parent's coordinates, an optional background and a
    /// Hidden flag that containers check before drawing.
    /// </summary>
    class Control
    {
        public Texture2D BackgroundImage;
        /// <summary>
        /// Containers read PaintRect after Events.GetShowRect to decide whether a child is drawn at
        /// all.
        /// </summary>
        public Rect Rect, PaintRect;
        public bool Hidden;
        public Container Parent;
        public Control()
        {

        }
        /// <summary>
        /// Stretches the background over the whole Rect.
        /// </summary>
        public virtual void Repaint()
        {
            if (BackgroundImage != null)
            {
                GUI.DrawTexture(Rect, BackgroundImage);
            }
        }
    }
}
