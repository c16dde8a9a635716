/*
 * Drives the whole app through App, with keys sent frame by frame against the shared TaijiServer,
 * and checks the Home tabs, course rows and their paging, cover downloads, the course page and the
 * video player. Results are read from what the app drew, from its log in App.Output and from files
 * under Conf.CachePath. The static helpers read titles from a row of CourseBox controls, or pull
 * player loads and counts of a text out of the log. App.Server is static, so tests that change its
 * data or stop it put it back in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FrameworkTv;
using SelvaZo.Controls;
using SelvaZo.Pages;
using UnityEngine;
using Xunit;

namespace SelvaZo.Tests
{
    /// <summary>The course pages: Home tabs, 我的习练, 全部课程, a category, a course, its videos, the offline copy.</summary>
    public class CourseTests
    {
        /// <summary>The course titles in a row of course boxes, left to right.</summary>
        static List<string> Titles(SelectsContainer Row)
        {
            // Each control is cast to CourseBox, so this throws if the row holds anything else,
            // such as the lone Label a category page shows before its courses arrive.
            return Row.Controls.Select(Box => (string)((CourseBox)Box).JSonData["title"]).ToList();
        }

        static string Focused(SelectsContainer Row)
        {
            // Row.Index is the position of the row's chosen control; the title is read from that
            // box's JSonData.
            return (string)((CourseBox)Row.Controls[Row.Index]).JSonData["title"];
        }

        /// <summary>What the video player was asked to load, in order.</summary>
        static List<string> Loads(App App)
        {
            // 22 is the length of the prefix "MediaPlayerCtrl.Load: ". Removing Conf.HttpUrl4Vdo
            // leaves a relative path such as "video/101_1.mp4", which is what the asserts compare.
            return App.Output.ToString().Split('\n').Where(Line => Line.StartsWith("MediaPlayerCtrl.Load: ")).Select(Line => Line.Substring(22).Trim().Replace(Conf.HttpUrl4Vdo, "")).ToList();
        }

        static int Count(App App, string Text)
        {
            // Regex.Escape makes every character match literally, and matches do not overlap, so
            // this counts separate occurrences across the whole log.
            return Regex.Matches(App.Output.ToString(), Regex.Escape(Text)).Count;
        }

        [Fact]
        public void HomeTabsMoveTheRedTabAndSwapThePanel()
        {
            using (App App = new App())
            {
                Home Home = Assert.IsType<Home>(App.Top);
                // Waiting for the first course's title means the first tab has drawn its list
                // before any key is sent.
                App.WaitFor("起势与左右野马分鬃");
                App.Key(KeyCode.RightArrow);
                // Home.Index is the chosen tab, and Controls[0] is its panel, which is replaced on
                // each move.
                Assert.Equal(1, Home.Index);
                Assert.IsType<Home2>(Home.Controls[0]);
                App.WaitFor("共13个课件");
                // The chosen tab's text is Conf.Red00 and the others are Conf.Gray2. The single
                // Conf.Red00T2d image drawn is the underline, which takes the chosen tab's x and
                // width.
                GUI.Item Selected = App.Host.Texts().Single(Item => Item.text == "全部课程");
                Assert.Equal(Conf.Red00, Selected.color);
                Assert.Equal(Conf.Gray2, App.Host.Texts().Single(Item => Item.text == "我的习练").color);
                GUI.Item Line = GUI.Drawn.Single(Item => Item.image == Conf.Red00T2d);
                Assert.Equal(Selected.rect.x, Line.rect.x);
                Assert.Equal(Selected.rect.width, Line.rect.width);

                // A second right reaches the third tab, Home3, which shows 扫码登陆. Two lefts then go
                // back to tab 0.
                App.Key(KeyCode.RightArrow);
                Assert.IsType<Home3>(Home.Controls[0]);
                App.WaitFor("扫码登陆");
                App.Key(KeyCode.LeftArrow);
                App.Key(KeyCode.LeftArrow);
                Assert.Equal(0, Home.Index);
                Assert.IsType<Home1>(Home.Controls[0]);
                App.WaitFor("起势与左右野马分鬃");
                Assert.Equal(Conf.Red00, App.Host.Texts().Single(Item => Item.text == "我的习练").color);
            }
        }

        [Fact]
        public void MyPracticeShowsAGuestsCoursesLoadsCoversAndPagesInMore()
        {
            using (App App = new App())
            {
                Home Home = Assert.IsType<Home>(App.Top);
                App.WaitFor("起势与左右野马分鬃");
                // A guest asks for type=5 with count=7, yet the row first shows six titles.
                Assert.Contains("api get_course type=5 p=1 count=7", App.Output.ToString());
                SelectsContainer Row = Home.SelectContainers[1];
                Assert.Equal(new[] { "起势与左右野马分鬃", "白鹤亮翅与左右搂膝拗步", "手挥琵琶与左右倒卷肱", "左揽雀尾", "右揽雀尾", "单鞭与云手" }, Titles(Row));
                Assert.Contains("难度", App.Texts());
                // The count on the first box is digits followed by the fixed suffix.
                Assert.Matches("^[0-9]+人正在习练$", ((CourseBox)Row.Controls[0]).DataBoxx.XLCount.Text);
                // DataBox.Levels is static; entry 1 holds five star controls, here one X1 followed
                // by four X0.
                Assert.Equal(new[] { DataBox.X1, DataBox.X0, DataBox.X0, DataBox.X0, DataBox.X0 }, DataBox.Levels[1].Controls.Select(Star => Star.BackgroundImage));
                // The covers come through the queue one at a time and are kept under imgs/.
                Assert.True(App.Until(() => Home.LoadImgs.Count == 0));
                // A loaded cover is wider than 1 pixel. A box whose download failed keeps a 1-wide
                // image, as the next test shows.
                foreach (CourseBox Box in Row.Controls)
                {
                    Assert.True(Box.Image.BackgroundImage.width > 1);
                }
                Assert.True(File.Exists(Conf.CachePath + "imgs/c106_watch.png"));

                // Down enters the course row. After four rights, page 2 is requested, the row
                // drops its first course and gains page 2's, and the focus stays on 右揽雀尾, the
                // fifth title of page 1.
                App.Key(KeyCode.DownArrow);
                for (int i = 0; i < 4; i++) { App.Key(KeyCode.RightArrow); }
                Assert.True(App.Until(() => App.Output.ToString().Contains("api get_course type=5 p=2 count=7")));
                Assert.True(App.Until(() => Titles(Row).Contains("双峰贯耳与转身左蹬脚")));
                Assert.Contains("高探马与右蹬脚", Titles(Row));
                Assert.DoesNotContain("起势与左右野马分鬃", Titles(Row));
                string Title = Focused(Row);
                Assert.Equal("右揽雀尾", Title);
                // The course page must carry the focused title, so focus and data still agree
                // after the row was reshuffled.
                App.Open<Course>();
                App.WaitFor("有一定基础的习练者");
                Assert.Contains(Title, App.Texts());
            }
        }

        [Fact]
        public void ACoverThatFailsToDownloadDoesNotHoldUpTheCoversAfterIt()
        {
            TaijiServer.Course First;
            // Under the server lock, course 101's cover is pointed at a .jpg path, whose download
            // fails (its box keeps a 1-wide image). The finally block restores the .png path,
            // because the server data is shared.
            lock (App.Server.SyncRoot) { First = App.Server.Data.Courses.Single(Item => Item.Id == "101"); First.WatchImg = "/course/c101_watch.jpg"; }
            try
            {
                using (App App = new App())
                {
                    Home Home = Assert.IsType<Home>(App.Top);
                    App.WaitFor("起势与左右野马分鬃");
                    // The queue empties even with the failed download in it, and the sixth box,
                    // queued after it, still gets its cover.
                    Assert.True(App.Until(() => Home.LoadImgs.Count == 0));
                    SelectsContainer Row = Home.SelectContainers[1];
                    Assert.Equal(1, ((CourseBox)Row.Controls[0]).Image.BackgroundImage.width);
                    Assert.True(((CourseBox)Row.Controls[5]).Image.BackgroundImage.width > 1);
                    // The same course heads its category's page.
                    App.Key(KeyCode.RightArrow);
                    App.WaitFor("共13个课件");
                    App.Key(KeyCode.DownArrow);
                    CategoryCourse Page = App.Open<CategoryCourse>();
                    App.WaitFor("白鹤亮翅与左右搂膝拗步");
                    // The category page has its own LoadImgs queue, which must also drain past the
                    // failing cover.
                    Assert.True(App.Until(() => Page.LoadImgs.Count == 0));
                }
            }
            finally
            {
                lock (App.Server.SyncRoot) { First.WatchImg = "/course/c101_watch.png"; }
            }
        }

        [Fact]
        public void MyPracticeSaysWhenTheListIsEmptyOrTheServerRefusesIt()
        {
            // User 1003 has no practice list, so the type=6 request for that uid ends in the
            // empty-list text.
            using (App App = new App("1003"))
            {
                App.WaitFor("没有习练数据");
                Assert.Contains("api get_course uid=1003 type=6 p=1", App.Output.ToString());
            }
            // A user who signed in before and whom the server no longer knows.
            TaijiServer.User Gone = new TaijiServer.User { Uid = "1099", Nickname = "离开", HeadImg = "/head/u1099.png" };
            lock (App.Server.SyncRoot) { App.Server.Data.Users.Add(Gone); }
            string Folder;
            try
            {
                // This run signs 1099 in and saves that to its folder. App.Folder is kept so that
                // a later App can start from the same saved state.
                using (App App = new App("1099")) { Folder = App.Folder; }
            }
            finally
            {
                // The user is removed before the next start, so that start reads the saved 1099
                // and gets the server's refusal text.
                lock (App.Server.SyncRoot) { App.Server.Data.Users.Remove(Gone); }
            }
            using (App App = new App(null, Folder))
            {
                App.WaitFor("用户不存在: 1099");
            }
        }

        [Fact]
        public void AfterSigningInMyPracticePagesTheUsersOwnCourses()
        {
            using (App App = new App())
            {
                Home Home = Assert.IsType<Home>(App.Top);
                App.WaitFor("起势与左右野马分鬃");
                // LastCode is read before the sign-in tab opens and is handed to
                // SettingsTests.NewCode together with the app. Scan then uses the returned code
                // for user 1001.
                string OldCode = App.Server.LastCode;
                App.Key(KeyCode.RightArrow);
                App.Key(KeyCode.RightArrow);
                SettingsTests.Scan(SettingsTests.NewCode(App, OldCode), "1001");
                Assert.True(App.Until(() => Conf.UserBox.uid == "1001"));
                App.Key(KeyCode.LeftArrow);
                App.Key(KeyCode.LeftArrow);
                // Back on tab 0, the list is fetched again with uid=1001 and type=6 in place of
                // the guest's type=5. The wait covers both the container count and the six boxes,
                // because the row is rebuilt.
                Assert.True(App.Until(() => Home.SelectContainers.Length == 2 && Home.SelectContainers[1].Controls.Count == 6));
                Assert.Contains("api get_course uid=1001 type=6 p=1 count=7", App.Output.ToString());
                SelectsContainer Row = Home.SelectContainers[1];

                // Right past the 4th card appends the 7th of this user's courses and asks for page 2.
                App.Key(KeyCode.DownArrow);
                for (int i = 0; i < 4; i++) { App.Key(KeyCode.RightArrow); }
                Assert.True(App.Until(() => Titles(Row).Contains("陈式太极拳基本功")));
                Assert.Contains("api get_course uid=1001 type=6 p=2 count=7", App.Output.ToString());
                // This time nothing drops off the front: the row is page 1's seven courses in
                // server order, the last being the one held back at first.
                Assert.Equal(new[] { "白鹤亮翅与左右搂膝拗步", "手挥琵琶与左右倒卷肱", "单鞭与云手", "转身搬拦捶、如封似闭、十字手与收势", "八段锦", "太极站桩", "陈式太极拳基本功" }, Titles(Row));
            }
        }

        [Fact]
        public void AllCoursesShowsTheCategoriesAndEnterOpensOne()
        {
            using (App App = new App())
            {
                Home Home = Assert.IsType<Home>(App.Top);
                App.Key(KeyCode.RightArrow);
                App.WaitFor("共13个课件");
                Assert.Contains("二十四式太极拳", App.Texts());
                // There are four CategoryBox controls, each with its name in Label1 and its course
                // count in Label2; the second has three.
                Assert.Equal(new[] { "二十四式太极拳", "陈式太极拳", "太极剑", "太极养生功" }, Home.SelectContainers[1].Controls.Select(Box => ((CategoryBox)Box).Label1.Text));
                Assert.Equal("共3个课件", ((CategoryBox)Home.SelectContainers[1].Controls[1]).Label2.Text);
                Assert.True(App.Until(() => Home.LoadImgs.Count == 0));
                Assert.True(Home.SelectContainers[1].Controls[0].BackgroundImage.width > 1);
                Assert.True(File.Exists(Conf.CachePath + "imgs/k4_watch.png"));

                App.Key(KeyCode.DownArrow);
                // Down and one right focus the second category, so its page asks with type=4 and
                // cate_id=2.
                App.Key(KeyCode.RightArrow);
                App.Open<CategoryCourse>();
                Assert.Contains("api get_course type=4 cate_id=2 p=1", App.Output.ToString());
                App.WaitFor("陈式太极拳基本功");
            }
        }

        [Fact]
        public void CategoryPageShowsItsPlaceholderThenPagesItsCoursesAndOpensOne()
        {
            using (App App = new App())
            {
                App.Key(KeyCode.RightArrow);
                App.WaitFor("共13个课件");
                App.Key(KeyCode.DownArrow);
                // Return is pressed through Host with a single frame, so the page is checked
                // before its reply arrives; at that point the row holds only the 没有课程 label.
                App.Host.Press(KeyCode.Return);
                App.Frames(1);
                CategoryCourse Page = Assert.IsType<CategoryCourse>(App.Top);
                SelectsContainer Row = Page.SelectContainers[0];
                Assert.Equal("没有课程", Assert.IsType<Label>(Assert.Single(Row.Controls)).Text);
                App.WaitFor("起势与左右野马分鬃");
                Assert.Contains("api get_course type=4 cate_id=1 p=1 count=7", App.Output.ToString());
                Assert.Equal(6, Row.Controls.Count);
                // Enter turning false means the page now takes keys, and the empty queue means
                // every cover has been tried.
                Assert.True(App.Until(() => !Page.Enter && Page.LoadImgs.Count == 0));
                Assert.True(((CourseBox)Row.Controls[0]).Image.BackgroundImage.width > 1);

                // The 4th step right asks for page 2; a course page opened while it loads leaves
                // the page to fill the row.
                for (int i = 0; i < 3; i++) { App.Key(KeyCode.RightArrow); }
                // Press plus Frames(1) is used instead of Key so that Return comes before page 2
                // can arrive.
                App.Host.Press(KeyCode.RightArrow);
                App.Frames(1);
                App.Host.Press(KeyCode.Return);
                App.Frames(1);
                Assert.IsType<Course>(App.Top);
                Assert.True(App.Until(() => !((Window)App.Top).Enter));
                App.Key(KeyCode.Escape);
                Assert.True(App.Until(() => App.Top == Page));
                Assert.Contains("api get_course type=4 cate_id=1 p=2 count=7", App.Output.ToString());

                // The 12th course comes with page 2.
                for (int i = 0; i < 12 && !Titles(Row).Contains("海底针与闪通臂"); i++)
                {
                    App.Key(KeyCode.RightArrow);
                    // Once the row ends at page 1's last course (the 7th), page 2 is on its way.
                    Assert.True(App.Until(() => ((CourseBox)Row.Controls.Last()).ParentJsonIndex != 6));
                }
                Assert.Contains("海底针与闪通臂", Titles(Row));
                string Title = Focused(Row);
                App.Open<Course>();
                // 已有 begins the course page's participant count, which shows once its detail has
                // arrived.
                App.WaitFor("已有");
                Assert.Contains(Title, App.Texts());
            }
        }

        [Fact]
        public void CoursePageShowsTheCourseAndItsStartButtonOpensTheVideos()
        {
            using (App App = new App())
            {
                App.WaitFor("起势与左右野马分鬃");
                App.Key(KeyCode.DownArrow);
                Course Page = App.Open<Course>();
                App.WaitFor("开始该组动作习练");
                List<string> Texts = App.Texts();
                Assert.Contains("起势与左右野马分鬃", Texts);
                Assert.Contains("从预备式到起势，学会松肩沉肘、屈膝落胯，再练左右野马分鬃的弓步与分掌。", Texts);
                Assert.Contains(Texts, Text => Regex.IsMatch(Text, "^已有[0-9]+人参加习练$"));
                Assert.Contains("时长：22分钟", Texts);
                Assert.Contains("适于初学者", Texts);
                Assert.Contains("难度", Texts);
                // CttBox.Levels[1] holds five stars, with one X1 and four X0 for this course.
                Assert.Equal(new[] { CttBox.X1, CttBox.X0, CttBox.X0, CttBox.X0, CttBox.X0 }, CttBox.Levels[1].Controls.Select(Star => Star.BackgroundImage));
                CttBox Box = Assert.IsType<CttBox>(Page.Controls[1]);
                // The cover arrives after the texts, so the test polls for it and then finds it
                // cached as imgs/c101_cover.png.
                Assert.True(App.Until(() => Box.BackgroundImage.width > 1));
                Assert.True(File.Exists(Conf.CachePath + "imgs/c101_cover.png"));

                App.Open<VideosWindow>();
                // Opening VideosWindow loads only the first video.
                Assert.Equal(new[] { "video/101_1.mp4" }, Loads(App));
                // A guest's start is not recorded.
                Assert.DoesNotContain("api add_course", App.Output.ToString());
            }
        }

        [Fact]
        public void VideosPlayInTurnAndTheLastReportsThePracticeOnce()
        {
            using (App App = new App("1002"))
            {
                App.WaitFor("八段锦");
                App.Key(KeyCode.DownArrow);
                App.Open<Course>();
                App.WaitFor("适于中老年人");
                App.Open<VideosWindow>();
                // A signed-in user's start is reported through add_course with the video and
                // category ids.
                Assert.True(App.Until(() => App.Output.ToString().Contains("api add_course uid=1002 video_id=401 cate_id=4")));
                // Right loads video 2 and Left loads video 1 again. Two OnEnd calls then play
                // videos 2 and 3, which gives the five loads below.
                App.Key(KeyCode.RightArrow);
                App.Key(KeyCode.LeftArrow);
                App.Host.Player.OnEnd();
                App.Host.Player.OnEnd();
                Assert.Equal(new[] { "video/401_1.mp4", "video/401_2.mp4", "video/401_1.mp4", "video/401_2.mp4", "video/401_3.mp4" }, Loads(App));
                // There is no practice report while videos remain.
                Assert.Equal(0, Count(App, "api video_practice"));
                // The end of the third and last video closes the window back to Course, reports
                // practice_time once and unloads the player.
                App.Host.Player.OnEnd();
                Assert.True(App.Until(() => App.Top is Course));
                Assert.True(App.Until(() => Count(App, "api video_practice uid=1002") == 1));
                Assert.Matches("api video_practice uid=1002 practice_time=[0-9.]+ video_id=401 -> ok", App.Output.ToString());
                Assert.Equal(1, Count(App, "MediaPlayerCtrl.UnLoad"));
                // A further OnEnd after the window has closed adds no report, even after 30
                // frames.
                App.Host.Player.OnEnd();
                App.Frames(30);
                Assert.Equal(1, Count(App, "api video_practice"));

                // Esc closes the window and unloads the video.
                App.Open<VideosWindow>();
                // Reopening starts again from the first video, and Esc unloads it, making two
                // unloads in all.
                Assert.Equal("video/401_1.mp4", Loads(App).Last());
                App.Key(KeyCode.Escape);
                Assert.True(App.Until(() => App.Top is Course));
                Assert.Equal(2, Count(App, "MediaPlayerCtrl.UnLoad"));
            }
        }

        [Fact]
        public void ACourseWithoutVideosSaysSo()
        {
            using (App App = new App())
            {
                App.Key(KeyCode.RightArrow);
                App.WaitFor("共13个课件");
                App.Key(KeyCode.DownArrow);
                // Down and two rights choose the third category. Two more rights on its page reach
                // a course that has no videos.
                App.Key(KeyCode.RightArrow);
                App.Key(KeyCode.RightArrow);
                App.Open<CategoryCourse>();
                App.WaitFor("三十二式太极剑（下）");
                App.Key(KeyCode.RightArrow);
                App.Key(KeyCode.RightArrow);
                App.Open<Course>();
                App.WaitFor("三十二式太极剑（下）");
                // Return on that course page shows the no-video text, loads nothing and leaves
                // Course on top.
                App.Key(KeyCode.Return);
                App.WaitFor("该课程还没有教学视频");
                Assert.Empty(Loads(App));
                Assert.True(App.Until(() => App.Top is Course));
            }
        }

        [Fact]
        public void OfflinePagesShowTheirSavedReplyAndNewOnesSayTheyFailed()
        {
            using (App App = new App())
            {
                App.WaitFor("起势与左右野马分鬃");
                App.Key(KeyCode.RightArrow);
                App.WaitFor("共13个课件");
                // Both tabs and their covers finish loading while the server is up. The same pages
                // are then visited with the server stopped.
                Assert.True(App.Until(() => ((Home)App.Top).LoadImgs.Count == 0));
                App.Server.Stop();
                try
                {
                    App.Key(KeyCode.LeftArrow);
                    App.WaitFor("起势与左右野马分鬃");
                    App.Key(KeyCode.RightArrow);
                    App.WaitFor("共13个课件");
                    App.Key(KeyCode.DownArrow);
                    // This category page was never opened before the stop, so it shows 加载失败.
                    App.Key(KeyCode.Return);
                    App.WaitFor("加载失败");
                }
                finally
                {
                    // The server is restarted in finally so that later tests find the shared
                    // server running.
                    App.Server.Start();
                }
            }
        }
    }
}
