/*
 * Drives the app through its 设置 tab with key presses against the shared test server in App.Server,
 * then checks the screen, saved files, PlayerPrefs and what the server recorded. Each test builds
 * its own App in a using block and reaches the tab through Settings. Server data, changed only
 * under SyncRoot, and Conf settings outlive one App, so every test that changes them puts them
 * back in a finally block. Scan and NewCode are internal so other test classes can sign in the
 * same way: wait for a fresh code, then open the scan address with a uid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FrameworkTv;
using SelvaZo.Controls;
using SelvaZo.Pages;
using UnityEngine;
using Xunit;

namespace SelvaZo.Tests
{
    /// <summary>The 设置 tab: account panel and QR login, 英雄榜, 检查更新, 意见反馈, 关于我们.</summary>
    public class SettingsTests
    {
        /// <summary>Opens the 设置 tab and moves down into its tiles, onto 好友排名.</summary>
        static Home Settings(App App)
        {
            // Two RightArrow presses move the tab bar onto 设置, and DownArrow moves focus from the
            // tab row into the tiles, which the first test sees as Home.SelectedId 1.
            App.Key(KeyCode.RightArrow);
            App.Key(KeyCode.RightArrow);
            App.Key(KeyCode.DownArrow);
            // IsType both checks that the top window is still Home and casts it for callers.
            return Assert.IsType<Home>(App.Top);
        }

        /// <summary>Presses Esc and waits until the top window has slid out.</summary>
        static void Close(App App)
        {
            // Waiting for Home to be on top again keeps the next key press from reaching the
            // window that is still sliding out.
            App.Key(KeyCode.Escape);
            Assert.True(App.Until(() => App.Top is Home));
        }

        /// <summary>What a phone does with the code: opens the scan address with a uid.</summary>
        internal static void Scan(string Code, string Uid)
        {
            using (System.Net.Http.HttpClient Client = new System.Net.Http.HttpClient())
            {
                // Only the uid is escaped, because tests pass path-like ids such as "../x"; the
                // code is sent as given.
                Client.GetStringAsync("http://127.0.0.1:" + App.Server.HttpPort + "/scan?code=" + Code + "&uid=" + Uri.EscapeDataString(Uid)).Wait();
            }
        }

        /// <summary>The QR code the account panel shows.</summary>
        static Texture2D ShownCode()
        {
            // LoginCode is a non-public instance field of UserBox, read by reflection from the
            // single Conf.UserBox, and its background image is the code texture.
            return ((Framework.Control)typeof(UserBox).GetField("LoginCode", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Conf.UserBox)).BackgroundImage;
        }

        /// <summary>Waits for a QR code newer than OldCode to be shown, and returns it.</summary>
        internal static string NewCode(App App, string OldCode)
        {
            // Two conditions must both hold: the server has issued a code other than OldCode, and
            // the panel draws an image wider than one pixel. On failure the app's output is added
            // to the message.
            Assert.True(App.Until(() => App.Server.LastCode != OldCode && ShownCode().width > 1), "no new code shown\n" + App.Output);
            // The code comes from the server's LastCode, not from the drawn image.
            return App.Server.LastCode;
        }

        [Fact]
        public void SettingsTabShowsTheAccountPanelBesideFourTilesInATwoWideGrid()
        {
            using (App App = new App())
            {
                Home Home = Settings(App);
                App.WaitFor("扫码登陆");
                // Single throws if a label is drawn zero times or more than once, so this also
                // checks that each tile appears exactly once.
                List<GUI.Item> Tiles = new[] { "好友排名", "检查更新", "意见反馈", "关于我们" }.Select(Name => App.Host.Texts().Single(Item => Item.text == Name)).ToList();
                // Tiles 0 and 1 share a row, 2 and 3 share the next row, and 0 and 2 share a
                // column, which makes a two-wide grid.
                Assert.Equal(Tiles[0].rect.y, Tiles[1].rect.y);
                Assert.Equal(Tiles[2].rect.y, Tiles[3].rect.y);
                Assert.Equal(Tiles[0].rect.x, Tiles[2].rect.x);
                Assert.True(Tiles[2].rect.y > Tiles[0].rect.y && Tiles[1].rect.x > Tiles[0].rect.x);
                // The whole 扫码登陆 label lies left of the first tile column, so the account panel
                // sits beside the grid.
                Assert.True(App.Host.Texts().Single(Item => Item.text == "扫码登陆").rect.xMax < Tiles[0].rect.x);

                // Container 1 is the tile grid, and Home.SelectedId 1 means focus is in it.
                SelectsContainer Grid = Home.SelectContainers[1];
                Assert.Equal(1, Home.SelectedId);
                Assert.Equal(0, Grid.Index);
                // Trace: index 0, Right to 1, Down to 3, Left to 2, Up to 0, so index is row * 2 +
                // column.
                App.Key(KeyCode.RightArrow);
                Assert.Equal(1, Grid.Index);
                App.Key(KeyCode.DownArrow);
                Assert.Equal(3, Grid.Index);
                App.Key(KeyCode.LeftArrow);
                Assert.Equal(2, Grid.Index);
                App.Key(KeyCode.UpArrow);
                Assert.Equal(0, Grid.Index);
                // Up from the top row leaves the grid and moves focus back to container 0.
                App.Key(KeyCode.UpArrow);
                Assert.Equal(0, Home.SelectedId);
            }
        }

        [Fact]
        public void ScanningTheCodeSignsInAndTheNextStartIsSignedIn()
        {
            string Folder;
            // The user is read from the static server before any App exists, so both runs compare
            // against the same record.
            TaijiServer.User User = App.Server.FindUser("1004");
            using (App App = new App())
            {
                // The code is taken before the tab opens, so NewCode waits for one issued after
                // the panel asks.
                string OldCode = App.Server.LastCode;
                Settings(App);
                App.WaitFor("扫码登陆");
                Scan(NewCode(App, OldCode), "1004");
                App.WaitFor(User.Nickname);
                // Sex "0" gives 男 and any other value 女, followed by a full-width space and the
                // birthday.
                Assert.True(App.Shows((User.Sex == "0" ? "男　" : "女　") + User.Birthday));
                Assert.True(App.Shows("未知城市"));
                Assert.Equal("1004", Conf.UserBox.uid);
                Assert.Equal("1004", PlayerPrefs.GetString("uid"));
                // The profile file, named by uid in the users table folder, still holds the whole
                // login message of type 2.
                Assert.Contains("\"type\":2", File.ReadAllText(Conf.TablesData["users"] + "1004"));
                Assert.NotSame(Conf.UserBox.FacePic, Home.Face.BackgroundImage);
                // A transparent top-left pixel on Home.Face is checked right after sign-in, while
                // the face is a separate texture from UserBox.FacePic.
                Assert.True(Home.Face.BackgroundImage.GetPixel(0, 0).a <= 0);
                // The folder is kept so the second App starts over the same saved data.
                Folder = App.Folder;
            }
            using (App App = new App(null, Folder))
            {
                Settings(App);
                Assert.True(App.Shows(User.Nickname));
                // On the next start the saved profile is rewritten without a "type" field, after
                // the app's userinfo request.
                Assert.True(App.Until(() => !File.ReadAllText(Conf.TablesData["users"] + "1004").Contains("\"type\"")));
                Assert.Contains("api userinfo uid=1004", App.Output.ToString());
                // The face counts as loaded once it is 128 pixels wide.
                Assert.True(App.Until(() => Home.Face.BackgroundImage != null && Home.Face.BackgroundImage.width == 128));
            }
        }

        [Fact]
        public void ALoginWithoutDataOrWithAPathForUidAsksForANewCode()
        {
            // A user whose uid is a relative path is added so the login server has a record to
            // send for "../x".
            TaijiServer.User Odd = new TaijiServer.User { Uid = "../x", Nickname = "路径", HeadImg = "/faces/odd.png" };
            lock (App.Server.SyncRoot) { App.Server.Data.Users.Add(Odd); }
            try
            {
                using (App App = new App())
                {
                    string Code = App.Server.LastCode;
                    Settings(App);
                    // Each uid gets the same round: a fresh code, a scan, the error box, and
                    // Return to dismiss it.
                    foreach (string Uid in new[] { "9999", "../x" })
                    {
                        // The previous code is passed each time, so each round waits for a code
                        // newer than the last.
                        Code = NewCode(App, Code);
                        Scan(Code, Uid);
                        App.WaitFor("数据错误，请重新扫码登陆！");
                        App.Key(KeyCode.Return);
                        Assert.False(App.Shows("数据错误"));
                    }
                    // After the last error a new code still appears, no uid is kept, and nothing
                    // is written at users + "../x", a path that would leave the users folder.
                    NewCode(App, Code);
                    Assert.Equal("", Conf.UserBox.uid);
                    Assert.False(File.Exists(Conf.TablesData["users"] + "../x"));
                    Assert.True(App.Shows("扫码登陆"));
                }
            }
            finally
            {
                lock (App.Server.SyncRoot) { App.Server.Data.Users.Remove(Odd); }
            }
        }

        [Fact]
        public void ALoginMessageSplitOverReadsOrSentWithTheNextIsReadWhole()
        {
            // The test is the login server here, to choose how the messages are cut.
            System.Net.Sockets.TcpListener Listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port.
            Listener.Start();
            try
            {
                using (App App = new App())
                {
                    // The port is set after App is built but before the tab opens, so the panel
                    // connects to this listener.
                    Conf.Port = ((System.Net.IPEndPoint)Listener.LocalEndpoint).Port;
                    Settings(App);
                    Assert.True(App.Until(() => Listener.Pending()));
                    using (System.Net.Sockets.Socket Peer = Listener.AcceptSocket())
                    {
                        Peer.ReceiveTimeout = 5000;
                        // The app's first request is read and discarded; its content is not
                        // checked.
                        Peer.Receive(new byte[64]);
                        // The code message carries an 8 by 8 PNG, so a shown width of 8 tells it
                        // apart from any earlier code.
                        byte[] Code = System.Text.Encoding.UTF8.GetBytes("{\"status\":1,\"type\":1,\"data\":\"" + Convert.ToBase64String(new Texture2D(8, 8).EncodeToPNG()) + "\"}");
                        byte[] Profile = System.Text.Encoding.UTF8.GetBytes("{\"status\":1,\"type\":2,\"data\":{\"uid\":\"1001\",\"nickname\":\"张明\",\"sex\":\"0\",\"birthday\":\"1956-03-12\",\"pos_city\":\"北京\",\"head_img\":\"/head/u1001.png\"}}");
                        // Half the message, a 300 ms pause, then the rest, so one message arrives
                        // over two reads.
                        Peer.Send(Code, Code.Length / 2, System.Net.Sockets.SocketFlags.None);
                        System.Threading.Thread.Sleep(300);
                        Peer.Send(Code.Skip(Code.Length / 2).ToArray());
                        // Only the rejoined whole message can decode to the 8-wide image.
                        Assert.True(App.Until(() => ShownCode().width == 8));
                        // A new code and the sign-in in one write.
                        Peer.Send(Code.Concat(Profile).ToArray());
                        App.WaitFor("张明");
                        // The saved file must equal Profile byte for byte, so the code message in
                        // the same write was cut off cleanly before it.
                        Assert.Equal(Profile, File.ReadAllBytes(Conf.TablesData["users"] + "1001"));
                    }
                }
            }
            finally
            {
                // The shared server's login port is restored for later tests.
                Conf.Port = App.Server.LoginPort;
                Listener.Stop();
            }
        }

        [Fact]
        public void AFaceThatFailsToDownloadDoesNotHoldUpTheFacesAfterIt()
        {
            TaijiServer.User First;
            // The first user's face is pointed at a .jpg path instead of .png, which this test
            // treats as a failed download; the finally block restores it.
            lock (App.Server.SyncRoot) { First = App.Server.FindUser("1001"); First.HeadImg = "/head/u1001.jpg"; }
            try
            {
                using (App App = new App())
                {
                    Settings(App);
                    RankList RankList = App.Open<RankList>();
                    // The list counts as loaded once it holds six rows and the first is a
                    // RankUser.
                    Assert.True(App.Until(() => RankList.SelectContainers[1].Controls.Count == 6 && RankList.SelectContainers[1].Controls[0] is RankUser));
                    // LoadImgs must empty, so the faces queued after the failed one still finish.
                    Assert.True(App.Until(() => RankList.LoadImgs.Count == 0));
                }
            }
            finally
            {
                lock (App.Server.SyncRoot) { First.HeadImg = "/head/u1001.png"; }
            }
        }

        [Fact]
        public void HeroListShowsWeekAndMonthRowsAndScrollsOnEveryVisit()
        {
            using (App App = new App())
            {
                Settings(App);
                // A second visit checks that nothing from the first, such as scroll or selection,
                // carries over.
                for (int Visit = 0; Visit < 2; Visit++)
                {
                    RankList RankList = App.Open<RankList>();
                    App.WaitFor("分钟");
                    Assert.Equal(1, App.Texts().Count(Text => Text == "本周"));
                    Assert.Equal(1, App.Texts().Count(Text => Text == "本月"));
                    foreach (string TimeKey in new[] { "this_week", "this_month" })
                    {
                        // RightArrow on the tab row switches from 本周 to 本月.
                        if (TimeKey == "this_month") { App.Key(KeyCode.RightArrow); }
                        SelectsContainer List = RankList.SelectContainers[1];
                        Assert.True(App.Until(() => List.Controls.Count == 6 && List.Controls[0] is RankUser), TimeKey + "\n" + App.Host.Screen());
                        List<RankUser> Rows = List.Controls.Cast<RankUser>().ToList();
                        Func<TaijiServer.User, double> Time = u => TimeKey == "this_week" ? u.WeekSeconds : u.MonthSeconds;
                        List<TaijiServer.User> Users;
                        // Expected order: most time first, ties broken by ordinal uid, copied
                        // under the lock.
                        lock (App.Server.SyncRoot) { Users = App.Server.Data.Users.OrderByDescending(Time).ThenBy(u => u.Uid, StringComparer.Ordinal).ToList(); }
                        for (int i = 0; i < Rows.Count; i++)
                        {
                            // Example: 1250 seconds gives Math.Round(20.83), shown as 21分钟; with
                            // First 3000 and Seconds 1500, the bar is half the first row's width,
                            // checked to two decimal places.
                            double Seconds = Math.Round(Time(Users[i])), First = Math.Round(Time(Users[0]));
                            Assert.Equal("<b>" + (i + 1) + "</b>", Rows[i].No.Text);
                            Assert.Equal(Users[i].Nickname, Rows[i].NickName.Text);
                            Assert.Equal(Math.Round(Seconds / 60) + "分钟", Rows[i].Minutes.Text);
                            Assert.Equal(Rows[0].Circle_.Rect.width * Seconds / First, Rows[i].Circle_.Rect.width, 2);
                        }
                        Assert.True(App.Until(() => Rows.All(Row => Row.Face.BackgroundImage.width == 128)));
                        Assert.Equal(0f, List.Scroll.y);
                        // Six presses end on index 5, the last of six rows, scrolling the list up
                        // so Scroll.y is negative and the first user leaves the screen.
                        for (int i = 0; i < 6; i++) { App.Key(KeyCode.DownArrow); }
                        Assert.Equal(5, List.Index);
                        Assert.True(List.Scroll.y < 0);
                        Assert.True(App.Shows(Users[5].Nickname));
                        Assert.False(App.Shows(Users[0].Nickname));
                        // Going back up to the tab row must reset the scroll to 0 before the other
                        // period is checked.
                        while (RankList.SelectedId > 0) { App.Key(KeyCode.UpArrow); }
                        Assert.Equal(0f, List.Scroll.y);
                    }
                    Close(App);
                }
            }
        }

        [Fact]
        public void ASecondHeroListShowsItsOwnLoadingErrorAndStartsAtTheTop()
        {
            using (App App = new App())
            {
                Settings(App);
                RankList First = App.Open<RankList>();
                Assert.True(App.Until(() => First.SelectContainers[1].Controls.Count == 6 && First.SelectContainers[1].Controls[0] is RankUser));
                // The first list is scrolled down, so the second can show that it does not inherit
                // that scroll.
                for (int i = 0; i < 6; i++) { App.Key(KeyCode.DownArrow); }
                Assert.True(First.SelectContainers[1].Scroll.y < 0);
                Close(App);
                List<TaijiServer.User> Users;
                // Server users are copied and cleared to make the next load fail; the finally
                // block puts them back.
                lock (App.Server.SyncRoot) { Users = App.Server.Data.Users.ToList(); App.Server.Data.Users.Clear(); }
                try
                {
                    RankList Second = App.Open<RankList>();
                    App.WaitFor("获取数据失败");
                    Assert.Equal(0f, Second.SelectContainers[1].Scroll.y);
                    // With no rows, DownArrow still moves focus into container 1.
                    App.Key(KeyCode.DownArrow);
                    Assert.Equal(1, Second.SelectedId);
                }
                finally
                {
                    lock (App.Server.SyncRoot) { App.Server.Data.Users.AddRange(Users); }
                }
            }
        }

        [Fact]
        public void CheckForUpdatesSaysLatestOrDownloadsAndOpensThePackage()
        {
            using (App App = new App())
            {
                Settings(App);
                // RightArrow moves from 好友排名 to 检查更新, grid index 1.
                App.Key(KeyCode.RightArrow);
                App.Key(KeyCode.Return);
                App.WaitFor("当前版本已是最新版，无需更新！");
                App.Key(KeyCode.Return);
                Assert.False(App.Shows("当前版本"));
                // A server version of "2" makes an update available; the finally block sets it
                // back to "1".
                lock (App.Server.SyncRoot) { App.Server.Data.Version.Version = "2"; }
                try
                {
                    App.Key(KeyCode.Return);
                    App.WaitFor("检查到有更新版本，是否更新？");
                    Assert.Equal(1, App.Texts().Count(Text => Text == "取消"));
                    App.Key(KeyCode.Return);
                    HashSet<string> Seen = new HashSet<string>();
                    // Every poll adds the texts on screen to Seen, because the 下载进度 lines pass
                    // quickly and a single later look could miss them.
                    Assert.True(App.Until(() => { Seen.UnionWith(App.Texts()); return App.Shows("下载完成，是否安装新版本？"); }));
                    Assert.Contains(Seen, Text => Text.StartsWith("下载进度 "));
                    // The package is saved in the cache folder at 2 MiB.
                    Assert.Equal(2 * 1024 * 1024, new FileInfo(Conf.CachePath + "SelvaZo.apk").Length);
                    App.Key(KeyCode.Return);
                    // Install goes through Application.OpenURL with the package path, which
                    // appears in the output.
                    Assert.Contains("Application.OpenURL: " + Conf.CachePath + "SelvaZo.apk", App.Output.ToString());
                    // After the install call, RightArrow then Return leaves no message box open.
                    App.Key(KeyCode.RightArrow);
                    App.Key(KeyCode.Return);
                    Assert.Empty(FrameworkTv.MessageBox.MessageBoxs);

                    App.Key(KeyCode.Return);
                    App.WaitFor("检查到有更新版本，是否更新？");
                    // Changing the file name while the update prompt is open makes the next
                    // download end in 下载失败.
                    lock (App.Server.SyncRoot) { App.Server.Data.Version.File = "SelvaZo-2.apk"; }
                    App.Key(KeyCode.Return);
                    App.WaitFor("下载失败，请稍后再试！");
                    App.Key(KeyCode.Return);
                    Assert.Empty(FrameworkTv.MessageBox.MessageBoxs);
                }
                finally
                {
                    lock (App.Server.SyncRoot) { App.Server.Data.Version.Version = "1"; App.Server.Data.Version.File = "SelvaZo.apk"; }
                }
            }
        }

        [Fact]
        public void FeedbackSendsTheTickedItemsPackedOrJustClosesWhenNoneIsTicked()
        {
            // The app starts signed in, and the checks at the end expect the feedback to come from
            // 1005.
            using (App App = new App("1005"))
            {
                int Sent = App.Server.Feedback.Count;
                Settings(App);
                // DownArrow moves from 好友排名 to 意见反馈, grid index 2.
                App.Key(KeyCode.DownArrow);
                Comment Comment = App.Open<Comment>();
                App.WaitFor("1、视频播放不流畅");
                Assert.True(App.Shows("5、界面操作不方便"));
                // Focus moves off the item list, and Return with nothing ticked closes the page
                // without sending or showing a message box.
                while (Comment.SelectedId == 0) { App.Key(KeyCode.DownArrow); }
                App.Key(KeyCode.Return);
                Assert.True(App.Until(() => App.Top is Home));
                Assert.Equal(Sent, App.Server.Feedback.Count);
                Assert.Empty(FrameworkTv.MessageBox.MessageBoxs);

                string Title;
                // The first advice title is renamed on the server, and the finally block restores
                // it.
                lock (App.Server.SyncRoot) { Title = App.Server.Data.Advice[0].Title; App.Server.Data.Advice[0].Title = "新的选项"; }
                try
                {
                    // Press and one frame, instead of Key, let the page be inspected before its
                    // reload: it must first show the old title, then the server's new one.
                    App.Host.Press(KeyCode.Return);
                    App.Frames(1);
                    Comment = Assert.IsType<Comment>(App.Top);
                    Assert.Equal("1、" + Title, ((CommentItem)Comment.SelectContainers[0].Controls[0]).Text.Text);
                    App.WaitFor("1、新的选项");
                }
                finally
                {
                    lock (App.Server.SyncRoot) { App.Server.Data.Advice[0].Title = Title; }
                }
                // Ticking waits until Comment.Enter has cleared.
                Assert.True(App.Until(() => !Comment.Enter));
                // The keys tick item 1, tick and untick item 2, and tick item 3, so Value packs
                // items 1 and 3 as 13.
                App.Key(KeyCode.Return);
                App.Key(KeyCode.DownArrow);
                App.Key(KeyCode.Return);
                App.Key(KeyCode.Return);
                App.Key(KeyCode.DownArrow);
                App.Key(KeyCode.Return);
                Assert.Equal(13, Comment.Value);
                while (Comment.SelectedId == 0) { App.Key(KeyCode.DownArrow); }
                App.Key(KeyCode.Return);
                App.WaitFor("感谢您的宝贵意见！");
                Assert.True(App.Until(() => App.Server.Feedback.Count == Sent + 1));
                // The server gets the packed value as the string adv_id "13".
                Assert.Equal("13", App.Server.Feedback.Last().AdvId);
                Assert.Equal("1005", App.Server.Feedback.Last().Uid);
                Assert.Contains("feedback from 1005 (赵志强): adv_id=13", App.Output.ToString());
            }
        }

        [Fact]
        public void AboutShowsTheServersTextThenItsSavedCopyOrElseTheBuiltInText()
        {
            // The project address and the server's About text are kept so the visits can switch
            // address and the finally block can restore it.
            string About, Url = Conf.ProjectUrl;
            lock (App.Server.SyncRoot) { About = App.Server.Data.About; }
            using (App App = new App())
            {
                Settings(App);
                // DownArrow then RightArrow reaches 关于我们, grid index 3.
                App.Key(KeyCode.DownArrow);
                App.Key(KeyCode.RightArrow);
                try
                {
                    // Offline with nothing saved, online, then offline with the saved copy.
                    foreach (string[] Visit in new[] { new[] { "http://127.0.0.1:1/", "传统太极拳的习练没有想像中那么高深" }, new[] { Url, About }, new[] { "http://127.0.0.1:1/", About } })
                    {
                        string Expected = Visit[1];
                        Conf.ProjectUrl = Visit[0];
                        // The output must grow after opening, so the expected text is matched
                        // against this visit's load and not text still on screen from before.
                        string Before = App.Output.ToString();
                        App.Open<Aboutus>();
                        Assert.True(App.Until(() => App.Output.ToString().Length > Before.Length && App.Shows(Expected)), "never shown: " + Expected + "\n" + App.Host.Screen());
                        // Ten more frames confirm that nothing replaces the text afterwards.
                        App.Frames(10);
                        Assert.True(App.Shows(Expected));
                        Close(App);
                    }
                }
                finally
                {
                    Conf.ProjectUrl = Url;
                }
            }
        }
    }
}
