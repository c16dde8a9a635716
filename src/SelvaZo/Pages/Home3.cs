/*
 * Builds the personal-centre tab: the shared user box on the left and a two-column grid of four
 * setting tiles in Home.SelectContainers[1]. A tile's click runs the entry of Actions at the same
 * index, so Names, BgNames and Actions must keep the same length and order. The update tile posts
 * a version check and compares the returned version with Conf.Ver. When they differ, one message
 * box is reused for the prompt, a download progress bar and the install-or-fail choice. A static
 * per-frame callback zooms the focused tile.
 */
using Framework;
using FrameworkTv;
using LitJson;
using Network;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using UnityEngine;

namespace SelvaZo.Pages
{
    /// <summary>
    /// 个人中心
    /// </summary>
    class Home3 : Panel
    {
        static Home Home;

        static Action<Control> SelectedControlAction;

        public Home3(Home home)
        {
            Home = home;

            // The page fills the home area under the header, and container 1 takes the same
            // height.
            Rect.height = Home.Rect.height - Pages.Home.Header.Rect.height;
            // Ensures slot 1 exists before it is filled below.
            Array.Resize(ref Home.SelectContainers, 2);

            this.AddChild(Conf.UserBox);

            Home.SelectContainers[1] = new SelectsContainer();
            this.AddChild(Home.SelectContainers[1]);
            float Space = 50 * GDI.GUIWidthScale;
            // The container starts 50 scaled units right of the user box and runs to the home's
            // right edge.
            Home.SelectContainers[1].Rect.x = Conf.UserBox.Rect.x + Conf.UserBox.Rect.width + Space;
            Home.SelectContainers[1].Rect.width = Home.Rect.width - Home.SelectContainers[1].Rect.x;
            Home.SelectContainers[1].Rect.height = Rect.height;

            if (SelectedControlAction == null)
            {
                Control SC = this;
                float Scale = 1;
                Vector2 Point = new Vector2(0, 0);
                bool B = false;
                // Calls come in pairs as B alternates: the first scales around the control's
                // centre and the second restores the identity GUI.matrix. Staying on one control
                // grows the scale by 0.005 up to the 1.05 cap, about nine steps from 1.005. A new
                // control restarts at 1.005.
                SelectedControlAction = (SelectedControl) =>
                {
                    if (B)
                    {
                        B = false;
                        GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1));
                    }
                    else
                    {
                        B = true;
                        if (SC.Equals(SelectedControl))
                        {
                            if (Scale < 1.05f)
                            {
                                Scale += 0.005f;
                            }
                        }
                        else
                        {
                            Scale = 1.005f;
                        }
                        SC = SelectedControl;
                        Point = new Vector2(SC.Rect.x + SC.Rect.width / 2, SC.Rect.y + SC.Rect.height / 2);

                        GUIUtility.ScaleAroundPivot(new Vector2(Scale, Scale), Point);
                    }
                };
            }

            Home.SelectContainers[1].SelectedControlAction = SelectedControlAction;
            // Two per line, matching the i % 2 columns of the layout loop below.
            Home.SelectContainers[1].LineMaxCounts = 2;

            string[] Names = { "好友排名", "检查更新", "意见反馈", "关于我们" };
            string[] BgNames = { "friendlist@3x", "update@3x", "message@3x", "aboutus@3x" };


            Action CheckUpdate = () =>
            {
                // One box carries the whole check: loading text now, then the result, the prompt,
                // the progress and the install choice.
                MessageBox MessageBox = new MessageBox(true);
                MessageBox.Content.Text = "正在获取版本信息...";

                // The request fills this local holder. The callback narrows it to the data object,
                // which the download step later reads for url.
                JsonData JSonData = new JsonData();
                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("type", "1");
                API.UploadValues(API.check_version, nvc, () =>
                {
                    JSonData = JSonData.me;

                    // A missing status, status 0 or missing data each close the loading box and
                    // open a separate message.
                    if (!JSonData.ContainsKey("status"))
                    {
                        MessageBox.Close();
                        new MessageBox("加载失败");
                        return;
                    }
                    if (JSonData["status"].Equals(0))
                    {
                        MessageBox.Close();
                        if (JSonData.ContainsKey("error"))
                        {
                            new MessageBox((string)JSonData["error"]);
                        }
                        else
                        {
                            new MessageBox("加载数据失败");
                        }
                        return;
                    }

                    if (!JSonData.ContainsKey("data") || !(JSonData["data"]!=null))
                    {
                        MessageBox.Close();
                        new MessageBox("数据错误");
                        return;
                    }
                    JSonData = JSonData["data"];

                    // When the versions are equal, the same box stays open with an up-to-date
                    // message and no download is offered.
                    if (JSonData["version"].Equals(Conf.Ver))
                    {
                        MessageBox.Content.Text = "当前版本已是最新版，无需更新！";
                        return;
                    }

                    MessageBox.Content.Text = "检查到有更新版本，是否更新？";
                    // Resets the box's button row to its first entry before the OK handler is set.
                    MessageBox.SelectContainers[0].Index = 0;
                    MessageBox.ButtonOK.OnClick = () =>
                    {
                        // Clearing both handlers makes further presses do nothing during the
                        // download. The button row and Line2 are removed so a progress bar can
                        // take their place.
                        MessageBox.ButtonOK.OnClick = MessageBox.ButtonCanel.OnClick = null;
                        MessageBox.Controls.Remove(MessageBox.SelectContainers[0]);
                        MessageBox.Controls.Remove(MessageBox.Line2);

                        Control Bar = new Control();
                        MessageBox.AddChild(Bar);
                        Bar.BackgroundImage = Conf.Blue02T2d;
                        Bar.Rect.x = MessageBox.Rects[7].x;
                        Bar.Rect.width = MessageBox.Rects[7].width;
                        // The bar spans the button row's height minus the margins from Rects[1]
                        // and Rects[7], and starts at width 0.
                        Bar.Rect.y = MessageBox.SelectContainers[0].Rect.y + MessageBox.Rects[1].height;
                        Bar.Rect.height = MessageBox.SelectContainers[0].Rect.height - MessageBox.Rects[1].height - MessageBox.Rects[7].height;
                        Bar.Rect.width = 0;

                        // The callback reports either progress (e) or completion (e1), and the
                        // file is saved to CachePath + "SelvaZo.apk".
                        Network.HttpClient.DownLoadFile(new Uri((string)JSonData["url"]), Conf.CachePath + "SelvaZo.apk", (HttpClient, e, e1) =>
                        {
                            if (e != null)
                            {
                                // The width follows the percentage: 40% of a 600-wide track gives
                                // 240.
                                Bar.Rect.width = MessageBox.Rects[7].width * e.ProgressPercentage / 100;
                                MessageBox.Content.Text = "下载进度 " + e.ProgressPercentage + '%';
                            }
                            else
                            if (e1 != null)
                            {
                                if (e1.Error == null)
                                {
                                    // On success, OK opens the saved package and Cancel closes the
                                    // box. The bar is removed and the button row and Line2 are
                                    // re-added in their earlier order.
                                    MessageBox.Content.Text = "下载完成，是否安装新版本？";
                                    MessageBox.ButtonCanel.OnClick = null;
                                    MessageBox.ButtonOK.OnClick = () =>
                                    {
                                        Application.OpenURL(Conf.CachePath + "SelvaZo.apk");
                                    };
                                    MessageBox.ButtonCanel.OnClick = () =>
                                    {
                                        MessageBox.Close();
                                    };
                                    MessageBox.Controls.Remove(Bar);
                                    MessageBox.AddChild(MessageBox.SelectContainers[0]);
                                    MessageBox.AddChild(MessageBox.Line2);
                                }
                                else
                                {
                                    // On error, both buttons only close the box.
                                    MessageBox.Content.Text = "下载失败，请稍后再试！";
                                    MessageBox.ButtonOK.OnClick = MessageBox.ButtonCanel.OnClick = () =>
                                    {
                                        MessageBox.Close();
                                    };
                                    MessageBox.Controls.Remove(Bar);
                                    MessageBox.AddChild(MessageBox.SelectContainers[0]);
                                    MessageBox.AddChild(MessageBox.Line2);
                                }
                            }
                        });
                    };

                }, JSonData);
            };
            // Order matches Names: ranking, update check, feedback, about.
            Action[] Actions ={
                ()=>
                {
                    new RankList();
                },
                CheckUpdate,
                 ()=>
                {
                    // Feedback needs a logged-in user, indicated by a non-empty uid.
                    if (Conf.UserBox.uid.Length > 0)
                    {
                        new Comment();
                    }
                    else
                    {
                        new MessageBox("登陆后才可以反馈意见哟！");
                    }
                },
                 ()=>
                {
                    new Aboutus();
                }
            };
            for (byte i = 0; i < Names.Length; i++)
            {
                SelvaZo.Controls.SettingsBox Item = new SelvaZo.Controls.SettingsBox(Names[i], BgNames[i]);
                Home.SelectContainers[1].AddChild(Item);
                Item.BackgroundImage = Conf.Blue01T2d;
                // The grid starts a tenth of the container height down. i / 2 gives the row and i
                // % 2 the column, so tile 3 sits in column 1, row 1, one tile height plus 44
                // scaled below the first row.
                Item.Rect.y = Home.SelectContainers[1].Rect.height / 10;

                Item.Rect.x = (Item.Rect.width + Space) * (i % 2);
                Item.Rect.y += (Item.Rect.height + 44 * GDI.GUIWidthScale) * (i / 2);
                Item.OnClick = Actions[i];
            }
            // Aligns the user box's top with the first tile's top.
            Conf.UserBox.Rect.y = Home.SelectContainers[1].Rect.y + Home.SelectContainers[1].Controls[0].Rect.y;
        }
    }
}
