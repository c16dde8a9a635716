/*
 * Shows the first tab's content: a section title and, once the course list request returns, a
 * horizontal row of MyCourseBox cards. The row acts as a moving window over the downloaded list.
 * The constructor sends the request into Home.JSonData0 and queues InitJSon on the main thread,
 * and InitJSon checks the reply and creates SelectContainers[1] with its first cards. While the
 * row is in use, ScrollAction adds a card at one end and drops one at the other as focus moves,
 * eases the scroll toward the focused card, and asks for the next page near the end of the list.
 * AddJSon appends that page and tops the row up. Each card's cover is queued on Home.LoadImgs, and
 * clicking a card opens a Course for its item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Network;
using Framework;
using FrameworkTv;
using SelvaZo;
using UnityEngine;
using System.Collections.Specialized;
using LitJson;
using SelvaZo.Controls;

namespace SelvaZo.Pages
{
    class Home1 : Panel
    {
        Home Home;
        /// <summary>
        /// The last settled focus position in the row. It is static, like the field holding the
        /// scroll handler, and each Home1 resets it.
        /// </summary>
        static int indexx = 0;
        /// <summary>
        /// SelectedControlAction is built only once. ScrollAction is rebuilt by each Home1, so it
        /// pages that instance's video and request state.
        /// </summary>
        static Action<Control> SelectedControlAction;
        static Action ScrollAction;
        JsonData video;
        /// <summary>
        /// Request parameters, kept so that later page requests reuse uid, type, count and category
        /// with a new p.
        /// </summary>
        NameValueCollection nvc = new NameValueCollection();
        /// <summary>
        /// Receives each later page of results, which AddJSon then reads.
        /// </summary>
        public JsonData JSonData = new JsonData();
        /// <summary>
        /// count is both the page size sent to the server and the card limit AddJSon fills the row
        /// to. count0 caps the first row that InitJSon builds.
        /// </summary>
        private byte count = 7, count0 = 6;
        /// <summary>
        /// Page number of the last request. more is cleared while a page request is pending and set
        /// again by AddJSon.
        /// </summary>
        private int p = 1;
        private bool more=true;
        public Home1(Home home)
        {
            this.Home = home;
            this.AddChild(Home.Labels[0]);

            // Drops any card row left by an earlier Home1. Index 1 exists again only after
            // InitJSon succeeds.
            Array.Resize(ref Home.SelectContainers, 1);
            if (SelectedControlAction == null)
            {
                // Starts as the panel itself, so the first selected card always counts as a new
                // selection.
                Control SelectedControlP = this;
                float Scale1 = 1;
                Vector2 P2d = new Vector2(0, 0);
                bool BSelect = false;
                int selectedControlIndex = Int32.MaxValue;
                // The flag alternates, so calls pair up. The first call grows the scale by 0.005
                // for the same card until it passes 1.05, or restarts at 1.005 for a new card,
                // then scales around the card's centre. The second call resets GUI.matrix. Because
                // the delegate is built only once, it reads SelectContainers through the Home of
                // the Home1 that built it.
                SelectedControlAction = (SelectedControl) =>
                {
                    if (BSelect)
                    {
                        BSelect = false;
                        GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1));
                    }
                    else
                    {
                        BSelect = true;
                        if (SelectedControlP.Equals(SelectedControl))
                        {
                            if (Scale1 < 1.05f)
                                Scale1 += 0.005f;
                        }
                        else
                        {
                            Scale1 = 1.005f;
                        }
                        SelectedControlP = SelectedControl;
                        P2d = new Vector2(SelectedControlP.Rect.x + SelectedControlP.Rect.width / 2,
                            SelectedControlP.Rect.y + SelectedControlP.Rect.height / 2);
                        if (selectedControlIndex != Home.SelectContainers[1].Index)
                        {
                            selectedControlIndex = Home.SelectContainers[1].Index;
                        }
                        GUIUtility.ScaleAroundPivot(new Vector2(Scale1, Scale1), P2d);
                    }
                };
            }

            indexx = 0;
            {
                // Attached to the row in InitJSon. It shifts the window only while Home.SelectedId
                // is 1 and the container's Index differs from indexx. The easing at the end runs
                // on every call.
                ScrollAction = () =>
                {
                    SelectsContainer SC = Home.SelectContainers[1];
                    if (Home.SelectedId == 1&&indexx != SC.Index)
                    {

                        // Moving right past position 3: the card for the next list item is
                        // appended and the first card dropped. Index is then set back to indexx,
                        // because removing the first card moves the focused card down one slot.
                        // Example: with indexx 4 and Index 5, the focused card ends at slot 4 and
                        // both values stay 4.
                        if (SC.Index > 3 && indexx < SC.Index)
                        {
                            int ParentJsonIndex = ((MyCourseBox)SC.Controls[SC.Controls.Count - 1]).ParentJsonIndex + 1;
                            if (ParentJsonIndex < video.Count)
                            {
                                MyCourseBox MyCourseBoxx = new MyCourseBox(video[ParentJsonIndex], ParentJsonIndex);

                                MyCourseBoxx.Image.BackgroundImage = new Texture2D(1, 1);
                                Home.LoadImgs.Add(new T2dFromUrl(MyCourseBoxx.Image.BackgroundImage, (string)video[ParentJsonIndex]["watch_img"]["path"]));

                                // The new card's x repeats the step between the last two cards.
                                MyCourseBoxx.Rect.x = SC.Controls[SC.Controls.Count - 1].Rect.x * 2 - SC.Controls[SC.Controls.Count - 2].Rect.x;
                                MyCourseBoxx.Rect.y = (SC.Rect.height - MyCourseBoxx.Rect.height) / 2;

                                int I = ParentJsonIndex;
                                MyCourseBoxx.OnClick = () =>
                                {
                                    new Course(video[I]);
                                };

                                SC.AddChild(MyCourseBoxx);
                                SC.Controls.RemoveAt(0);
                                SC.Index = indexx;

                                // Near the end of the list, the next page is requested. With 7
                                // items, appending item 5 passes the test because 5 > 4. more is
                                // cleared so that no second request starts before AddJSon runs.
                                if (ParentJsonIndex > video.Count - 3 && more)
                                {
                                    more = false;
                                    p++;
                                    nvc["p"] = p.ToString();
                                    nvc.Remove("action");
                                    API.UploadValues(API.get_course, nvc, 
                                        ()=> {
                                            GDI.MainThreadActions.Add(() =>
                                            {
                                                AddJSon();
                                            });
                                        }, JSonData, Conf.CachePath + API.get_course + "&type=" + nvc["type"] + "&p=" + nvc["p"]);
                                }
                            }
                            else {
                                // There is no further item yet, so focus simply moves and indexx
                                // follows it.
                                indexx = SC.Index;
                            }
                        }
                        else if (SC.Index < SC.Controls.Count - 4 && indexx > SC.Index)
                        {
                            int ParentJsonIndex = ((MyCourseBox)SC.Controls[0]).ParentJsonIndex - 1;

                            if (ParentJsonIndex >= 0)
                            {
                                MyCourseBox MyCourseBoxx = new MyCourseBox(video[ParentJsonIndex], ParentJsonIndex);

                                MyCourseBoxx.Image.BackgroundImage = new Texture2D(1, 1);
                                Home.LoadImgs.Add(new T2dFromUrl(MyCourseBoxx.Image.BackgroundImage, (string)video[ParentJsonIndex]["watch_img"]["path"]));

                                MyCourseBoxx.Rect.x = SC.Controls[0].Rect.x * 2 - SC.Controls[1].Rect.x;
                                MyCourseBoxx.Rect.y = (SC.Rect.height - MyCourseBoxx.Rect.height) / 2;

                                int I = ParentJsonIndex;
                                MyCourseBoxx.OnClick = () =>
                                {
                                    new Course(video[I]);
                                };

                                // Insert bypasses AddChild, so Parent is set by hand. Restoring
                                // Index afterwards keeps focus on the same card, which has moved
                                // up one slot.
                                MyCourseBoxx.Parent = SC;
                                SC.Controls.Insert(0, MyCourseBoxx);
                                SC.Controls.RemoveAt(SC.Controls.Count - 1);
                                SC.Index = indexx;
                            }
                            else
                            {
                                indexx = SC.Index;
                            }
                        }
                        else
                        {
                            indexx = SC.Index;
                        }
                    }

                    // Near the start, the scroll decays toward 0. Each call keeps 87 percent, so
                    // 100 becomes 87 and then about 75.7, and it snaps to 0 once under 1.
                    if (indexx < 2)
                    {
                        if (Mathf.Abs(SC.Scroll.x) < 1)
                            SC.Scroll.x = 0;
                        else
                            SC.Scroll.x *= 0.87f;
                    }
                    else
                    {
                        // The target offset centres the focused card in the row. Each call closes
                        // 13 percent of the gap, so a gap of 200 shrinks to 174 and then about
                        // 151, snapping to the target once under 1.
                        float v = (SC.Rect.width - SC.Controls[indexx].Rect.width) / 2 - SC.Controls[indexx].Rect.x;
                        if (SC.Scroll.x != v)
                        {
                            float dv = v - SC.Scroll.x;
                            if (Mathf.Abs(dv) < 1)
                                SC.Scroll.x = v;
                            else
                                SC.Scroll.x += dv * 0.13f;
                        }
                    }
                };
            }

            // A signed-in user gets type 6 with the uid, and everyone else gets type 5. The cache
            // path below is keyed on type and page.
            if (Conf.UserBox.uid.Length > 0)
            {
                nvc.Add("uid", Conf.UserBox.uid);
                nvc.Add("type", "6");
            }
            else {
            nvc.Add("type", "5");
            }
            nvc.Add("p", p.ToString());
            nvc.Add("count", count.ToString());
            nvc.Add("category", "2");
            
            // The callback only posts InitJSon to GDI.MainThreadActions, and the card row is built
            // when that queue runs it.
            API.UploadValues(API.get_course, nvc, 
                () => {
                    GDI.MainThreadActions.Add(() =>
                    {
                        InitJSon();
                    });
                }, Home.JSonData0, Conf.CachePath + API.get_course + "&type=" + nvc["type"] + "&p=" + nvc["p"]);
        }

        public void InitJSon() {
            // A reply that arrives after the user has switched to another tab is ignored.
            if (Home.Index != 0)
            {
                return;
            }
            Home.JSonData0 = Home.JSonData0.me;
            if (!Home.JSonData0.ContainsKey("status"))
            {
                new MessageBox("加载失败");
                return;
            }
            // A status of 0 means failure, and its error text is shown when present.
            if (Home.JSonData0["status"].Equals((JsonData)0))
            {
                if (Home.JSonData0.ContainsKey("error"))
                {
                    new MessageBox((string)Home.JSonData0["error"]);
                }
                else
                {
                    new MessageBox("加载数据失败");
                }
                return;
            }
            if (!Home.JSonData0.ContainsKey("data") || !Home.JSonData0["data"].IsArray)
            {
                new MessageBox("数据错误");
                return;
            }
            video = Home.JSonData0["data"];

            if (video.Count < 1)
            {
                new MessageBox("没有习练数据");
                return;
            }

            // Index 1 now holds this panel's card row, which ScrollAction and the selection
            // delegate read from there.
            Array.Resize(ref Home.SelectContainers, 2);
            Home.SelectContainers[1] = new SelectsContainer();
            AddChild(Home.SelectContainers[1]);
            Home.SelectContainers[1].Rect.x = Home.Labels[0].Rect.x;
            Home.SelectContainers[1].Rect.y = Home.Labels[0].Rect.height;
            Home.SelectContainers[1].Rect.width = GDI.GUIWidthScale * 1610;
            Home.SelectContainers[1].Rect.height = CourseBox.DefSize.y;
            Home.SelectContainers[1].SelectedControlAction = SelectedControlAction;
            Home.SelectContainers[1].ScrollAction = ScrollAction;

            MyCourseBox MyCourseBox;
            float MyMarginLeft = GDI.GUIWidthScale * 30;
            // This local shadows the field. The first row holds at most count0 (6) cards, while
            // AddJSon later fills the row up to the field's 7.
            byte count = video.Count < count0 ? (byte)video.Count : count0;
            for (byte Index = 0; Index < count; Index++)
            {
                MyCourseBox = new MyCourseBox(video[Index], Index);
                Home.SelectContainers[1].AddChild(MyCourseBox);

                MyCourseBox.Image.BackgroundImage = new Texture2D(1, 1);
                Home.LoadImgs.Add(new T2dFromUrl(MyCourseBox.Image.BackgroundImage, (string)video[Index]["watch_img"]["path"]));

                // Cards sit at a fixed step of card width plus 30 scaled units. Cards added later
                // repeat that step by extrapolating from the last two.
                MyCourseBox.Rect.x = (MyCourseBox.Rect.width + MyMarginLeft) * Index;
                MyCourseBox.Rect.y = (Home.SelectContainers[1].Rect.height - MyCourseBox.Rect.height) / 2;

                // Copies the loop variable, because a for variable is shared by every lambda
                // created in the loop.
                byte I = Index;
                MyCourseBox.OnClick = () =>
                {
                    new Course(video[I]);
                };
            }

        }

        public void AddJSon() {

            if (Home.Index != 0)
            {
                return;
            }
            JSonData = JSonData.me;

            // Every early return below leaves more false, so ScrollAction requests no further page
            // after an empty or failed reply.
            if (!JSonData.ContainsKey("status"))
            {
                return;
            }
            if (JSonData["status"].Equals((JsonData)0))
            {
                return;
            }
            if (!JSonData.ContainsKey("data") || !JSonData["data"].IsArray)
            {
                return;
            }

            if (JSonData["data"].Count < 1)
            {
                return;
            }
            // The page's items are appended to the same video list the cards index into, so
            // existing ParentJsonIndex values stay valid.
            for (byte Index = 0; Index < JSonData["data"].Count; Index++)
            {
                video.Add(JSonData["data"][Index]);
            }

            SelectsContainer SC = Home.SelectContainers[1];
            // Fills the row starting from the item after the last card. It stops when the list
            // runs out, or when the row is full and focus is at 3 or less.
            while (true)
            {
                int Index = ((MyCourseBox)SC.Controls[SC.Controls.Count - 1]).ParentJsonIndex + 1;

                if (Index < video.Count)
                {
                    // While the row holds fewer cards than the field count of 7, cards are only
                    // appended.
                    if (SC.Controls.Count < count)
                    {

                        MyCourseBox MyCourseBoxx = new MyCourseBox(video[Index], Index);
                        MyCourseBoxx.Image.BackgroundImage = new Texture2D(1, 1);
                        Home.LoadImgs.Add(new T2dFromUrl(MyCourseBoxx.Image.BackgroundImage, (string)video[Index]["watch_img"]["path"]));

                        MyCourseBoxx.Rect.x = SC.Controls[SC.Controls.Count - 1].Rect.x * 2 - SC.Controls[SC.Controls.Count - 2].Rect.x;
                        MyCourseBoxx.Rect.y = (SC.Rect.height - MyCourseBoxx.Rect.height) / 2;

                        int I = Index;
                        MyCourseBoxx.OnClick = () =>
                        {
                            new Course(video[I]);
                        };

                        SC.AddChild(MyCourseBoxx);
                    }
                    else if (SC.Index > 3)
                    {
                        MyCourseBox MyCourseBoxx = new MyCourseBox(video[Index], Index);
                        MyCourseBoxx.Image.BackgroundImage = new Texture2D(1, 1);
                        Home.LoadImgs.Add(new T2dFromUrl(MyCourseBoxx.Image.BackgroundImage, (string)video[Index]["watch_img"]["path"]));

                        MyCourseBoxx.Rect.x = SC.Controls[SC.Controls.Count - 1].Rect.x * 2 - SC.Controls[SC.Controls.Count - 2].Rect.x;
                        MyCourseBoxx.Rect.y = (SC.Rect.height - MyCourseBoxx.Rect.height) / 2;

                        int I = Index;
                        MyCourseBoxx.OnClick = () =>
                        {
                            new Course(video[I]);
                        };

                        SC.AddChild(MyCourseBoxx);
                        SC.Controls.RemoveAt(0);
                        SC.Index--;
                        indexx = SC.Index;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            // The page has been handled, so ScrollAction may request the next one.
            more = true;
        }
    }
}
