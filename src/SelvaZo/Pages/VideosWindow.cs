/*
 * Plays a course's videos full screen, one after another, on the shared player Main.Instance.MPC.
 * The constructor takes the "video" array and a start index and hooks the player's end callback;
 * the first Repaint loads the video at that index, Left and Right step between videos, and the
 * callback moves on or closes the window, uploading the watch time when a user is logged in. Once
 * Close is set, the next Repaint unloads the player. Each Repaint draws the player's texture, or
 * black without one, over the whole GDI area after the window's own content.
 */
using System;
using UnityEngine;

namespace SelvaZo.Pages
{
    class VideosWindow : FrameworkTv.Window
    {
        /// <summary>
        /// True until the first Repaint loads a video, and again after the Repaint that unloads it,
        /// so each of those runs once.
        /// </summary>
        bool init = true;
        LitJson.JsonData JSonDatas;
        byte Index;
        Rect VideoRect;
        /// <summary>
        /// Static, so it holds the start time of the most recently built window.
        /// </summary>
        static DateTime StartTime;

        public VideosWindow(LitJson.JsonData JSonData, byte index)
        {
            // With no videos the window is marked closed and a message shown; nothing below is set
            // up.
            if (JSonData["video"].Count < 1){
                Close = true;
                new MessageBox("该课程还没有教学视频");
                return;
            }
            VideoRect = new Rect(0, 0, FrameworkTv.GDI.width, FrameworkTv.GDI.height);
            JSonDatas = JSonData["video"];
            SelectContainers = new FrameworkTv.SelectsContainer[1];
            SelectContainers[0] = new FrameworkTv.SelectsContainer();
            SelectContainers[0].SelectedControlAction = delegate (Framework.Control SelectedControl)
            {

            };
            SelectContainers[0].AddChild(new FrameworkTv.EventsControl());
            Index = index;
            // Replaces the player's single end callback. With 3 videos, ending at Index 2 makes it
            // 3, not below Count, so the window closes; as a byte, Index wraps from 255 to 0.
            Main.Instance.MPC.OnEnd = delegate ()
            {
                Index++;
                if (Index < JSonDatas.Count)
                {
                    Init();
                }
                else if (!Close && Conf.UserBox.uid.Length > 0)
                {
                    Close = true;
                    var nvc = new System.Collections.Specialized.NameValueCollection();
                    nvc.Add("uid", Conf.UserBox.uid);
                    nvc.Add("practice_time", (DateTime.Now - StartTime).TotalSeconds.ToString());
                    nvc.Add("video_id", (string)JSonData["id"]);
                    API.UploadValues(API.video_practice, nvc, null, null);
                }
                else
                {
                    Close = true;
                }
            };
            StartTime = DateTime.Now;
        }
        void Init()
        {
            Main.Instance.MPC.Load(Conf.HttpUrl4Vdo + JSonDatas[Index]["small_file"]);
        }
        public override void Repaint()
        {
            if (init && !Close)
            {
                init = false;
                if (Main.Instance.MPC.m_VideoTexture != null)
                {
                    // A texture left from an earlier video is cut to one pixel before the new
                    // Load.
                    Main.Instance.MPC.m_VideoTexture.Resize(1, 1);
                }
                Init();
            }
            else if (Close && !init)
            {
                init = true;
                Main.Instance.MPC.UnLoad();
            }
            switch (FrameworkTv.GDI.KeyCode)
            {
                case KeyCode.LeftArrow:
                    // The key is cleared before base.Repaint, so the window's children don't act
                    // on it again.
                    FrameworkTv.GDI.KeyCode = KeyCode.None;
                    if (Index > 0)
                    {
                        Index--;
                        Init();
                    }
                    break;
                case KeyCode.RightArrow:
                    FrameworkTv.GDI.KeyCode = KeyCode.None;
                    if (Index < JSonDatas.Count-1)
                    {
                        Index++;
                        Init();
                    }
                    break;
                default:
                    break;
            }
            base.Repaint();
            GUI.BeginGroup(Rect);
            if (Main.Instance.MPC.m_VideoTexture == null)
            {
                Graphics.DrawTexture(VideoRect, FrameworkTv.Global.Black);
            }
            else
            {
                Graphics.DrawTexture(VideoRect, Main.Instance.MPC.m_VideoTexture);
            }
            GUI.EndGroup();
        }
    }
}
