/*
 * Builds the practice tab: a label now, and a row of category boxes in Home.SelectContainers[1]
 * once the course reply arrives. The constructor creates two static per-frame callbacks once, then
 * posts category 2 and queues InitJSon on GDI.MainThreadActions when the reply fills
 * Home.JSonData1. InitJSon checks the reply, builds container 1 and hands it both callbacks. These
 * callbacks zoom the selected box and ease the scroll so that box sits centred, keeping index1 and
 * index2 in step with container 1's Index.
 */
using Framework;
using FrameworkTv;
using LitJson;
using Network;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

namespace SelvaZo.Pages
{
    /// <summary>
    /// 首页习练页面
    /// </summary>
    class Home2 : Panel
    {
        Home Home;

        /// <summary>
        /// 分类Index
        /// </summary>
        static int index1;

        /// <summary>
        /// 用于记录容器1的Index，在容器2创建前使用
        /// </summary>
        static int index2;

        /// <summary>
        /// Built once and kept static, so its captured zoom state carries over between Home2
        /// instances.
        /// </summary>
        static Action<Control> SelectedControlAction;
        /// <summary>
        /// 设置选择器1的选择项缩放
        /// </summary>
        static Action ScrollAction;

        /// <summary>
        /// 创建页面
        /// </summary>
        /// <param name="home">主页</param>
        public Home2(Home home)
        {
            Home = home;

            this.AddChild(Home.Labels[1]);
            // Keeps only container 0. Slot 1 stays absent until InitJSon recreates it after valid
            // data arrives.
            Array.Resize<SelectsContainer>(ref Home.SelectContainers, 1);

            index1 = 0;
            if (SelectedControlAction == null)
            {
                Control SC = this;
                float Scale = 1;
                Vector2 Point = new Vector2(0, 0);
                bool B = false;
                // Calls come in pairs as B alternates: the first scales around the control's
                // centre and the second restores the identity GUI.matrix. Staying on one control
                // grows the scale by 0.017647 per pair up to the 1.17647 cap, about nine steps
                // from 1.017647. A newly selected control restarts at 1.017647.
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
                            if (Scale < 1.17647f)
                            {
                                Scale += 0.017647f;
                            }
                        }
                        else
                        {
                            Scale = 1.017647f;
                        }
                        SC = SelectedControl;
                        Point = new Vector2(SC.Rect.x + SC.Rect.width / 2, SC.Rect.y + SC.Rect.height / 2);

                        if (index1 != Home.SelectContainers[1].Index)
                        {
                            index1 = Home.SelectContainers[1].Index;
                        }

                        GUIUtility.ScaleAroundPivot(new Vector2(Scale, Scale), Point);
                    }
                };
            }

            index2 = 0;
            if (ScrollAction == null)
            {
                SelectsContainer SC;
                float F, F1;
                ScrollAction = () =>
                {
                    SC = Home.SelectContainers[1];
                    // index2 follows the container only while container 1 has focus (SelectedId
                    // 1), so the scroll target holds still while focus is elsewhere.
                    if (Home.SelectedId == 1 && index2 != SC.Index)
                    {
                        index2 = SC.Index;
                    }
                    if (index2 == 0)
                    {
                        // With the first box selected, the offset shrinks by 13% per call toward
                        // 0.
                        SC.Scroll.x *= 0.87f;
                    }
                    else
                    {
                        // F is the offset that centres the selected box. With container width
                        // 1610, box width 300 and box x 860, F = (1610 - 300) / 2 - 860 = -205.
                        F = (SC.Rect.width - SC.Controls[index2].Rect.width) / 2 - SC.Controls[index2].Rect.x;
                        if (SC.Scroll.x != F)
                        {
                            F1 = F - SC.Scroll.x;
                            // Each call closes 13% of the gap, so a gap of -205 moves -26.65.
                            // Within 2 units it snaps to F so the easing ends exactly.
                            if (Mathf.Abs(F1) < 2)
                            {
                                SC.Scroll.x = F;
                            }
                            else
                            {
                                SC.Scroll.x += F1 * 0.13f;
                            }
                        }
                    }
                };
            }

            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("category", "2");
            // The reply goes into Home.JSonData1 with a cache file named after the API. InitJSon,
            // which creates textures and controls, is deferred to the main-thread queue.
            API.UploadValues(API.get_course,nvc, () =>
            {
                GDI.MainThreadActions.Add(
                    InitJSon
                );
            }, Home.JSonData1, Conf.CachePath + API.get_course);
        }


        /// <summary>
        /// 加载完数据后执行
        /// </summary>
        public void InitJSon()
        {
            // A late reply is ignored once the user has left this tab (Home.Index no longer 1).
            if (Home.Index != 1)
            {
                return;
            }

            Home.JSonData1 = Home.JSonData1.me;
            // Checks run in order: missing status, status 0 (showing the server's error if sent),
            // data not an array, and an empty array. Each shows a message box and builds nothing.
            if (!Home.JSonData1.ContainsKey("status"))
            {
                new MessageBox("加载失败");
                return;
            }
            if (Home.JSonData1["status"].Equals(0))
            {
                if (Home.JSonData1.ContainsKey("error"))
                {
                    new MessageBox((string)Home.JSonData1["error"]);
                }
                else
                {
                    new MessageBox("加载数据失败");
                }
                return;
            }

            if (!Home.JSonData1.ContainsKey("data") || !Home.JSonData1["data"].IsArray)
            {
                new MessageBox("数据错误");
                return;
            }
            var Category = Home.JSonData1["data"];

            if (Category.Count < 1)
            {
                new MessageBox("没有习练数据");
                return;
            }

            // Slot 1 exists only from here, so the callbacks that read Home.SelectContainers[1]
            // run only after the data has passed the checks.
            Array.Resize<SelectsContainer>(ref Home.SelectContainers, 2);
            Home.SelectContainers[1] = new SelectsContainer();
            this.AddChild(Home.SelectContainers[1]);
            Home.SelectContainers[1].Rect.x = Home.Labels[0].Rect.x;
            Home.SelectContainers[1].Rect.y = Home.Labels[1].Rect.height;
            Home.SelectContainers[1].Rect.width = 1610 * GDI.GUIWidthScale;
            Home.SelectContainers[1].Rect.height = SelvaZo.Controls.CourseBox.DefSize.y;

            Home.SelectContainers[1].SelectedControlAction = SelectedControlAction;
            Home.SelectContainers[1].ScrollAction = ScrollAction;

            SelvaZo.Controls.CategoryBox Item;
            float Space = 130 * GDI.GUIWidthScale;

            // Boxes form one row at x = (box width + 130 scaled) * i. At scale 1 a 300-wide box 2
            // lands at 860, and y centres each box vertically.
            for (byte i = 0; i < Category.Count; i++)
            {
                Item = new SelvaZo.Controls.CategoryBox(Category[i]);
                Home.SelectContainers[1].AddChild(Item);
                // A 1x1 placeholder is shown until the queued T2dFromUrl fills it from the
                // category's watch_img path.
                Item.BackgroundImage = new Texture2D(1, 1);
                Home.LoadImgs.Add(new SelvaZo.Controls.T2dFromUrl(Item.BackgroundImage, (string)Category[i]["watch_img"]["path"]));

                Item.Rect.x = (Item.Rect.width + Space) * i;
                Item.Rect.y = (Home.SelectContainers[1].Rect.height - Item.Rect.height) / 2;
                // Copies the loop index so each click handler opens its own category rather than
                // the value i has after the loop.
                byte I = i;
                Item.OnClick = () =>
                {
                    new CategoryCourse((string)Category[I]["id"]);
                };
            }
        }
    }
}
