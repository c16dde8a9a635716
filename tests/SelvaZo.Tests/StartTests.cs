/*
 * Tests the app's startup, Esc and quit handling, the guest feedback prompt, and the host's sphere
 * and video player through an App harness. Each test creates an App in a using block so it is
 * disposed at the end. Inside, the test presses keys, advances frames or waits for text, then
 * asserts on the top page, the visible texts, framework globals and host objects.
 */
using System.IO;
using System.Linq;
using SelvaZo.Pages;
using UnityEngine;
using Xunit;

namespace SelvaZo.Tests
{
    /// <summary>The start, Esc and quitting, and the surround-UI scripts.</summary>
    public class StartTests
    {
        [Fact]
        public void StartOpensHomeWithItsTabsAndTheFirstRow()
        {
            using (App App = new App())
            {
                Home Home = Assert.IsType<Home>(App.Top);
                Assert.Equal(0, Home.Rect.x);
                Assert.NotNull(FrameworkTv.Global.WindowColorT2D);
                Assert.True(Directory.Exists(Path.Combine(Application.persistentDataPath, "db", "users")));
                Assert.True(Directory.Exists(Path.Combine(Application.temporaryCachePath, "imgs")));
                Assert.Equal("", Conf.UserBox.uid);
                App.WaitFor("起势与左右野马分鬃");
                // The first three visible texts are the Home tabs, checked in order.
                Assert.Equal(new[] { "我的习练", "全部课程", "设置" }, App.Texts().Take(3));
            }
        }
        [Fact]
        public void EscSlidesAPageOutAndOnHomeAsksBeforeQuitting()
        {
            using (App App = new App())
            {
                App.Press(KeyCode.RightArrow);
                App.Press(KeyCode.RightArrow);
                App.Press(KeyCode.DownArrow);
                // From Home, Right, Right, Down and Return opens a RankList page.
                App.Press(KeyCode.Return);
                RankList Page = Assert.IsType<RankList>(App.Top);
                // Escape goes to the host directly, and Frames(3) stops partway through the
                // slide-out.
                App.Host.Press(KeyCode.Escape);
                App.Frames(3);
                // After three frames the page is marked closing and has moved right, but it has
                // not been removed yet.
                Assert.True(Page.Close && Page.Rect.x > 0);
                // Until waits for the slide-out to finish, leaving one window.
                Assert.True(App.Until(() => FrameworkTv.GDI.Windows.Count == 1));

                App.Press(KeyCode.Escape);
                Assert.Equal(new[] { "是否要退出应用？", "退出", "取消" }, App.Texts().Where(t => t.Contains("退出") || t == "取消"));
                // Return on the default focus closes the box without quitting, so it picks 取消.
                App.Press(KeyCode.Return);
                Assert.Empty(FrameworkTv.MessageBox.MessageBoxs);
                Assert.False(App.Host.Quit);

                App.Press(KeyCode.Escape);
                // LeftArrow moves focus to 退出, and the following Return sets Quit.
                App.Press(KeyCode.LeftArrow);
                App.Press(KeyCode.Return);
                Assert.True(App.Host.Quit);
                // NotEmpty stops Assert.All from passing vacuously on an empty socket list.
                Assert.NotEmpty(Controls.UserBox.Sockets);
                Assert.All(Controls.UserBox.Sockets, Socket => Assert.False(Socket.Connected));
            }
        }

        [Fact]
        public void FeedbackTellsAGuestToSignInAndEscClosesOnlyThatBox()
        {
            using (App App = new App())
            {
                App.Press(KeyCode.RightArrow);
                App.Press(KeyCode.RightArrow);
                App.Press(KeyCode.DownArrow);
                // A second Down from the same path as RankList reaches the feedback entry.
                App.Press(KeyCode.DownArrow);
                App.Press(KeyCode.Return);
                App.WaitFor("登陆后才可以反馈意见哟！");
                App.Press(KeyCode.Escape);
                Assert.Empty(FrameworkTv.MessageBox.MessageBoxs);
                Assert.IsType<Home>(App.Top);
                // Esc closed only the message box and did not also open the quit prompt.
                Assert.False(App.Shows("是否要退出应用？"));
            }
        }

        [Fact]
        public void SphereMirrorFlipsTheSpheresUOnce()
        {
            using (App App = new App())
            {
                Vector2[] UV = App.Host.Sphere.GetComponent<MeshFilter>().mesh.uv;
                // The host's sphere has 25 uvs per ring, u from 0 to 1.
                Assert.Equal(new[] { 1f, 0.75f, 0.5f, 0.25f, 0f }, new[] { 0, 6, 12, 18, 24 }.Select(i => UV[i].x));
                Assert.Equal(0f, UV[0].y);
            }
        }

        [Fact]
        public void VideoCopyTextureShowsThePlayersTextureWhilePlaying()
        {
            using (App App = new App())
            {
                MeshRenderer Renderer = App.Host.Sphere.GetComponent<MeshRenderer>();
                Assert.Null(Renderer.material.mainTexture);
                App.Host.Player.Load("http://video.taiji.example/a.mp4");
                // One frame after Load, the sphere already shows the player's texture.
                App.Frames(1);
                Assert.Same(App.Host.Player.GetVideoTexture(), Renderer.material.mainTexture);
            }
        }
    }
}
