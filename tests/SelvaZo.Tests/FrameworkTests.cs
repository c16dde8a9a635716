/*
 * Tests the Framework (touch) and FrameworkTv (key) UI libraries directly, building windows and
 * controls in code and calling OnGUI for each frame as a host would. Each test first resets the
 * libraries' static state with TouchWindow or TvWindow, which also chooses the OnGUI that Frame
 * calls. Mouse, touch and typed input is set on Input, and keys are passed to Frame. Results are
 * read from the controls or from GUI.Drawn, which holds what the last Repaint drew. The Global
 * texture helpers are tested on their own by comparing pixels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace SelvaZo.Tests
{
    using Framework;
    using Tv = FrameworkTv;

    /// <summary>
    /// The UI libraries as another program uses them: Framework (touch) and the parts of
    /// FrameworkTv the app does not use, fed input through the engine stand-in frame by frame.
    /// </summary>
    public class FrameworkTests
    {
        /// <summary>
        /// Mouse and touch positions count y up from the bottom, while rects count from the top, so
        /// the helpers flip y with this height. It matches the 1080 resolution set below.
        /// </summary>
        const float ScreenHeight = 1080;
        /// <summary>
        /// This is the OnGUI set up by the last TouchWindow or TvWindow call. Frame calls it, so a
        /// test must create its window first.
        /// </summary>
        static Action OnGUI;

        /// <summary>
        /// A fresh Framework window: the theme set, no other windows, boxes, pending click or
        /// input. The screen and scale are the app's (its tests share the process, and the
        /// libraries read them once).
        /// </summary>
        static Window TouchWindow()
        {
            Screen.SetResolution(1920, 1080, true);
            Global.FontSize = 32;
            Global.TitleFontSize = 48;
            Global.ForeColor = Color.black;
            Global.TitleForeColor = Color.white;
            // All three window background textures are set to Global.White.
            Global.TitleBackT2d = Global.WindowColorT2D = Global.BlackAlphaT2d = Global.White;
            Global.LineSizeF = Global.LineSizeB = 2;
            GDI.Init(60, 1920, false);
            // Windows, queued main-thread actions and message boxes are static lists, so leftovers
            // from an earlier test are cleared here.
            GDI.Windows.Clear();
            GDI.MainThreadActions.Clear();
            MessageBox.MessageBoxs.Clear();
            GDI.OnClick = GDI.Action4BeforeQuit = null;
            GDI.OnlyESC = false;
            OnGUI = GDI.OnGUI;
            // The constructor puts the window into GDI.Windows (Second in the quit test shows
            // this), so after the clear it is the only window.
            return new Window();
        }

        /// <summary>A fresh FrameworkTv window with the app's theme, taking keys at once.</summary>
        static Tv.Window TvWindow()
        {
            Screen.SetResolution(1920, 1080, true);
            Tv.GDI.Init(60, 1920, false);
            // Conf.Init applies the app's theme, which FrameworkTv controls draw with.
            Conf.Init();
            Tv.GDI.Windows.Clear();
            // This queue has no Clear call here, so it is emptied with TryTake until nothing is
            // left.
            while (Tv.GDI.MainThreadActions.TryTake(out _)) { }
            Tv.MessageBox.MessageBoxs.Clear();
            // Setting KeyCode.None means a key left by an earlier test is not acted on.
            Tv.GDI.KeyCode = KeyCode.None;
            OnGUI = Tv.GDI.OnGUI;
            // A window made without this, such as Second in the Tv checkbox test, starts with
            // Enter true and clears it only after frames have passed.
            return new Tv.Window { Enter = false };
        }

        /// <summary>One frame as a host runs it: Layout, KeyUp for a key, Repaint; then the frame's input is cleared.</summary>
        static void Frame(KeyCode Key = KeyCode.None)
        {
            // Layout comes first, then KeyUp only when a key is given, then Repaint. GUI.Drawn is
            // cleared just before Repaint, so afterwards it holds only this frame's Repaint
            // drawing, which TapOn and the asserts read.
            Event.current = new Event { type = EventType.Layout };
            OnGUI();
            if (Key != KeyCode.None)
            {
                Event.current = new Event { type = EventType.KeyUp, keyCode = Key };
                OnGUI();
            }
            GUI.Drawn.Clear();
            Event.current = new Event { type = EventType.Repaint };
            OnGUI();
            // One-frame input is reset so a press, touch or typed text acts only in the frame it
            // was set for. mousePosition is left as it is.
            Input.MouseDown = Input.MouseHeld = Input.MouseUp = false;
            Input.touches = new Touch[0];
            Input.inputString = string.Empty;
        }

        static void Frames(int Count)
        {
            for (int i = 0; i < Count; i++) { Frame(); }
        }

        /// <summary>A frame with the mouse at (X, Y) from the top left of the screen.</summary>
        static void Mouse(float X, float Y, bool Down, bool Held, bool Up)
        {
            // Mouse(150, 120) puts the pointer at 1080 - 120 = 960 from the bottom.
            Input.mousePosition = new Vector3(X, ScreenHeight - Y, 0);
            Input.MouseDown = Down;
            Input.MouseHeld = Held;
            Input.MouseUp = Up;
            Frame();
        }

        static void Tap(float X, float Y)
        {
            // The button goes down in one frame and up in the next at the same point, with no held
            // frame in between.
            Mouse(X, Y, true, false, false);
            Mouse(X, Y, false, false, true);
        }

        static void TapOn(string Text)
        {
            // This uses the last item with that text from the previous Repaint and taps its
            // centre. Last throws if the text was not drawn.
            Rect Rect = GUI.Drawn.Last(Item => Item.text == Text).rect;
            Tap(Rect.x + Rect.width / 2, Rect.y + Rect.height / 2);
        }

        static void Type(string Text)
        {
            // The text is given as one frame's inputString, and the focused box takes it during
            // that frame.
            Input.inputString = Text;
            Frame();
        }

        /// <summary>Presses at (X, Y1), moves to Y2 in ten steps and lets go at Y2 + Fling (a finger still moving).</summary>
        static void Drag(float X, float Y1, float Y2, float Fling = 0)
        {
            Mouse(X, Y1, true, false, false);
            // Ten held frames move in even steps; for example, 380 to 280 passes 370, 360 and so
            // on down to 280. The up frame at Y2 + Fling is one last move.
            for (int i = 1; i <= 10; i++) { Mouse(X, Y1 + (Y2 - Y1) * i / 10, false, true, false); }
            Mouse(X, Y2 + Fling, false, false, true);
        }

        static Label Button(Window Window, Action OnClick)
        {
            // At (100, 100) with size 200x50, the point (150, 120) is inside the button and (350,
            // 120) is past its right edge at 300.
            Label Label = new Label { Text = "Button", Rect = new Rect(100, 100, 200, 50), OnClick = OnClick };
            Window.AddChild(Label);
            Frame();
            return Label;
        }

        [Fact]
        public void TapRunsOnClickFromTheMouseAndFromATouch()
        {
            int Clicks = 0;
            Button(TouchWindow(), () => Clicks++);
            Tap(150, 120);
            Assert.Equal(1, Clicks);

            foreach (TouchPhase Phase in new[] { TouchPhase.Began, TouchPhase.Ended })
            {
                // Touches count y from the bottom too, hence 1080 - 120. A Began frame then an
                // Ended frame make the second click.
                Input.touches = new[] { new Touch { position = new Vector2(150, ScreenHeight - 120), phase = Phase } };
                Frame();
            }
            Assert.Equal(2, Clicks);
        }

        [Fact]
        public void APressHeldTooLongMovedOrLiftedOutsideIsNoTap()
        {
            int Clicks = 0;
            Window Window = TouchWindow();
            Label Disabled = Button(Window, () => Clicks++);
            // An empty panel beside the button: a tap on it reaches nothing.
            Window.AddChild(new Panel { Rect = new Rect(400, 400, 300, 100) });
            // A button in a panel that its own panel cuts off below y 400.
            Panel Outer = new Panel { Rect = new Rect(800, 100, 400, 300) }, Inner = new Panel { Rect = new Rect(0, 200, 400, 300) };
            Window.AddChild(Outer);
            Outer.AddChild(Inner);
            Inner.AddChild(new Label { Text = "Cut", Rect = new Rect(0, 0, 400, 250), OnClick = () => Clicks++ });
            Frame();
            // (450, 420) lies in the empty panel.
            Tap(450, 420);
            // (1000, 450) is inside Cut, which spans screen y 300 to 550, but below Outer's bottom
            // edge at 100 + 300 = 400.
            Tap(1000, 450);
            Mouse(150, 120, true, false, false);
            // Holding for 250 ms between down and up is too long for a tap.
            Thread.Sleep(250);
            Mouse(150, 120, false, false, true);
            Mouse(150, 120, true, false, false);
            // Moving 3 pixels between down and up is not a tap.
            Mouse(153, 120, false, false, true);
            Tap(350, 120);
            // A disabled button ignores a tap inside it.
            Disabled.Disable = true;
            Tap(150, 120);
            Assert.Equal(0, Clicks);
            // (1000, 350) is inside both panels and Cut, so this is the only tap that clicks.
            Tap(1000, 350);
            Assert.Equal(1, Clicks);
        }

        /// <summary>A 400x300 panel at (100, 100) holding 490 high of labels: it scrolls 190.</summary>
        static Panel ScrollPanel(bool Waterfall, bool OnInertia)
        {
            Panel Panel = new Panel { ScrollBarY = true, Waterfall = Waterfall, OnInertia = OnInertia, Rect = new Rect(100, 100, 400, 300) };
            TouchWindow().AddChild(Panel);
            // The last label ends at 9 * 50 + 40 = 490, and 490 - 300 = 190.
            for (int i = 0; i < 10; i++) { Panel.AddChild(new Label { Text = "Item " + i, Rect = new Rect(0, i * 50, 400, 40) }); }
            Frame();
            return Panel;
        }

        [Fact]
        public void PanelDragScrollsWithTheFingerAndStopsAtTheEnds()
        {
            Panel Panel = ScrollPanel(false, false);
            // Dragging up 100 sets Scroll.y to -100, which takes Item 0 (y 0 to 40) above the
            // panel's top.
            Drag(200, 380, 280);
            Assert.Equal(-100, Panel.Scroll.y, 3);
            Assert.DoesNotContain(GUI.Drawn, Item => Item.text == "Item 0");
            // A further 270 drag would reach -370, so Scroll.y stops at -190.
            Drag(200, 380, 110);
            Assert.Equal(-190, Panel.Scroll.y, 3);
            // Dragging down 280 from -190 would reach +90, so a panel without Waterfall stops at
            // 0.
            Drag(200, 110, 390);
            Assert.Equal(0, Panel.Scroll.y);
        }

        [Fact]
        public void WaterfallPanelPulledPastTheTopSpringsBack()
        {
            Panel Panel = ScrollPanel(true, false);
            // With Waterfall, a 200 pull down moves the content past the top by more than 10, and
            // over 60 frames it returns to within 0.01 of 0.
            Drag(200, 120, 320);
            Assert.True(Panel.Scroll.y > 10);
            Frames(60);
            Assert.InRange(Panel.Scroll.y, 0, 0.01);
        }

        [Fact]
        public void PanelKeepsMovingAfterAFlingUntilTheEnd()
        {
            Panel Panel = ScrollPanel(false, true);
            // The finger is still moving up at release, so with OnInertia the scroll keeps falling
            // on each frame after the lift and ends at -190.
            Drag(200, 380, 330, -10);
            float Lifted = Panel.Scroll.y;
            Frame();
            float Next = Panel.Scroll.y;
            Frames(3);
            Assert.True(Lifted > Next && Next > Panel.Scroll.y);
            Frames(200);
            Assert.Equal(-190, Panel.Scroll.y, 3);
        }

        [Fact]
        public void MessageBoxClosesOnOkCancelAndEscAndKeepsTapsFromTheWindow()
        {
            int Clicks = 0;
            // The button covers the whole screen, so the tap at (50, 50) would click it if the
            // message box let the tap through.
            Button(TouchWindow(), () => Clicks++).Rect = new Rect(0, 0, 1920, 1080);
            foreach (string Close in new[] { "确定", "取消", "Esc" })
            {
                // Constructing the box adds it to MessageBox.MessageBoxs. Two frames let it draw
                // Hello and its buttons.
                new MessageBox(true).Content.Text = "Hello";
                Frames(2);
                Assert.Contains(GUI.Drawn, Item => Item.text == "Hello");
                Tap(50, 50);
                Assert.Single(MessageBox.MessageBoxs);
                // Esc arrives as a KeyUp frame, and the buttons are tapped by their drawn text.
                if (Close == "Esc") { Frame(KeyCode.Escape); } else { TapOn(Close); }
                Assert.Empty(MessageBox.MessageBoxs);
            }
            Assert.Equal(0, Clicks);
        }

        [Fact]
        public void WindowsSlideInEscSlidesTheTopOneOutAndOnTheLastAsksToQuit()
        {
            Window Main = TouchWindow();
            int BeforeQuit = 0, Quits = 0;
            GDI.Action4BeforeQuit = () => BeforeQuit++;
            Window Second = new Window();
            // Second slides in from the right. An Esc while it is still moving leaves it open, and
            // after 60 frames it sits at x 0.
            Frame(KeyCode.Escape);
            Assert.InRange(Second.Rect.x, 1, 1919);
            Frames(60);
            Assert.Equal(0, Second.Rect.x);
            Assert.False(Second.Close);

            // Esc on the settled Second slides it out, leaving Main alone in GDI.Windows.
            Frame(KeyCode.Escape);
            Frame();
            Assert.InRange(Second.Rect.x, 1, 1919);
            Frames(60);
            Assert.Same(Main, Assert.Single(GDI.Windows));

            // Esc on the last window asks this question instead of closing. Tapping 退出 runs
            // Action4BeforeQuit and raises Application.quitting once each. The handler is removed
            // in finally so the static event keeps no counter.
            Frame(KeyCode.Escape);
            Assert.Equal("是否要退出应用？", ((MessageBox)Assert.Single(MessageBox.MessageBoxs)).Content.Text);
            Frames(2);
            Action OnQuit = () => Quits++;
            Application.quitting += OnQuit;
            try { TapOn("退出"); }
            finally { Application.quitting -= OnQuit; }
            Assert.Equal(1, BeforeQuit);
            Assert.Equal(1, Quits);
        }

        [Fact]
        public void TextBoxesTakeTypingAfterATapCutAtMaxLengthAndHidePasswordsAndPlaceholders()
        {
            Window Main = TouchWindow();
            TextBox Name = new TextBox { EmptyText = "name", MaxLength = 5, Rect = new Rect(100, 100, 400, 40) };
            TextBox Password = new TextBox { EmptyText = "password", IsPassword = true, Rect = new Rect(100, 200, 400, 40) };
            TextBox Notes = new TextBox { Multiline = true, Rect = new Rect(100, 300, 400, 100) };
            Main.AddChild(Name);
            Main.AddChild(Password);
            Main.AddChild(Notes);
            Frame();
            // The placeholder is the Label's text, drawn clear once the box has text.
            Assert.True(((Label)Name).ForeColor.a > 0);

            // Only MaxLength, 5 of the 8 typed letters, is kept.
            Tap(120, 120);
            Type("abcdefgh");
            Assert.Equal("abcde", Name.Text);
            Assert.Equal(0, ((Label)Name).ForeColor.a);

            // Each tap moves the typing to the tapped box, and Name keeps its text.
            Tap(120, 220);
            Type("secret");
            Tap(120, 320);
            Type("one\ntwo");
            Assert.Equal("abcde", Name.Text);
            Assert.Equal("secret", Password.Text);
            Assert.Equal("one\ntwo", Notes.Text);
            // The password is drawn as one * for each character at its box's y of 200, and its
            // real text is never drawn.
            Assert.Contains(GUI.Drawn, Item => Item.text == "******" && Item.rect.y == 200);
            Assert.DoesNotContain(GUI.Drawn, Item => Item.text == "secret");
        }

        [Fact]
        public void CheckBoxListLeavesExactlyTheTappedBoxCheckedAndALoneBoxToggles()
        {
            Window Main = TouchWindow();
            CheckBox Alone = new CheckBox { Rect = new Rect(600, 100, 200, 40) };
            Main.AddChild(Alone);
            // Boxes added one at a time and as an array are wired differently.
            CheckBox[][] Lists = new CheckBox[2][];
            // List 0 starts at y 100 and list 1 at y 300. The boxes are 40 high at 50 steps, so y
            // 110 hits the first box and y 160 the second.
            for (int l = 0; l < 2; l++)
            {
                CheckBoxList List = new CheckBoxList(false) { Rect = new Rect(100, 100 + l * 200, 300, 150) };
                Main.AddChild(List);
                Lists[l] = Enumerable.Range(0, 3).Select(i => new CheckBox { Rect = new Rect(0, i * 50, 200, 40) }).ToArray();
                if (l == 0) { foreach (CheckBox Box in Lists[l]) { List.AddChild(Box); } }
                else { List.AddChild(Lists[l]); }
            }
            Frame();
            for (int l = 0; l < 2; l++)
            {
                Tap(120, 110 + l * 200);
                Assert.Equal(new[] { true, false, false }, Lists[l].Select(Box => Box.Checked));
                Tap(120, 160 + l * 200);
                Assert.Equal(new[] { false, true, false }, Lists[l].Select(Box => Box.Checked));
                // Tapping the checked box again leaves it checked, so each list keeps exactly one
                // box checked.
                Tap(120, 160 + l * 200);
                Assert.Equal(new[] { false, true, false }, Lists[l].Select(Box => Box.Checked));
            }
            // Alone is in no list, so each tap flips it.
            Tap(620, 120);
            Assert.True(Alone.Checked);
            Tap(620, 120);
            Assert.False(Alone.Checked);
            // A background lies under the box and its label.
            Alone.BackgroundImage = new Texture2D(1, 1);
            Alone.Label.Text = "Alone";
            Frame();
            // Indexes in GUI.Drawn follow draw order.
            Assert.True(GUI.Drawn.FindIndex(Item => Item.image == Alone.BackgroundImage) < GUI.Drawn.FindIndex(Item => Item.text == "Alone"));
        }

        [Fact]
        public void SplitTexture2DCutsFromTheTopLeftWithNarrowLastColumnAndRow()
        {
            Texture2D Picture = new Texture2D(250, 250);
            // Unity fills rows from the bottom, so pixel i sits at x = i % 250, y = i / 250. Red
            // carries x / 250 and green carries y / 250, so each colour shows where it came from.
            Picture.SetPixels(Enumerable.Range(0, 250 * 250).Select(i => new Color(i % 250 / 250f, i / 250 / 250f, 0)).ToArray());
            Texture2D[] Tiles = new AnimationImages().SplitTexture2D(Picture, 100, 100);
            // 250 = 100 + 100 + 50, so each tile row ends 50 wide and the last row is 50 high.
            // Tiles run left to right, top row first.
            Assert.Equal(new[] { "100x100", "100x100", "50x100", "100x100", "100x100", "50x100", "100x50", "100x50", "50x50" }, Tiles.Select(Tile => Tile.width + "x" + Tile.height));
            // Tile 0 covers the top rows, y 150 to 249, so its bottom-left pixel is source (0,
            // 150).
            Assert.Equal(Picture.GetPixel(0, 150), Tiles[0].GetPixel(0, 0));
            // Tile 2 is top right, x 200 to 249, so its (49, 99) is source (249, 249).
            Assert.Equal(Picture.GetPixel(249, 249), Tiles[2].GetPixel(49, 99));
            // Tile 4 is the centre tile, starting at (100, 50); tile 8 is the bottom-right 50x50
            // tile, starting at (200, 0).
            Assert.Equal(Picture.GetPixel(100, 50), Tiles[4].GetPixel(0, 0));
            Assert.Equal(Picture.GetPixel(200, 0), Tiles[8].GetPixel(0, 0));
        }

        [Fact]
        public void AnimationImagesShowTheNextFrameAboutEvery67MsAndWrapAround()
        {
            AnimationImages Animation = new AnimationImages { Rect = new Rect(100, 100, 100, 100) };
            // Cutting 250x250 into 100x100 tiles gives 9 frames.
            Texture2D[] Tiles = Animation.SplitTexture2D(Global.Color2Texture2D(Color.red, 250, 250), 100, 100);
            TouchWindow().AddChild(Animation);
            // This returns the tile index of the last drawn item whose image is one of the tiles.
            Func<int> Shown = () => GUI.Drawn.Select(Item => Array.IndexOf(Tiles, Item.image)).Last(Index => Index >= 0);
            Frame();
            int First = Shown();
            Frame();
            // A second frame straight after shows the same tile.
            Assert.Equal(First, Shown());
            for (int i = 1; i <= 9; i++)
            {
                // 80 ms is longer than about 67 ms, so each frame moves one tile. After 9 steps
                // the index wraps round; starting at 0 it goes 1 to 8 and then 0.
                Thread.Sleep(80);
                Frame();
                Assert.Equal((First + i) % 9, Shown());
            }
        }

        [Fact]
        public void BackGroundDrawsNineSlicesOverItsRect()
        {
            Color TopLeft = new Color(1, 0, 0), TopRight = new Color(0, 1, 0), BottomLeft = new Color(0, 0, 1), BottomRight = new Color(1, 1, 0);
            Texture2D Picture = new Texture2D(40, 40);
            // Each 20x20 quarter has its own colour; y counts from the bottom, so rows 20 and up
            // form the top.
            Picture.SetPixels(Enumerable.Range(0, 1600).Select(i => i % 40 < 20 ? (i / 40 < 20 ? BottomLeft : TopLeft) : (i / 40 < 20 ? BottomRight : TopRight)).ToArray());
            BackGround Back = new BackGround { BackgroundImage = Picture, Rect = new Rect(100, 200, 400, 200) };
            Back.SlicedBGI = true;
            TouchWindow().AddChild(Back);
            Frame();
            // One item for each place a slice was drawn at.
            List<GUI.Item> Slices = GUI.Drawn.GroupBy(Item => Item.rect.ToString()).Select(Same => Same.First()).ToList();
            // There are nine places, all inside (100, 200)-(500, 400), and their areas add up to
            // 400 * 200 = 80000.
            Assert.Equal(9, Slices.Count);
            Assert.All(Slices, Slice => Assert.True(Slice.rect.x >= 100 && Slice.rect.y >= 200 && Slice.rect.xMax <= 500 && Slice.rect.yMax <= 400));
            Assert.Equal(400 * 200, Slices.Sum(Slice => Slice.rect.width * Slice.rect.height));
            Func<float, float, Color> Corner = (X, Y) => ((Texture2D)Slices.Single(Slice => Slice.rect.x == X && Slice.rect.y == Y).image).GetPixel(0, 0);
            // The corner slices sit at x 100 and 480 and y 200 and 380, making them 20 square
            // here. Each one's first pixel has the colour of the matching quarter.
            Assert.Equal(new[] { TopLeft, TopRight, BottomLeft, BottomRight }, new[] { Corner(100, 200), Corner(480, 200), Corner(100, 380), Corner(480, 380) });
        }

        [Fact]
        public void LabelAutoSizeFitsItsTextAndWithWordWrapGrowsOnlyInHeight()
        {
            Window Main = TouchWindow();
            Label Line = new Label { Text = "abcd", AutoSize = true, Rect = new Rect(0, 100, 10, 10) };
            Label Wrapped = new Label { Text = "abcdefgh", AutoSize = true, WordWarp = true, Rect = new Rect(0, 200, 64, 10) };
            Main.AddChild(Line);
            Main.AddChild(Wrapped);
            Frame();
            // The stand-in measures a Latin letter as half the font size (32) and a line as 1.15 of it.
            Assert.Equal(new Rect(0, 100, 64, 37), Line.Rect);
            // Eight letters need 128, but the width stays 64, so the text takes two lines: 2 *
            // 36.8 = 73.6 becomes 74.
            Assert.Equal(new Rect(0, 200, 64, 74), Wrapped.Rect);
        }

        [Fact]
        public void FilletMakesTheCornersClearAndFadesTheArc()
        {
            Texture2D Square = Global.Color2Texture2D(Color.white, 20, 20);
            Texture2D Round = Global.Fillet(Square, 10);
            // With radius 10 on a 20x20 square, the four corner pixels are fully clear.
            Assert.All(new[] { Round.GetPixel(0, 0), Round.GetPixel(19, 0), Round.GetPixel(0, 19), Round.GetPixel(19, 19) }, Pixel => Assert.Equal(0, Pixel.a));
            // (2, 2) lies on the arc and is only partly clear.
            Assert.InRange(Round.GetPixel(2, 2).a, 0.05f, 0.2f);
            // The edge midpoints, the centre and (3, 3) inside the arc stay opaque.
            Assert.All(new[] { Round.GetPixel(10, 0), Round.GetPixel(0, 10), Round.GetPixel(10, 10), Round.GetPixel(3, 3) }, Pixel => Assert.Equal(1, Pixel.a));
            // The overload without ref leaves Square unchanged. The ref overload rounds Square
            // itself, returns that same object and gives the same pixels as Round.
            Assert.Equal(1, Square.GetPixel(0, 0).a);
            Assert.Same(Square, Global.Fillet(ref Square, 10));
            Assert.Equal(Round.GetPixels(), Square.GetPixels());
        }

        [Fact]
        public void ScaleTexture2DMapsTheWholePictureOntoTheNewSize()
        {
            Color TopLeft = new Color(1, 0, 0), TopRight = new Color(0, 1, 0), BottomLeft = new Color(0, 0, 1), BottomRight = new Color(1, 1, 0);
            Texture2D Picture = new Texture2D(100, 100);
            Picture.SetPixels(Enumerable.Range(0, 10000).Select(i => i % 100 < 50 ? (i / 100 < 50 ? BottomLeft : TopLeft) : (i / 100 < 50 ? BottomRight : TopRight)).ToArray());
            // Scaling 100x100 to 10x6 keeps each quarter's colour in place: (2, 1) is bottom-left
            // and (7, 4) is top-right.
            Texture2D Small = Global.ScaleTexture2D(Picture, 10, 6);
            Assert.Equal(new[] { 10, 6 }, new[] { Small.width, Small.height });
            Assert.Equal(new[] { BottomLeft, BottomRight, TopLeft, TopRight }, new[] { Small.GetPixel(2, 1), Small.GetPixel(7, 1), Small.GetPixel(2, 4), Small.GetPixel(7, 4) });
        }

        [Fact]
        public void ReplaceTexture2DPixColorRecoloursKeepingAlphaInACopyOrInPlace()
        {
            Texture2D Mask = new Texture2D(2, 1);
            Mask.SetPixels(new[] { new Color(1, 1, 1, 0.25f), new Color(0, 0, 0, 1) });
            Texture2D Red = Global.ReplaceTexture2DPixColor(Mask, Color.red);
            // Each pixel takes red's RGB and keeps its own alpha, so 0.25 stays 0.25, while Mask
            // is unchanged.
            Assert.Equal(new[] { new Color(1, 0, 0, 0.25f), new Color(1, 0, 0, 1) }, Red.GetPixels());
            Assert.Equal(new[] { new Color(1, 1, 1, 0.25f), new Color(0, 0, 0, 1) }, Mask.GetPixels());
            // The ref overload recolours Mask in place, again keeping each alpha.
            Global.ReplaceTexture2DPixColor(ref Mask, new Color(0, 0, 1));
            Assert.Equal(new[] { new Color(0, 0, 1, 0.25f), new Color(0, 0, 1, 1) }, Mask.GetPixels());
        }

        [Fact]
        public void Color2Texture2DFillsEveryPixel()
        {
            Color Color = new Color(0.2f, 0.4f, 0.6f, 0.8f);
            Texture2D Texture = Global.Color2Texture2D(Color, 3, 2);
            Assert.Equal(new[] { 3, 2 }, new[] { Texture.width, Texture.height });
            // All 3 * 2 = 6 pixels equal the colour, alpha included.
            Assert.Equal(Enumerable.Repeat(Color, 6), Texture.GetPixels());
        }

        [Fact]
        public void CopyTexture2DIsAnEqualSeparateTexture()
        {
            Texture2D Source = new Texture2D(3, 2);
            Source.SetPixels(Enumerable.Range(0, 6).Select(i => new Color(i / 5f, 1 - i / 5f, 0.2f, 0.6f)).ToArray());
            Texture2D Copy = Global.CopyTexture2D(Source);
            // Changing Source after the copy does not reach Copy.
            Source.SetPixel(0, 0, Color.clear);
            Assert.Equal(new[] { 3, 2 }, new[] { Copy.width, Copy.height });
            // Copied through PNG, so to within a step of 1/255.
            Assert.All(Copy.GetPixels().Zip(Enumerable.Range(0, 6)), Pair =>
            {
                Color Expected = new Color(Pair.Second / 5f, 1 - Pair.Second / 5f, 0.2f, 0.6f);
                // The four channel differences, added together, stay under 0.01.
                Assert.True(Math.Abs(Pair.First.r - Expected.r) + Math.Abs(Pair.First.g - Expected.g) + Math.Abs(Pair.First.b - Expected.b) + Math.Abs(Pair.First.a - Expected.a) < 0.01f, Pair.First + " != " + Expected);
            });
        }

        [Fact]
        public void Time2StringSaysHowLongAgo()
        {
            // 7200 seconds back from Global.UnixTime reads as 2小时前.
            Assert.Equal("2小时前", Global.time2string((uint)Global.UnixTime() - 7200));
            // A real Unix timestamp, on a machine west of UTC.
            string Zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            // ClearCachedData makes .NET read the local zone again after TZ changes. The finally
            // restores TZ and clears again for the tests that follow.
            TimeZoneInfo.ClearCachedData();
            try { Assert.Equal("2小时前", Global.time2string((uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 7200)); }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", Zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void GrayAlphaTextureFadesDownOrAcross()
        {
            Texture2D Down = Global.GrayAlphaTexture(true, 4, Color.black), Across = Global.GrayAlphaTexture(false, 4, Color.black);
            float[] Alphas = { 0, 0.09375f, 0.375f, 0.75f };
            // Down is 1 wide and 4 high and changes along y; Across is 4 wide and 1 high and
            // changes along x.
            Assert.Equal(new[] { 1, 4, 4, 1 }, new[] { Down.width, Down.height, Across.width, Across.height });
            // Alpha rises from 0 at index 0 to 0.75 at index 3, the same along either direction.
            Assert.Equal(Alphas, Enumerable.Range(0, 4).Select(i => Down.GetPixel(0, i).a));
            Assert.Equal(Alphas, Enumerable.Range(0, 4).Select(i => Across.GetPixel(i, 0).a));
            // The pixel keeps the given colour's RGB, with that step's alpha.
            Assert.Equal(new Color(0, 0, 0, 0.75f), Across.GetPixel(3, 0));
        }

        [Fact]
        public void TvCheckBoxesFollowArrowsAndEnterInTheWindowsSelectsContainers()
        {
            Tv.Window Main = TvWindow();
            Tv.CheckBoxList List = new Tv.CheckBoxList(false) { Rect = new Rect(100, 100, 400, 200) };
            Main.AddChild(List);
            Tv.CheckBox[] Boxes = Enumerable.Range(0, 3).Select(i => new Tv.CheckBox { Rect = new Rect(0, i * 50, 300, 40) }).ToArray();
            foreach (Tv.CheckBox Box in Boxes) { List.AddChild(Box); }
            Tv.CheckBox Alone = new Tv.CheckBox { Rect = new Rect(100, 400, 300, 40) };
            Main.AddChild(Alone);
            // There are two SelectsContainers: the list's three boxes form the first, and Alone
            // forms the second. Left and Right move within a container; Up and Down move between
            // them.
            Main.SelectContainers = new[] { new Tv.SelectsContainer { Parent = Main }, new Tv.SelectsContainer { Parent = Main } };
            Main.SelectContainers[0].Controls.AddRange(List.Controls);
            Main.SelectContainers[1].Controls.Add(Alone);
            Frame();
            // SelectControl is static, and the first box of the first container is chosen from the
            // start.
            Assert.Same(Boxes[0], Tv.SelectsContainer.SelectControl);

            Frame(KeyCode.RightArrow);
            Frame(KeyCode.Return);
            Assert.Equal(new[] { false, true, false }, Boxes.Select(Box => Box.Checked));
            // Two rights from box 1 stop at box 2 and do not wrap; Enter twice leaves it checked.
            Frame(KeyCode.RightArrow);
            Frame(KeyCode.RightArrow);
            Frame(KeyCode.Return);
            Frame(KeyCode.Return);
            Assert.Equal(new[] { false, false, true }, Boxes.Select(Box => Box.Checked));
            Frame(KeyCode.LeftArrow);
            Frame(KeyCode.Return);
            Assert.Equal(new[] { false, true, false }, Boxes.Select(Box => Box.Checked));

            // Down moves to the second container, where Enter toggles Alone.
            Frame(KeyCode.DownArrow);
            Assert.Same(Alone, Tv.SelectsContainer.SelectControl);
            Frame(KeyCode.Return);
            Assert.True(Alone.Checked);
            Frame(KeyCode.Return);
            Assert.False(Alone.Checked);
            Frame(KeyCode.UpArrow);
            // Up returns to box 1, the one last chosen in the first container.
            Assert.Same(Boxes[1], Tv.SelectsContainer.SelectControl);
            Alone.BackgroundImage = new Texture2D(1, 1);
            Alone.Label.Text = "Alone";
            Frame();
            Assert.True(GUI.Drawn.FindIndex(Item => Item.image == Alone.BackgroundImage) < GUI.Drawn.FindIndex(Item => Item.text == "Alone"));

            // A window with nothing to choose takes arrows and Enter without acting on the one beneath.
            Tv.Window Second = new Tv.Window();
            Frames(60);
            // Second was made with Enter left at its default, and after 60 frames Enter is false.
            // The keys that follow leave Main's boxes as they were.
            Assert.False(Second.Enter);
            foreach (KeyCode Key in new[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Return }) { Frame(Key); }
            Assert.Equal(new[] { false, true, false }, Boxes.Select(Box => Box.Checked));
        }

        [Fact]
        public void TvTextBoxChosenByKeysTakesTypingUpToMaxLength()
        {
            Tv.Window Main = TvWindow();
            Tv.TextBox Name = new Tv.TextBox { EmptyText = "name", MaxLength = 5, Rect = new Rect(100, 100, 400, 40) };
            Main.AddChild(Name);
            Main.SelectContainers = new[] { new Tv.SelectsContainer { Parent = Main } };
            Main.SelectContainers[0].Controls.Add(Name);
            // Return on the first frame leaves Name, the only control, as SelectControl, with its
            // placeholder still visible.
            Frame(KeyCode.Return);
            Assert.Same(Name, Tv.SelectsContainer.SelectControl);
            Assert.True(((Tv.Label)Name).ForeColor.a > 0);

            // FrameworkTv draws the box in Repaint: a mouse-down on it there gives it the typing.
            Input.inputString = "abcdefgh";
            // inputString is set before the frame that Mouse runs, so the mouse-down and the
            // typing meet in that Repaint, and MaxLength keeps 5 letters.
            Mouse(120, 120, true, false, false);
            Assert.Equal("abcde", Name.Text);
            // One more frame draws the text at y 100 and turns the placeholder clear.
            Frame();
            Assert.Equal(0, ((Tv.Label)Name).ForeColor.a);
            Assert.Contains(GUI.Drawn, Item => Item.text == "abcde" && Item.rect.y == 100);
        }
    }
}
