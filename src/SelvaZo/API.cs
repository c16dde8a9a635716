/*
 * Wraps the app's HTTP calls. DownloadData and UploadValues send a command to Conf.ProjectUrl and
 * pass each reply to LoadManager, which parses it into a JsonData, keeps a copy on disk when given
 * a file name, and runs the caller's Action last. DownLoadImage keeps images under Conf.CachePath
 * + "imgs/", fetching a missing one first and then reading the cached file through LoadImage,
 * which fills the Texture2D on the main thread. A caller-supplied Func sees each step first and
 * can stop the default handling by returning true.
 */
using LitJson;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;

using UnityEngine;
using Framework;
using Network;

namespace SelvaZo
{
    class API
    {
        /// <summary>
        /// Called from the request callbacks with bytes null whenever Error is set; every bytes
        /// check sits behind an Error test, so a failed reply never reads bytes. An empty FileName
        /// turns off both the cached read and the save.
        /// </summary>
        public static void LoadManager(HttpClient HttpClient, Exception Error, byte[] bytes, Action Action, JsonData JSonData, string FileName)
        {
            byte[] bytes_old = null;
            try
            {
                if (Error != null) { Debug.Log(Error.Message); }
                if (FileName.Length > 0 && System.IO.File.Exists(FileName)) { bytes_old = System.IO.File.ReadAllBytes(FileName); }
                if (JSonData != null)
                {
                    // A failed reply, or one under 3 bytes, falls back to the saved copy and is not
                    // saved. Escaped "\/" becomes "/" before parsing.
                    if (Error != null || bytes.Length < 3) { if (bytes_old != null) {  JSonData.Parse2me(Encoding.UTF8.GetString(bytes_old).Replace("\\/", "/")); } }
                    else { JSonData.Parse2me(Encoding.UTF8.GetString(bytes).Replace("\\/", "/")); }
                }
                // A reply is written only if it has no error and more than 2 bytes, the same test
                // that decides it is parsed, so the saved file holds a reply that passed that
                // test.
                if (FileName.Length > 0 && Error == null && bytes.Length > 2 && !bytes.Equals(bytes_old)) { System.IO.File.WriteAllBytes(FileName, bytes); }
            }
            catch (Exception E) { Debug.Log(E.Message); }
            finally { if (Action != null) { Action(); } }
        }

        public static void DownloadData(string cmd, Action Action, JsonData JSonData, string FileName)
        {
            // A null or empty command sends nothing, and Action is then never called.
            if (cmd == null || cmd.Length < 1) { return; }
            HttpClient.DownloadData(new Uri(Conf.ProjectUrl+cmd), delegate(HttpClient Httpclient, System.Net.DownloadDataCompletedEventArgs DownloadDataCompletedEventArgs)
            {
                // Result is read only when Error is null, since the completed-event Result
                // property throws for a failed operation.
                API.LoadManager(Httpclient, DownloadDataCompletedEventArgs.Error, DownloadDataCompletedEventArgs.Error == null ? DownloadDataCompletedEventArgs.Result : null, Action, JSonData, FileName);
            });
        }
        public static void DownloadData(string cmd, Action Action, JsonData JSonData)
        {
            API.DownloadData(cmd, Action, JSonData, string.Empty);
        }

        public static void UploadValues(string cmd, NameValueCollection NameValueCollection, Action Action, JsonData JSonData, string FileName)
        {
            if (cmd == null || cmd.Length < 1) { return; }
            // The command travels in the posted form as an "action" field, not in the path, and it
            // is added to the caller's own collection, so reusing that collection adds a second
            // "action" value.
            NameValueCollection.Add("action", cmd);

            HttpClient.UploadValues(new Uri(Conf.ProjectUrl), NameValueCollection, delegate(HttpClient Httpclient, System.Net.UploadValuesCompletedEventArgs UploadValuesCompletedEventArgs)
            {
                API.LoadManager(Httpclient, UploadValuesCompletedEventArgs.Error, UploadValuesCompletedEventArgs.Error == null ? UploadValuesCompletedEventArgs.Result : null, Action, JSonData, FileName);
            });
        }
        public static void UploadValues(string cmd, NameValueCollection NameValueCollection, Action Action, JsonData JSonData)
        {
            API.UploadValues(cmd, NameValueCollection, Action, JSonData, string.Empty);
        }

        public static void DownLoadImage(Texture2D Texture2D, string FileName, Func<HttpClient, System.Net.DownloadProgressChangedEventArgs, System.ComponentModel.AsyncCompletedEventArgs, Boolean> Func, Action EndAction, HttpClient HttpClient)
        {
            // Names of one character or less are ignored and nothing is called back.
            if (FileName != null && FileName.Length > 1)
            {
                string Fn;

                // Only the part from the last '/' names the cache file: "a/b/c.png" gives index 3,
                // Substring "/c.png" and CachePath + "imgs/c.png"; "c.png" with no slash maps to
                // that same file.
                int i = FileName.LastIndexOf('/');
                if (i < 0) { Fn = Conf.CachePath + "imgs/" + FileName; }
                else { Fn = Conf.CachePath + "imgs" + FileName.Substring(i); }

                if (System.IO.File.Exists(Fn))
                {
                    // For a cached image Func is called once with null progress and completion
                    // arguments; returning true skips the load and EndAction.
                    if (Func != null && Func(HttpClient, null, null)) { return; }
                    API.LoadImage(Texture2D, Fn, EndAction);
                }
                else
                {
                    Action<HttpClient, System.Net.DownloadProgressChangedEventArgs, System.ComponentModel.AsyncCompletedEventArgs> Act = delegate(HttpClient Httpclient, System.Net.DownloadProgressChangedEventArgs DownloadProgressChangedEventArgs, System.ComponentModel.AsyncCompletedEventArgs AsyncCompletedEventArgs)
                    {
                        // Func sees every progress and completion event first; true skips the
                        // default handling for that event.
                        if (Func != null && Func(Httpclient, DownloadProgressChangedEventArgs, AsyncCompletedEventArgs)) { return; }

                        if (AsyncCompletedEventArgs != null)
                        {
                            if (AsyncCompletedEventArgs.Error == null) { API.LoadImage(Texture2D, Fn, EndAction); }
                            else if (System.IO.File.Exists(Fn)) { System.IO.File.Delete(Fn); }
                        }
                    };

                    // Without a client the download goes through DownLoadFile; with one, through
                    // the passed client's DownLoadFile2me.
                    if (HttpClient == null) { HttpClient.DownLoadFile(new Uri(Conf.HttpUrl4Img + FileName), Fn, Act); }
                    else { HttpClient.DownLoadFile2me(new Uri(Conf.HttpUrl4Img + FileName), Fn, Act); }
                }
            }
        }

        /// <summary>
        /// FileName here is a local path read through HttpClient.DownloadData. The bytes go to
        /// Texture2D.LoadImage inside a MainThreadActions entry because Unity textures may only be
        /// changed on the main thread. On a read error nothing is queued and EndAction never runs;
        /// a null texture also skips EndAction.
        /// </summary>
        public static void LoadImage(Texture2D Texture2D, string FileName, Action EndAction)
        {
            HttpClient.DownloadData(new Uri(FileName), delegate(HttpClient Httpclient, System.Net.DownloadDataCompletedEventArgs DownloadDataCompletedEventArgs)
            {
                if (DownloadDataCompletedEventArgs.Error == null)
                {
                    FrameworkTv.GDI.MainThreadActions.Add(delegate()
                    {
                        if (Texture2D != null)
                        {
                            Texture2D.LoadImage(DownloadDataCompletedEventArgs.Result);
                            if (EndAction != null) { EndAction(); }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// A Func for DownLoadImage that queues Action on the main thread when the download fails,
        /// and leaves the default load to run.
        /// </summary>
        public static Func<HttpClient, System.Net.DownloadProgressChangedEventArgs, System.ComponentModel.AsyncCompletedEventArgs, Boolean> OnError(Action Action)
        {
            // Queuing lets Action touch Unity objects safely from the download callback; a null
            // Completed, as with progress events or a cached hit, queues nothing.
            return (Client, Progress, Completed) => { if (Completed != null && Completed.Error != null) { FrameworkTv.GDI.MainThreadActions.Add(Action); } return false; };
        }

        public static void DownLoadImage(Texture2D Texture2D, string FileName, HttpClient HttpClient)
        {
            API.DownLoadImage(Texture2D, FileName, null, null, HttpClient);
        }
        public static void DownLoadImage(Texture2D Texture2D, string FileName, Func<HttpClient, System.Net.DownloadProgressChangedEventArgs, System.ComponentModel.AsyncCompletedEventArgs, Boolean> Func, Action Action)
        {
            API.DownLoadImage(Texture2D, FileName, Func, Action, null);
        }
        public static void DownLoadImage(Texture2D Texture2D, string FileName)
        {
            API.DownLoadImage(Texture2D, FileName, null, null, null);
        }

        public static string watch_rank = "watch_rank";
        public static string watch_taiji = "watch_taiji";
        public static string watch_advice = "watch_advice";
        public static string watch_get_advice = "watch_get_advice";
        public static string get_course = "get_course";
        public static string add_course = "add_course";
        public static string video_practice = "video_practice";
        public static string check_version = "watch_version";
        public static string userinfo = "userinfo";
    }
}
