/*
 * Account panel that shows either a logged-in profile or a login code to scan. The constructor
 * loads a saved profile file named after the uid and starts a refresh request; unless that file
 * holds a profile, uid stays empty. On the first Repaint an empty uid opens a TCP socket, starts
 * Receive on a background thread and sends a code request. Receive frames the incoming JSON and
 * either shows the code image or passes a login to Login, which saves the message, closes the
 * socket and switches to the profile layout. Both threads write JSonData, and the receive thread
 * queues its Unity calls on GDI.MainThreadActions.
 */
using Framework;
using FrameworkTv;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace SelvaZo.Controls
{
    class UserBox : Panel
    {
        /// <summary>
        /// Every socket opened by Repaint is added here.
        /// </summary>
        public static List<Socket> Sockets = new List<Socket>();

        /// <summary>
        /// Request that asks the server for a login code: the JSON {"type":1}, Base64-encoded and
        /// then turned into bytes with the platform default encoding.
        /// </summary>
        public static byte[] ApiGetCode = System.Text.Encoding.Default.GetBytes(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{\"type\":1}")));

        #region 字段
        private Socket Socket;

        /// <summary>
        /// Bytes read from the socket that do not yet make a whole message.
        /// </summary>
        private List<byte> Received = new List<byte>();

        private Thread Thread;

        /// <summary>
        /// Current message or profile: Receive replaces it with each parsed message, and Login and
        /// the constructor narrow it to its data object.
        /// </summary>
        public LitJson.JsonData JSonData = new LitJson.JsonData();

        public string uid = string.Empty;

        private EventsControl LoginCode;

        private EventsControl Face;

        private Label LoginLabel;

        private Label NickName;

        private Label Gender;

        private Label City;

        public Texture2D FacePic = Framework.Global.Fillet(new Texture2D(128, 128), 64);

        private string JSonFn;

        private bool layout = true;
        #endregion

        #region 构造函数
        /// <summary>
        /// 账号中心初始化
        /// </summary>
        /// <param name="Uid"></param>
        public UserBox(string Uid)
        {
            // A null, empty or path-like uid leaves uid empty, so the first Repaint shows the
            // login code.
            if (Uid == null || Uid.Length < 1 || !IsPlainName(Uid))
            {
                return;
            }
            // The uid is appended to the users directory path, which is why IsPlainName must pass
            // first.
            JSonFn = Conf.TablesData["users"] + Uid;
            if (!File.Exists(JSonFn))
            {
                // Without a saved file, the stored uid is forgotten and the login path is used.
                PlayerPrefs.DeleteKey("uid");
                JSonFn = null;
                return;
            }
            #region 上传用户信息         
            // The refresh request starts before the cached file is read; its callback unwraps data
            // from whatever JSonData holds when it runs.
            API.UploadValues(API.userinfo,
                new NameValueCollection() { { "uid", Uid } },
                () =>
                {
                    if (JSonData.ContainsKey("data")) { JSonData = JSonData["data"]; }
                }, JSonData, Conf.TablesData["users"] + Uid);
            #endregion

            JSonData = LitJson.JsonData.Parse(File.ReadAllText(JSonFn));
            // The file holds the whole server message that Login wrote, so the profile sits under
            // data. A file without data is deleted and uid stays empty.
            if (JSonData.ContainsKey("data"))
            {
                JSonData = JSonData["data"];
                uid = Uid;
            }
            else
            {
                File.Delete(JSonFn);
                JSonFn = null;
            }
        }

        #endregion
        public override void Repaint()
        {
            if (layout)
            {
                layout = false;
                if (uid == null || uid.Length == 0)
                {
                    #region Socket连接
                    Socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    Thread = new Thread(Receive);

                    // Connect is synchronous and runs on the render thread, so the socket is
                    // connected before Receive starts polling it.
                    Socket.Connect(Conf.DoMain, Conf.Port);
                    Sockets.Add(Socket);
                    Thread.Start();
                    #endregion

                    LoginCode = new EventsControl();
                    // A 1×1 placeholder whose pixels LoadImage replaces when a type 1 message
                    // arrives.
                    LoginCode.BackgroundImage = new Texture2D(1, 1);
                    Socket.Send(ApiGetCode);
                    LayoutLC();
                }
                else { LayoutUC(); }
            }
            base.Repaint();
        }
        #region 布局
        /// <summary>
        /// 已经登陆
        /// </summary>
        private void LayoutUC()
        {
            // Removes the login-code controls before building the profile view. On the login path,
            // Login updates Home.Face before this runs.
            Controls.Clear();
            LoginCode = null;
            LoginLabel = null;
            Face = new EventsControl();
            this.AddChild(Face);
            Face.BackgroundImage = Pages.Home.Face.BackgroundImage;
            Face.Rect.width = 128 * GDI.GUIWidthScale;
            Face.Rect.height = Face.Rect.width;
            Face.Rect.y = 96 * GDI.GUIWidthScale;
            Face.Rect.x = (Rect.width - Face.Rect.width) / 2;

            NickName = new Label();
            this.AddChild(NickName);
            NickName.Text = (string)JSonData["nickname"];
            NickName.ForeColor = Color.white;
            NickName.TextAnchor = TextAnchor.MiddleCenter;
            NickName.Rect.y = Face.Rect.y + Face.Rect.height;
            NickName.Rect.width = Rect.width;
            NickName.Rect.height = 64 * GDI.GUIWidthScale;

            Gender = new Label();
            this.AddChild(Gender);
            // A sex value of the string "0" gives the male label and anything else the female one;
            // the birthday is appended after the full-width space.
            if (JSonData["sex"].Equals((LitJson.JsonData)"0"))
            {
                Gender.Text = "男　";
            }
            else
            {
                Gender.Text = "女　";
            }
            Gender.Text += JSonData["birthday"];
            Gender.ForeColor = NickName.ForeColor;
            Gender.TextAnchor = TextAnchor.MiddleCenter;
            Gender.Rect.y = (Rect.height * 2) / 3;
            Gender.Rect.width = Rect.width;

            City = new Label();
            this.AddChild(City);
            if (JSonData["pos_city"].Equals((LitJson.JsonData)string.Empty))
            {
                City.Text = "未知城市";
            }
            else
            {
                City.Text = (string)JSonData["pos_city"];
            }
            City.ForeColor = NickName.ForeColor;
            City.TextAnchor = TextAnchor.MiddleCenter;
            City.Rect.y = Gender.Rect.y + Gender.Rect.height;
            City.Rect.width = Rect.width;
            City.Rect.height = 64 * GDI.GUIWidthScale;
        }
        /// <summary>
        /// 登录中
        /// </summary>
        private void LayoutLC()
        {
            Controls.Clear();
            this.AddChild(LoginCode);
            LoginCode.Rect.width = 256 * GDI.GUIWidthScale;
            LoginCode.Rect.height = LoginCode.Rect.width;
            LoginCode.Rect.y = 96 * GDI.GUIWidthScale;
            LoginCode.Rect.x = (Rect.width - LoginCode.Rect.width) / 2;

            LoginLabel = new Label();
            this.AddChild(LoginLabel);
            LoginLabel.Text = "扫码登陆";
            LoginLabel.ForeColor = Color.white;
            LoginLabel.TextAnchor = TextAnchor.MiddleCenter;
            LoginLabel.Rect.x = LoginCode.Rect.x;
            LoginLabel.Rect.width = LoginCode.Rect.width;
            LoginLabel.Rect.y = LoginCode.Rect.y + LoginCode.Rect.height;
            LoginLabel.Rect.height = 96 * GDI.GUIWidthScale;
        }
        #endregion

        #region 二维码登陆
        private void Login(byte[] bytes)
        {
            // Login runs on the receive thread. A failed or empty message resets the code image,
            // queues an error box and asks for a fresh code, keeping the socket open.
            if (JSonData["status"] == null || JSonData["status"].Equals((LitJson.JsonData)0) || JSonData["data"] == null)
            {
                LoginCode.BackgroundImage = new Texture2D(1, 1);
                GDI.MainThreadActions.Add(() => new MessageBox("数据错误，请重新扫码登陆！"));
                Socket.Send(ApiGetCode);
                return;
            }
            JSonData = JSonData["data"];

            // The uid becomes a file name, so it must pass the same IsPlainName check as in the
            // constructor.
            if (JSonData["uid"] == null || !IsPlainName(JSonData["uid"].ToString()))
            {
                LoginCode.BackgroundImage = new Texture2D(1, 1);
                GDI.MainThreadActions.Add(() => new MessageBox("数据错误，请重新扫码登陆！"));
                Socket.Send(ApiGetCode);
                return;
            }
            // Closing the socket makes the Connected check in Receive fail, which ends its loop on
            // the next turn.
            Socket.Close();


            JSonFn = Conf.TablesData["users"] + JSonData["uid"];
            // The raw message is saved with its status-and-data envelope, which is the shape the
            // constructor reads on the next start.
            File.WriteAllBytes(JSonFn, bytes);

            uid = (string)JSonData["uid"];
            // PlayerPrefs and texture work are Unity calls, so they are queued to run on the main
            // thread.
            GDI.MainThreadActions.Add(() =>
            {
                PlayerPrefs.SetString("uid", uid);
                API.DownLoadImage(FacePic, (string)JSonData["head_img"], null, () =>
                {
                    Pages.Home.Face.BackgroundImage = Framework.Global.ScaleTexture2D(FacePic, 128, 128);
                    Pages.Home.Face.BackgroundImage.LoadImage(Pages.Home.Face.BackgroundImage.EncodeToPNG());
                    Framework.Global.Fillet(ref Pages.Home.Face.BackgroundImage, 64);
                    LayoutUC();
                });
            });
        }
        private static bool IsPlainName(string name)
        {
            // Rejects any name that could point outside the users directory: "..", "a/b" and "a\b"
            // all fail, while "42" passes.
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name.IndexOf('/') < 0 && name.IndexOf('\\') < 0;
        }
        /// <summary>
        /// Length of the first whole JSON object in Bytes, or 0 while it is still incomplete.
        /// </summary>
        private static int MessageEnd(List<byte> Bytes)
        {
            // Counts brace depth outside strings and skips the character after a backslash inside
            // one, so braces and quotes in string values don't count. For {"a":"}"}{ it returns 9,
            // the length up to the closing brace.
            int Depth = 0;
            bool InString = false;
            for (int i = 0; i < Bytes.Count; i++)
            {
                if (InString)
                {
                    if (Bytes[i] == '\\') { i++; }
                    else if (Bytes[i] == '"') { InString = false; }
                }
                else if (Bytes[i] == '"') { InString = true; }
                else if (Bytes[i] == '{') { Depth++; }
                else if (Bytes[i] == '}' && --Depth == 0) { return i + 1; }
            }
            return 0;
        }
        /// <summary>
        /// Polls the socket every 100 ms on a background thread. A message may come in several
        /// reads, and several in one read, so each turn handles the first whole JSON object read.
        /// </summary>
        private void Receive()
        {
            while (true)
            {
                Thread.Sleep(100);
                if (!Socket.Connected)
                {
                    break;
                }
                byte[] bytes = new byte[Socket.Available];
                // An empty receive would block until data came, and a socket closed meanwhile
                // throws on this thread, so nothing is read while nothing is waiting.
                if (bytes.Length > 0)
                {
                    Socket.Receive(bytes);
                    Received.AddRange(bytes);
                }
                // MessageEnd runs each turn even when no new bytes came, so a second message left
                // from an earlier read is handled on the next turn.
                int End = MessageEnd(Received);
                if (End < 1)
                {
                    continue;
                }
                // The message is cut from the buffer before parsing, so the rest of the buffer
                // starts at the next message.
                bytes = Received.GetRange(0, End).ToArray();
                Received.RemoveRange(0, End);
                JSonData = LitJson.JsonData.Parse(System.Text.Encoding.UTF8.GetString(bytes).Replace("\\/", "/"));
                // Messages with a missing or zero status are dropped without a reply.
                if (JSonData == null || JSonData["status"] == null || JSonData["status"].Equals((LitJson.JsonData)0))
                {
                    continue;
                }
                // Type 0 is ignored, type 1 carries the Base64 code image and type 2 the login
                // result; any other type is skipped.
                switch ((int)JSonData["type"])
                {
                    case 0:
                        break;
                    case 1:
                        // Read now: the next message replaces JSonData before the action runs.
                        string Code = (string)JSonData["data"];
                        GDI.MainThreadActions.Add(() =>
                        {
                            LoginCode.BackgroundImage.LoadImage(Convert.FromBase64String(Code));
                        });
                        break;
                    case 2:
                        // Login reads the JSonData just parsed and gets the raw bytes to save.
                        Login(bytes);
                        break;
                }
            }
        }
        #endregion
    }
}
