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
                Assert.Equal(new[] { "我的习练", "全部课程", "设置" }, App.Texts().Take(3));
            }
        }
    }
}
