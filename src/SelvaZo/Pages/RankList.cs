/*
 * Shows the hero ranking window, with a week/month menu above two ranking lists. Its controls are
 * static, created by the first window and reused, so each constructor re-adds them, clears the
 * menu and lists, and shows a shared loading label. Each constructor also rebuilds ScrollAction
 * and MainAction so they refer to this window. The week request runs first; its callback queues
 * the week render on the main thread, then reuses nvc to request the month ranking, whose callback
 * queues the month render. Repaint maps the menu index to the visible list and downloads queued
 * avatars one at a time.
 */
using Framework;
using FrameworkTv;
using LitJson;
using Network;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using UnityEngine;

namespace SelvaZo.Pages
{
    /// <summary>
    /// 英雄榜
    /// </summary>
    class RankList : FrameworkTv.Window
    {
        /// <summary>
        /// White backdrop whose position anchors the layout of every other control.
        /// </summary>
        static Control CttBg;
        static Label Title;
        static Label Month;
        static Label UpdateDate;
        /// <summary>
        /// 本周标签
        /// </summary>
        static Label ThisWeek;
        /// <summary>
        /// 本月标签
        /// </summary>
        static Label ThisMonth;
        /// <summary>
        /// 横线1
        /// </summary>
        static Control Line1;
        /// <summary>
        /// 横线2
        /// </summary>
        static Control Line2;
        /// <summary>
        /// 竖线
        /// </summary>
        static Control Line3;

        /// <summary>
        /// 菜单列表
        /// </summary>
        static SelectsContainer Menus;
        /// <summary>
        /// 周排行榜
        /// </summary>
        static SelectsContainer WeekList;
        /// <summary>
        /// 月排行榜
        /// </summary>
        static SelectsContainer MonthList;
        /// <summary>
        /// 选择周后执行
        /// </summary>
        static Action WeekAction;
        /// <summary>
        /// 选择月后执行
        /// </summary>
        static Action MonthAction;

        /// <summary>
        /// Scroll handler that both lists point at, rebuilt for each window in the constructor.
        /// </summary>
        static Action ScrollAction;

        /// <summary>
        /// Response holders for the two requests, replaced for each window before they are filled.
        /// </summary>
        static JsonData MonthJSonData;
        static JsonData WeekJSonData;
        /// <summary>
        /// Request parameters shared by the week and month requests. WeekAction edits them in place
        /// for the second call.
        /// </summary>
        static NameValueCollection nvc;
        /// <summary>
        /// Renders one response into one list, reading minutes under the given key. It is rebuilt
        /// for each window so that failures are written into this window's loading label.
        /// </summary>
        static Action<SelectsContainer, JsonData, string> MainAction;
        /// <summary>
        /// 当前选择的排行类型
        /// </summary>
        static SelectsContainer SelectedContainer;

        /// <summary>
        /// 正在加载的网址
        /// </summary>
        SelvaZo.Controls.T2dFromUrl BusyT2dFromUrl;
        /// <summary>
        /// 需要加载的图片
        /// </summary>
        public static List<SelvaZo.Controls.T2dFromUrl> LoadImgs = new List<SelvaZo.Controls.T2dFromUrl>();

        /// <summary>
        /// 当前菜单索引
        /// </summary>
        byte index = 255;

        // 借用同一个网络管理器
        HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// 创建英雄榜窗口
        /// </summary>
        public RankList()
        {
            // Backdrop and logo are shared with Home.
            base.BackgroundImage = Home.Cttbg;
            base.AddChild(Home.Logo);

            /// 排行背景
            if (CttBg == null)
            {
                CttBg = new Control();
                CttBg.BackgroundImage = FrameworkTv.Global.White;
                CttBg.Rect.x = 314 * GDI.GUIWidthScale;
                CttBg.Rect.y = Home.Header.Rect.height + GDI.GUIWidthScale * 20;
                CttBg.Rect.width = 1200 * GDI.GUIWidthScale;
                // Fills from the backdrop's top to the window's bottom.
                CttBg.Rect.height = Rect.height - CttBg.Rect.y;
            }
            AddChild(CttBg);

            /// 英雄榜
            if (Title == null)
            {
                Title = new Label();
                Title.ForeColor = Conf.Gray2;
                Title.FontSize = Conf.FontSize34;
                Title.TextAnchor = TextAnchor.MiddleLeft;
                Title.Rect.x = CttBg.Rect.x + 60 * GDI.GUIWidthScale;
                Title.Rect.y = CttBg.Rect.y;
                // Three font-size widths hold the three-character title; UpdateDate likewise gets
                // ten for its ten-character text.
                Title.Rect.width = Title.GUIFontSize * 3;
                Title.Rect.height = 100 * GDI.GUIWidthScale;

                Title.Text = "英雄榜";
            }
            AddChild(Title);

            /// 月份
            if (Month == null)
            {
                Month = new Label();
                Month.ForeColor = Conf.Gray2;
                Month.FontSize = Conf.FontSize34;
                Month.TextAnchor = TextAnchor.MiddleRight;
                Month.Rect.x = CttBg.Rect.x;
                Month.Rect.y = CttBg.Rect.y;
                Month.Rect.width = 812 * GDI.GUIWidthScale;
                Month.Rect.height = Title.Rect.height;
            }
            // Set on every construction, outside the creation block, so a reused label shows the
            // current month.
            Month.Text = DateTime.Now.Month + "月";
            AddChild(Month);

            /// 更新标签
            if (UpdateDate == null)
            {
                UpdateDate = new Label();
                UpdateDate.ForeColor = Conf.Gray4;
                UpdateDate.FontSize = Conf.FontSize28;
                UpdateDate.TextAnchor = TextAnchor.MiddleLeft;
                UpdateDate.Rect.x = CttBg.Rect.x + 846 * GDI.GUIWidthScale;
                UpdateDate.Rect.y = CttBg.Rect.y;
                UpdateDate.Rect.width = UpdateDate.GUIFontSize * 10;
                UpdateDate.Rect.height = Title.Rect.height;
                UpdateDate.Text = "每月1号更新一次排名";
            }
            AddChild(UpdateDate);


            /// 菜单
            if (Menus == null)
            {
                Menus = new SelectsContainer();
                Menus.Rect.x = CttBg.Rect.x;
                Menus.Rect.y = Title.Rect.y + Title.Rect.height;
                Menus.Rect.width = CttBg.Rect.width;
                Menus.Rect.height = 80 * GDI.GUIWidthScale;

                // State for the paired RepaintAction calls: L is the highlighted label and Color
                // its saved text colour.
                Label L = null;
                bool B = false;
                Color Color = Color.white;
                Menus.SelectedControlAction = (SelectedControl) =>
                {
                    
                };

                // The first call (B false) gives the label at Menus.Index white text on
                // Conf.Gray3T2d. The second restores its colour and clears the background, so the
                // highlight lasts only between the two calls.
                Menus.RepaintAction = () =>
                {
                    if (B)
                    {
                        B = false;
                        L.ForeColor = Color;
                        L.BackgroundImage = null;
                    }
                    else
                    {
                        B = true;
                        L = (Label)Menus.Controls[Menus.Index];
                        Color = L.ForeColor;
                        L.ForeColor = Color.white;
                        L.BackgroundImage = Conf.Gray3T2d;
                    }
                };
            }
            // The static menu keeps its children, so both labels are cleared before being
            // re-added, and Index returns to the week entry.
            Menus.Controls.Clear();
            Menus.Index = 0;
            // Slot 1 stays null until the Index setter places the chosen list there.
            SelectContainers = new SelectsContainer[2];
            SelectContainers[0] = Menus;
            AddChild(SelectContainers[0]);

            /// 本周
            if (ThisWeek == null)
            {
                ThisWeek = new Label();
                ThisWeek.ForeColor = Conf.Gray3;
                ThisWeek.FontSize = Conf.FontSize34;
                ThisWeek.TextAnchor = TextAnchor.MiddleCenter;
                ThisWeek.Rect.width = SelectContainers[0].Rect.width / 2;
                ThisWeek.Rect.height = SelectContainers[0].Rect.height;

                ThisWeek.Text = "本周";
            }
            SelectContainers[0].AddChild(ThisWeek);

            /// 本月
            if (ThisMonth == null)
            {
                ThisMonth = new Label();
                ThisMonth.ForeColor = Conf.Gray3;
                ThisMonth.FontSize = Conf.FontSize34;
                ThisMonth.TextAnchor = TextAnchor.MiddleCenter;
                // The two labels split the menu into halves side by side.
                ThisMonth.Rect.x = ThisWeek.Rect.width;
                ThisMonth.Rect.width = ThisWeek.Rect.width;
                ThisMonth.Rect.height = SelectContainers[0].Rect.height;
                ThisMonth.Text = "本月";
            }
            SelectContainers[0].AddChild(ThisMonth);

            /// 选择框上横线
            if (Line1 == null)
            {
                Line1 = new Control();
                Line1.BackgroundImage = Conf.Gray3T2d;
                Line1.Rect.width = ThisWeek.Rect.width;
                Line1.Rect.height = FrameworkTv.Global.LineSizeF;
                // Horizontal lines along the menu's top and bottom edges, with a vertical line
                // between them. Their x is set by the Index setter.
                Line1.Rect.y = SelectContainers[0].Rect.y;
            }
            AddChild(Line1);

            /// 选择框下横线
            if (Line2 == null)
            {
                Line2 = new Control();
                Line2.BackgroundImage = Conf.Gray3T2d;
                Line2.Rect.width = ThisWeek.Rect.width;
                Line2.Rect.height = FrameworkTv.Global.LineSizeF;
                Line2.Rect.y = SelectContainers[0].Rect.y + SelectContainers[0].Rect.height - Line2.Rect.height;
            }
            AddChild(Line2);

            /// 选择框竖线
            if (Line3 == null)
            {
                Line3 = new Control();
                Line3.BackgroundImage = Conf.Gray3T2d;
                Line3.Rect.y = Line1.Rect.y + Line1.Rect.height;
                Line3.Rect.width = FrameworkTv.Global.LineSizeF;
                Line3.Rect.height = Line2.Rect.y - Line3.Rect.y;
            }
            AddChild(Line3);


            // Rebuilt for each window, so the handlers read this window's SelectedId and label.
            {
                Control SC = this;
                float scroll = 0;
                int index = 0;

                ScrollAction = () =>
                {
                    // Reacts only while the list has focus (SelectedId 1) and its selection has
                    // changed.
                    if (SelectedId == 1 && index != SelectedContainer.Index)
                    {
                        index = SelectedContainer.Index;
                        SC = SelectedContainer.Controls[index];

                        // scroll is the selected item's top as seen in the viewport.
                        scroll = SelectedContainer.Scroll.y + SC.Rect.y;
                        // Below the bottom edge: the list scrolls so the selected item takes the
                        // first item's position.
                        if (scroll > SelectedContainer.Rect.height)
                        {
                            SelectedContainer.Scroll.y = -SC.Rect.y + SelectedContainer.Controls[0].Rect.y;
                        }
                        else
                            if (scroll < 0)
                            {
                                // Above the top edge: within the first five entries the list
                                // returns to 0. Otherwise item index - 4 goes to the top, making
                                // the selection the fifth visible row; for example, index 7 shows
                                // items 3 to 7.
                                if (index < 5)
                                {
                                    SelectedContainer.Scroll.y = 0;
                                }
                                else
                                {
                                    SC = SelectedContainer.Controls[index - 4];
                                    SelectedContainer.Scroll.y = -SC.Rect.y + SelectedContainer.Controls[0].Rect.y;
                                }
                            }
                    }
                };
            }

            /// 周排行
            if (WeekList == null)
            {
                WeekList = new SelectsContainer();
                WeekList.LineMaxCounts = 1;
                WeekList.Rect.x = CttBg.Rect.x;
                WeekList.Rect.y = SelectContainers[0].Rect.y + SelectContainers[0].Rect.height;
                WeekList.Rect.width = 1140 * GDI.GUIWidthScale;
                WeekList.Rect.height = 600 * GDI.GUIWidthScale;

                // Blink state for the paired selection calls. Both lists share it because
                // MonthList reuses this handler.
                Control SC = this;
                Color Color = Color.white;
                float Scale = 1;
                bool b = true;
                bool B = false;

                WeekList.ScrollAction = ScrollAction;
                // The first call of a pair sets the GUI.color alpha and the second puts alpha back
                // to 1. On the same row, alpha moves 0.01 per call between 0.5 and 1 and reverses
                // at each bound, so a full fade and return takes about 100 calls. A newly selected
                // row restarts at 0.5 and rises.
                WeekList.SelectedControlAction = (SelectedControl) =>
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
                        if (SelectedControl.Equals(SC))
                        {
                            if (Scale >= 1)
                            {
                                b = false;
                            }
                            else if (Scale <= 0.5f)
                            {
                                b = true;
                            }

                            if (b)
                            {
                                Scale += 0.01f;
                            }
                            else
                            {
                                Scale -= 0.01f;
                            }
                        }
                        else
                        {
                            SC = SelectedControl;
                            Scale = 0.5f;
                        }
                        Color.a = Scale;
                        GUI.color = Color;
                    }
                };
            }

            /// 月排行
            if (MonthList == null)
            {
                MonthList = new SelectsContainer();
                MonthList.LineMaxCounts = 1;
                MonthList.Rect.x = WeekList.Rect.x;
                MonthList.Rect.y = WeekList.Rect.y;
                MonthList.Rect.width = WeekList.Rect.width;
                MonthList.Rect.height = WeekList.Rect.height;
                MonthList.ScrollAction = ScrollAction;
                MonthList.SelectedControlAction = WeekList.SelectedControlAction;
            }
            // Lists made by an earlier window still hold that window's handler, so both are
            // pointed at the one just built.
            WeekList.ScrollAction = MonthList.ScrollAction = ScrollAction;

            /// 加载数据
            Label Label = new Label();
            // A single label instance sits in both lists as the placeholder. MainAction writes
            // failures into it and clears it away on success.
            Label.Rect.size = WeekList.Rect.size;
            Label.TextAnchor = TextAnchor.MiddleCenter;
            Label.Text = "数据加载中...";
            MonthList.Controls.Clear();
            MonthList.AddChild(Label);
            WeekList.Controls.Clear();
            WeekList.AddChild(Label);
            // Selection and scroll are reset because the static lists keep them between windows.
            MonthList.Index = WeekList.Index = 0;
            MonthList.Scroll.y = WeekList.Scroll.y = 0;

            {
                MainAction = (SelectsContainer, JSonData, TimeKey) =>
                {
                    JSonData = JSonData.me;

                    // Checks run in order: missing status, status 0 (server error text if
                    // present), data not an array, and an empty array. Each leaves its message in
                    // the loading label.
                    if (!JSonData.ContainsKey("status"))
                    {
                        Label.Text = "加载失败";
                        return;
                    }
                    if (JSonData["status"].Equals(0))
                    {
                        if (JSonData.ContainsKey("error"))
                        {
                            Label.Text = (string)JSonData["error"];
                        }
                        else
                        {
                            Label.Text = "加载数据失败";
                        }
                        return;
                    }

                    if (!JSonData.ContainsKey("data") || !JSonData["data"].IsArray)
                    {
                        Label.Text = "数据错误";
                        return;
                    }
                    var data = JSonData["data"];

                    if (data.Count < 1)
                    {
                        Label.Text = "获取数据失败";
                        return;
                    }

                    // Clearing removes the loading label before rows are added.
                    SelectsContainer.Controls.Clear();
                    RankUser Item;
                    float Space = GDI.GUIWidthScale * 44;
                    float Watch_Time = 0;
                    float LastWatch_Time = 0;
                    for (byte i = 0; i < data.Count; i++)
                    {
                        Item = new RankUser(WeekList.Rect.width, GDI.GUIWidthScale * 76, data[i]);
                        // Rows stack with half a gap above the first: at scale 1, with row height
                        // h, row i starts at 22 + (h + 44) * i.
                        Item.Rect.y = Space / 2 + (Item.Rect.height + Space) * i;
                        Item.No.Text = "<b>" + (i + 1) + "</b>";
                        // The first row's value is the reference and gets a full bar. A later row
                        // also gets a full bar when the reference is 0 or the row exceeds it,
                        // otherwise a proportional share: reference 3600 and value 1800 give half
                        // width.
                        if (i == 0)
                        {
                            LastWatch_Time = float.Parse((string)data[i][TimeKey]);
                            Item.Circle_.Rect.width = Item.CircBg_.Rect.width;
                            Watch_Time = Mathf.Round(LastWatch_Time / 60f);
                        }
                        else
                        {
                            Watch_Time = float.Parse((string)data[i][TimeKey]);
                            if (LastWatch_Time == 0 || Watch_Time > LastWatch_Time)
                            {
                                Item.Circle_.Rect.width = Item.CircBg_.Rect.width;
                            }
                            else
                            {
                                Item.Circle_.Rect.width = Item.CircBg_.Rect.width * Watch_Time / LastWatch_Time;
                            }
                            // Values are divided by 60 and rounded for the minutes label, so 1800
                            // shows 30.
                            Watch_Time = Mathf.Round(Watch_Time / 60f);
                        }

                        Item.Minutes.Text = Watch_Time + "分钟";
                        // The background track starts where the filled bar ends and is narrowed so
                        // it still ends at CircBg_R.
                        Item.CircBg_.Rect.x = Item.Circle_.Rect.x + Item.Circle_.Rect.width;
                        Item.Circle_R.Rect.x = Item.CircBg_.Rect.x;
                        Item.CircBg_.Rect.width = Item.CircBg_R.Rect.x - Item.CircBg_.Rect.x;
                        SelectsContainer.AddChild(Item);


                        JsonData UserData = data[i]["user_data"];
                        // Queues the avatar download; Repaint takes items from this queue.
                        LoadImgs.Add(new SelvaZo.Controls.T2dFromUrl(Item.Face.BackgroundImage, (string)UserData["head_img"]));
                        Item.NickName.Text = (string)UserData["nickname"];
                    }
                };
            }

            // Fresh response holder and parameter collection for this window's requests.
            WeekJSonData = new JsonData();
            nvc = new NameValueCollection();
            if (WeekAction == null)
            {
                // Built once, but it reads the static fields at call time, so it serves later
                // windows too. It makes the month holder, queues the week render, then sets the
                // shared nvc to type 2 and requests the month ranking, whose completion runs
                // MonthAction.
                WeekAction = (() =>
                {
                    MonthJSonData = new JsonData();
                    GDI.MainThreadActions.Add(
                            () =>
                               {
                                   MainAction(WeekList, WeekJSonData, "this_week");
                               }
                        );
                    nvc["type"] = "2";
                    nvc.Remove("action");
                    // The cache path includes type and page, keeping the week and month replies
                    // apart.
                    API.UploadValues(API.watch_rank, nvc, MonthAction, MonthJSonData, Conf.CachePath + API.watch_rank + "&type=" + nvc["type"] + "&p=" + nvc["p"]);
                });
            }

            if (MonthAction == null)
            {
                MonthAction = (() =>
                    {
                        GDI.MainThreadActions.Add(
                         () =>
                         {
                             MainAction(MonthList, MonthJSonData, "this_month");
                         }
                     );
                    });
            }

            // uid is sent only for a logged-in user.
            if (Conf.UserBox.uid.Length > 0)
            {
                nvc.Add("uid", Conf.UserBox.uid);
            }
            nvc.Add("type", "1");

            // Ten entries from the first page.
            nvc.Add("count", "10");
            nvc.Add("p", "1");
            API.UploadValues(API.watch_rank, nvc, WeekAction, WeekJSonData, Conf.CachePath + API.watch_rank + "&type=" + nvc["type"] + "&p=" + nvc["p"]);
        }

        /// <summary>
        /// IndexControl
        /// </summary>
        byte Index
        {
            get
            {
                return index;
            }
            set
            {
                // Assigning the current value does nothing, so Repaint can set this every frame
                // and the list is swapped only on a real change.
                if (index == value)
                {
                    return;
                }
                index = value;
                // The shown list is removed first; on the first change slot 1 is still null.
                if (SelectContainers[1] != null)
                {
                    Controls.Remove(SelectContainers[1]);
                }
                // With the week chosen, the top and bottom lines run along the month half and the
                // vertical line sits at the menu's right edge. With the month chosen, they move to
                // the left half and the left edge.
                if (index == 0)
                {
                    Line1.Rect.x = Line2.Rect.x = SelectContainers[0].Rect.x + ThisWeek.Rect.width;
                    Line3.Rect.x = SelectContainers[0].Rect.x + SelectContainers[0].Rect.width - Line3.Rect.width;

                    SelectContainers[1] = SelectedContainer = WeekList;
                }
                else
                {
                    Line1.Rect.x = Line2.Rect.x = SelectContainers[0].Rect.x;
                    Line3.Rect.x = SelectContainers[0].Rect.x;

                    SelectContainers[1] = SelectedContainer = MonthList;
                }
                AddChild(SelectContainers[1]);
            }
        }

        /// <summary>
        /// 清除Free列表
        /// </summary>
        void ChgFree()
        {
            // Scales the downloaded avatar to 128 by 128 and rounds it with Fillet at 64, half
            // that size, before dropping it from the queue.
            LoadImgs[0].Image.LoadImage(Framework.Global.ScaleTexture2D(LoadImgs[0].Image, 128, 128).EncodeToPNG());
            Framework.Global.Fillet(ref LoadImgs[0].Image, 64, null);

            if (LoadImgs.Count > 0)
            {
                LoadImgs.RemoveAt(0);
            }
        }

        /// <summary>
        /// 重绘页面
        /// </summary>
        public override void Repaint()
        {
            // Follows the menu every frame. Because index starts at 255, the first frame always
            // attaches the week list.
            Index = (byte)SelectContainers[0].Index;

            // A download starts only when the head of the queue isn't already in flight. ChgFree
            // pops that head, so the next avatar starts on a later frame.
            if (LoadImgs.Count > 0 && BusyT2dFromUrl != LoadImgs[0])
            {
                BusyT2dFromUrl = LoadImgs[0];
                // 下载失败也要清除，后面的头像才能继续加载
                API.DownLoadImage(BusyT2dFromUrl.Image, BusyT2dFromUrl.url, API.OnError(ChgFree), ChgFree, HttpClient);
            }

            base.Repaint();
        }
    }
}
