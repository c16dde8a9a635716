/*
 * Shows one category's courses as a horizontal row of course boxes that the viewer moves through
 * with a selection index. The constructor builds the row container and its zoom and scroll
 * callbacks, then requests the first page. When the response arrives, InitJSon runs on the main
 * thread and fills the row. As the selection nears either end, ScrollAction slides a window of
 * boxes over the loaded course rows and asks for the next page, which AddJSon appends. Cover
 * images wait in LoadImgs, and Repaint downloads them one at a time.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Framework;
using FrameworkTv;
using UnityEngine;
using SelvaZo.Controls;
using Global = FrameworkTv.Global;

namespace SelvaZo.Pages
{
	class CategoryCourse : Window
	{
		
		/// <summary>
		/// json 数据
		/// </summary>
		public JsonData JSonData = new JsonData();

		/// <summary>
		/// 更多分页 json 数据
		/// </summary>
		public JsonData MoreJSonData = new JsonData();
		
		/// <summary>
		/// 课程数据
		/// </summary>
		JsonData video;

        /// <summary>
        /// Shared by every cover download that Repaint starts.
        /// </summary>
        Network.HttpClient HttpClient = new Network.HttpClient();

        /// <summary>
        /// Request parameters kept across pages. The constructor adds the fixed keys and paging
        /// only rewrites p, so later page requests reuse type, cate_id, count and category.
        /// </summary>
        readonly NameValueCollection nvc = new NameValueCollection();

        /// <summary>
        /// Static, so the callbacks below act on the row built most recently. Each constructor
        /// replaces SC and ScrollAction.
        /// </summary>
        static SelectsContainer SC;
        /// <summary>
        /// Built only on the first construction, because it is kept while non-null. Its captured
        /// state then carries over to later pages.
        /// </summary>
        static Action<Control> Action;
        static Action ScrollAction;
        
        /// <summary>
        /// Zoom factor and pivot used by Action. They are static, so they persist between calls and
        /// between pages.
        /// </summary>
        static float Scale = 1.0f;
        static Vector2 Point = new Vector2(0, 0);

        /// <summary>
        /// Queue of covers still to download. The head entry is the one being fetched, and ChgFree
        /// drops it when that download ends.
        /// </summary>
        public List<T2dFromUrl> LoadImgs = new List<T2dFromUrl>();
        
        /// <summary>
        /// Selection index that ScrollAction last handled. Comparing it with SC.Index shows which
        /// way the viewer moved.
        /// </summary>
        static int indexx;//index太长不看
        /// <summary>
        /// Page size sent to the server, and the most boxes AddJSon lets the row grow to.
        /// </summary>
        byte count = 7;
        /// <summary>
        /// Number of the page requested most recently.
        /// </summary>
        int p = 1;
        /// <summary>
        /// True when no cover download is running, so Repaint may start the next one.
        /// </summary>
        bool LoadedImgs0 = true;
        /// <summary>
        /// Cleared when a page request is sent and set again only at the end of AddJSon, so at most
        /// one page request is outstanding.
        /// </summary>
        bool more = true;

        public CategoryCourse(string CategoryID)
        {
            BackgroundImage = Home.Cttbg;
            AddChild(Home.Logo);

            SC = new SelectsContainer();
            SC.Rect.width = GDI.GUIWidthScale * 1610;
            SC.Rect.height = CourseBox.DefSize.y;
            SC.Rect.x = GDI.GUIWidthScale * 120;
            // Centres the row vertically in the area below the header.
            SC.Rect.y = Home.Header.Rect.height + (Rect.height - Home.Header.Rect.height - SC.Rect.height) / 2;
            if (Action == null)
            {
                Control SC_ = this;
                bool B = false;
                // Runs on alternating calls. One call scales the GUI around the centre of the
                // selected control; the next restores the identity matrix, so the zoom applies
                // only from one call to the next.
                Action = (SelectedControl) =>
                {
                    if (B)
                    {
                        B = false;
                        GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1));
                    }
                    else
                    {
                        B = true;

                        // While the same control stays selected, the zoom grows by 0.01 per
                        // scaling call until it is no longer below 1.05. A newly selected control
                        // restarts at 1.02.
                        if (SC_.Equals(SelectedControl))
                        {
                            if (Scale < 1.05f)
                            {
                                Scale += 0.01f;
                            }
                        }
                        else
                        {
                            Scale = 1.02f;
                        }
                        SC_ = SelectedControl;

                        // The pivot is the selected control's centre, so the control grows evenly
                        // on every side.
                        Point.x = SC_.Rect.x + SC_.Rect.width / 2;
                        Point.y = SC_.Rect.y + SC_.Rect.height / 2;

                        GUIUtility.ScaleAroundPivot(new Vector2(Scale, Scale), Point);
                    }
                };
            }
            // Keeps a window of boxes over video by adding a box at one end and removing one at
            // the other, then eases the scroll offset toward its target.
            ScrollAction = () =>
            {
                if (indexx != SC.Index)
                {
                    // Moving right past position 3: append the course after the last box, drop the
                    // first box, then set SC.Index back to the old index. After the removal that
                    // slot holds the course just selected, so the selection stays on it while the
                    // row shifts.
                    if (SC.Index > 3 && indexx < SC.Index)
                    {
                        var CourseBoxxIndex = ((CourseBox)SC.Controls[SC.Controls.Count - 1]).ParentJsonIndex + 1;

                        if (CourseBoxxIndex < video.Count)
                        {
                            var CourseBoxx = new CourseBox(video[CourseBoxxIndex], CourseBoxxIndex);
                            CourseBoxx.Image.BackgroundImage = new Texture2D(1, 1);
                            LoadImgs.Add(new T2dFromUrl(CourseBoxx.Image.BackgroundImage, (string)video[CourseBoxxIndex]["watch_img"]["path"]));
                            // Extends the spacing of the last two boxes. For example, boxes at 990
                            // and 1320 place the new one at 1650.
                            CourseBoxx.Rect.x = SC.Controls[SC.Controls.Count - 1].Rect.x * 2 - SC.Controls[SC.Controls.Count - 2].Rect.x;
                            CourseBoxx.Rect.y = (SC.Rect.height - CourseBoxx.Rect.height) / 2;
                            // Copies the index so each click handler opens its own box's course.
                            var i = CourseBoxxIndex;
                            CourseBoxx.OnClick = () =>
                            {
                                new Course(video[i]);
                            };
                            SC.AddChild(CourseBoxx);
                            SC.Controls.RemoveAt(0);

                            SC.Index = indexx;

                            // Asks for the next page when the appended row is one of the last two
                            // rows of the pages requested so far. With count 7 and p 1, rows 5 and
                            // 6 trigger page 2; after that, rows above 11 trigger page 3.
                            if (CourseBoxxIndex > count * p - 3 && more)
                            {
                                more = false;
                                p++;
                                // The last argument is built from type, cate_id and p, so each
                                // page gets its own cache path.
                                nvc["p"] = p.ToString();
                                nvc.Remove("action");
                                API.UploadValues(API.get_course, nvc, () =>
                                {
                                    // AddJSon runs on the main thread because it creates controls
                                    // and textures.
                                    GDI.MainThreadActions.Add(AddJSon);
                                }, MoreJSonData,
                                Conf.CachePath + API.get_course +
                                "&type=" + nvc["type"] +
                                "&cate_id=" + nvc["cate_id"] +
                                "&p=" + nvc["p"]);
                            }
                        }
                        else
                        {
                            // No later course exists, so the selection just moves within the row.
                            indexx = SC.Index;
                        }
                    }
                    else if (SC.Index < SC.Controls.Count - 4 && indexx > SC.Index)
                    {
                        // Moving left while at least four boxes remain to the right of the
                        // selection: prepend the course before the first box and drop the last.
                        // The selection is kept on its course in the same way as when moving
                        // right.
                        var CourseBoxxIndex = ((CourseBox)SC.Controls[0]).ParentJsonIndex - 1;

                        if (CourseBoxxIndex >= 0)
                        {
                            var CourseBoxx = new CourseBox(video[CourseBoxxIndex], CourseBoxxIndex);
                            CourseBoxx.Image.BackgroundImage = new Texture2D(1, 1);
                            LoadImgs.Add(new T2dFromUrl(CourseBoxx.Image.BackgroundImage, (string)video[CourseBoxxIndex]["watch_img"]["path"]));
                            // Places the box one spacing left of the first box. For example, boxes
                            // at 0 and 330 give -330.
                            CourseBoxx.Rect.x = SC.Controls[0].Rect.x * 2 - SC.Controls[1].Rect.x;
                            CourseBoxx.Rect.y = (SC.Rect.height - CourseBoxx.Rect.height) / 2;
                            var i = CourseBoxxIndex;
                            CourseBoxx.OnClick = () =>
                            {
                                new Course(video[i]);
                            };
                            // Set by hand because the box goes into Controls directly rather than
                            // through AddChild.
                            CourseBoxx.Parent = SC;
                            SC.Controls.Insert(0, CourseBoxx);
                            SC.Controls.RemoveAt(SC.Controls.Count - 1);
                            SC.Index = indexx;
                        }
                        else
                        {
                            // Already at the first course, so the selection just moves.
                            indexx = SC.Index;
                        }
                    }
                    else
                    {
                        indexx = SC.Index;
                    }
                }

                // Near the start the row eases back to scroll 0, shrinking the offset to 87% on
                // each call and snapping to 0 once it is under one pixel.
                if (indexx < 2)
                {
                    if (Mathf.Abs(SC.Scroll.x) < 1)
                    {
                        SC.Scroll.x = 0;
                    }
                    else
                    {
                        SC.Scroll.x *= 0.87F;
                    }
                }
                else
                {
                    // Target offset that centres the selected box. For example, a row 1610 wide
                    // with a box 300 wide at x 990 gives 655 - 990 = -335.
                    var xx = (SC.Rect.width - SC.Controls[indexx].Rect.width) / 2 - SC.Controls[indexx].Rect.x;
                    if (SC.Scroll.x != xx)
                    {
                        var x = xx - SC.Scroll.x;
                        if (Mathf.Abs(x) < 1)
                        {
                            SC.Scroll.x = xx;
                        }
                        else
                        {
                            // Closes 13% of the remaining gap per call and snaps to the target
                            // under one pixel, giving an easing slide.
                            SC.Scroll.x += x * 0.13f;
                        }
                    }
                }
            };
            SC.Index = 0;
            SelectContainers = new SelectsContainer[1];
            SelectContainers[0] = SC;
            AddChild(SelectContainers[0]);
            SelectContainers[0].SelectedControlAction = Action;
            SelectContainers[0].ScrollAction = ScrollAction;
            // Shows the placeholder box until InitJSon replaces it with the first page.
            SelectContainers[0].Controls.Clear();
			SelectContainers[0].AddChild(CourseBox.NULL);
			
			nvc.Add("type", "4");
			nvc.Add("cate_id", CategoryID);
            nvc.Add("p", p.ToString());
            nvc.Add("count", count.ToString());
            nvc.Add("category", "2");
            // JSonData is passed as the target for the response and read back in InitJSon. The
            // callback only queues InitJSon for the main thread.
            API.UploadValues(API.get_course, nvc, () =>
            {
                GDI.MainThreadActions.Add(InitJSon);
            }, JSonData,
                Conf.CachePath + API.get_course +
                "&type=" + nvc["type"] +
                "&cate_id=" + nvc["cate_id"] +
                "&p=" + nvc["p"]);
        }

        /// <summary>
        /// Ends the current cover download, whether it succeeded or failed: drops the queue head
        /// and lets Repaint start the next one.
        /// </summary>
        void ChgFree()
        {
            if (LoadImgs.Count > 0) LoadImgs.RemoveAt(0);
            LoadedImgs0 = true;
        }
        
        public override void Repaint()
        {
            Graphics.DrawTexture(Rect, Global.WindowColorT2D);
            // Starts only one download at a time. LoadedImgs0 stays false until ChgFree runs.
            if (LoadImgs.Count > 0 && LoadedImgs0)
            {
                LoadedImgs0 = false;
                // A failed download is dropped as well, so the images after it still load.
                API.DownLoadImage(LoadImgs[0].Image, LoadImgs[0].url, API.OnError(ChgFree), ChgFree, HttpClient);
            }
            base.Repaint();
        }
        
        /// <summary>
        /// Checks the first page's response step by step. On any failure it shows a message box and
        /// leaves the placeholder row; otherwise it builds the initial row.
        /// </summary>
        void InitJSon()
        {
            JSonData = JSonData.me;
            if (!JSonData.ContainsKey("status"))
            {
                new MessageBox("加载失败");
                return;
            }

            if (JSonData["status"].Equals(0))
            {
                if (JSonData.ContainsKey("error"))
                    new MessageBox((string)JSonData["error"]);
                else
                    new MessageBox("加载数据失败");
                return;
            }

            if (!(JSonData.ContainsKey("data") && JSonData["data"].IsArray))
            {
                new MessageBox("数据错误");
                return;
            }

            // video holds every course row loaded so far. ScrollAction and AddJSon index into it
            // through ParentJsonIndex.
            video = JSonData["data"];
            if (video.Count < 1)
            {
                new MessageBox("没有习练数据");
                return;
            }

            SelectContainers[0].Controls.Clear();

            float padding = GDI.GUIWidthScale * 30;
            // Shows at most six boxes, placed at (width + padding) * i; for example, width 300 and
            // padding 30 give 0, 330 and 660. The rest of the page waits for ScrollAction or
            // AddJSon.
            for (byte i = 0; i < video.Count && i < 6; i++)
            {
                var CourseBoxx = new CourseBox(video[i], i);
                SelectContainers[0].AddChild(CourseBoxx);
                CourseBoxx.Image.BackgroundImage = new Texture2D(1, 1);
                // The texture is queued with its URL, and Repaint later passes it to
                // API.DownLoadImage.
                LoadImgs.Add(new T2dFromUrl(CourseBoxx.Image.BackgroundImage, (string)video[i]["watch_img"]["path"]));
                CourseBoxx.Rect.x = (CourseBoxx.Rect.width + padding) * i;
                CourseBoxx.Rect.y = (SelectContainers[0].Rect.height - CourseBoxx.Rect.height) / 2;

                // The for-loop variable is shared by all iterations, so each handler needs its own
                // copy.
                var I = i;
                CourseBoxx.OnClick = () =>
                {
                    new Course(video[I]);
                };
            }
        }
        
        /// <summary>
        /// Appends a later page to video and extends the row with its courses.
        /// </summary>
        public void AddJSon()
        {
            // Skips the update if the viewer has left this page before the response arrived; a
            // course page opened on top of it leaves the row to be filled.
            if (Close) { return; }
            MoreJSonData = MoreJSonData.me;
            // Any early return leaves more false, so no further page is requested on this view.
            if (!MoreJSonData.ContainsKey("status")) { return; }

            if (MoreJSonData["status"].Equals(0)) { return; }

            if (!(MoreJSonData.ContainsKey("data") && MoreJSonData["data"].IsArray)) { return; }

            if (MoreJSonData["data"].Count < 1) { return; }

            for (byte i = 0; i < MoreJSonData["data"].Count; i++)
            {
                video.Add(MoreJSonData["data"][i]);
            }
            // Adds boxes after the last one while courses remain. It first grows the row to count
            // boxes, then keeps sliding it only while the selection is past position 3, and stops
            // otherwise.
            for (; ; )
            {
                var CourseBoxxIndex = ((CourseBox)SC.Controls[SC.Controls.Count - 1]).ParentJsonIndex + 1;

                if (CourseBoxxIndex < video.Count)
                {
                    if (SC.Controls.Count < count)
                    {
                        var CourseBoxx = new CourseBox(video[CourseBoxxIndex], CourseBoxxIndex);
                        CourseBoxx.Image.BackgroundImage = new Texture2D(1, 1);
                        LoadImgs.Add(new T2dFromUrl(CourseBoxx.Image.BackgroundImage, (string)video[CourseBoxxIndex]["watch_img"]["path"]));
                        CourseBoxx.Rect.x = SC.Controls[SC.Controls.Count - 1].Rect.x * 2 - SC.Controls[SC.Controls.Count - 2].Rect.x;
                        CourseBoxx.Rect.y = (SC.Rect.height - CourseBoxx.Rect.height) / 2;
                        var i = CourseBoxxIndex;
                        CourseBoxx.OnClick = () =>
                        {
                            new Course(video[i]);
                        };
                        SC.AddChild(CourseBoxx);

                    }
                    else if (SC.Index > 3)
                    {
                        var CourseBoxx = new CourseBox(video[CourseBoxxIndex], CourseBoxxIndex);
                        CourseBoxx.Image.BackgroundImage = new Texture2D(1, 1);
                        LoadImgs.Add(new T2dFromUrl(CourseBoxx.Image.BackgroundImage, (string)video[CourseBoxxIndex]["watch_img"]["path"]));
                        CourseBoxx.Rect.x = SC.Controls[SC.Controls.Count - 1].Rect.x * 2 - SC.Controls[SC.Controls.Count - 2].Rect.x;
                        CourseBoxx.Rect.y = (SC.Rect.height - CourseBoxx.Rect.height) / 2;
                        var i = CourseBoxxIndex;
                        CourseBoxx.OnClick = () =>
                        {
                            new Course(video[i]);
                        };
                        SC.AddChild(CourseBoxx);
                        // Dropping the first box shifts every box one slot left. SC.Index is
                        // lowered to stay on the same course, and indexx follows so ScrollAction
                        // sees no movement.
                        SC.Controls.RemoveAt(0);

                        SC.Index--;
                        indexx = SC.Index;
                    }
                    else { break; }
                }
                else { break; }
            }
            // Allows ScrollAction to request the next page.
            more = true;
        }
	}
}
