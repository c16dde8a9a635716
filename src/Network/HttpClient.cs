/*
 * A WebClient that attaches one static CookieContainer to each HTTP request, so all instances
 * share cookies. The static helpers subscribe a shared handler to the matching completion event
 * and start the async call with the caller's callback as the user state. The handler removes
 * itself, casts that state back, and invokes it with the client and the event args. Overloads that
 * take no client create a fresh one, and the 2me methods use the current instance.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;

namespace Network
{
    /// <summary>
    /// 支持异步
    /// </summary>
    public class HttpClient : WebClient
    {
        /// <summary>
        /// 多个HttpClient可以使用一个Cookie
        /// </summary>
        public static CookieContainer CookieContainer;

        /// <summary>
        /// 默认的构造函数
        /// </summary>
        public HttpClient()
        {
            // Only the first default-constructed client creates the container; every later one
            // reuses it.
            if (CookieContainer == null)
            {
                CookieContainer = new CookieContainer();
            }
        }

        /// <summary>
        /// 带Cookie的构造函数
        /// </summary>
        /// <param name="cookies"></param>
        public HttpClient(CookieContainer cookies)
        {
            // This replaces the static container for every instance, including ones already
            // created, because GetWebRequest reads the field on each request.
            CookieContainer = cookies;
        }

        /// <summary>
        /// 重写的继承的method
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        protected override WebRequest GetWebRequest(System.Uri address)
        {
            WebRequest webRequest = base.GetWebRequest(address);
            // Other request types, such as file requests, get no cookie container.
            if (webRequest is HttpWebRequest)
            {
                HttpWebRequest httpRequest = webRequest as HttpWebRequest;
                httpRequest.CookieContainer = CookieContainer;
            }
            return webRequest;
        }

        /// <summary>
        /// The handler unsubscribes itself first, so a client reused for another DownloadData does
        /// not run it twice. If UserState is not the expected delegate type, for example null, no
        /// callback is made.
        /// </summary>
        public static void DownloadDataCompletedAction(object sender, DownloadDataCompletedEventArgs DownloadDataCompletedEventArgs)
        {
            (sender as HttpClient).DownloadDataCompleted -= DownloadDataCompletedAction;
            if (DownloadDataCompletedEventArgs.UserState is System.Action<HttpClient, DownloadDataCompletedEventArgs>)
            {
                (DownloadDataCompletedEventArgs.UserState as System.Action<HttpClient, DownloadDataCompletedEventArgs>)(sender as HttpClient, DownloadDataCompletedEventArgs);
            }
        }

        /// <summary>
        /// This mirrors the download handler: it unsubscribes, then invokes the callback that was
        /// passed as UserState, if there is one.
        /// </summary>
        public static void UploadValuesCompletedAction(object sender, UploadValuesCompletedEventArgs UploadValuesCompletedEventArgs)
        {
            (sender as HttpClient).UploadValuesCompleted -= UploadValuesCompletedAction;
            if (UploadValuesCompletedEventArgs.UserState is System.Action<HttpClient, UploadValuesCompletedEventArgs>)
            {
                (UploadValuesCompletedEventArgs.UserState as System.Action<HttpClient, UploadValuesCompletedEventArgs>)(sender as HttpClient, UploadValuesCompletedEventArgs);
            }
        }

        /// <summary>
        /// This handler stays subscribed until the file finishes. It passes null as the completion
        /// args, so a single callback serves both progress and completion, told apart by which
        /// argument is null.
        /// </summary>
        public static void DownloadProgressChangedAction(object sender, System.Net.DownloadProgressChangedEventArgs DownloadProgressChangedEventArgs)
        {
            if (DownloadProgressChangedEventArgs.UserState is System.Action<HttpClient, DownloadProgressChangedEventArgs, AsyncCompletedEventArgs>)
            {
                (DownloadProgressChangedEventArgs.UserState as System.Action<HttpClient, DownloadProgressChangedEventArgs, AsyncCompletedEventArgs>)(sender as HttpClient, DownloadProgressChangedEventArgs, null);
            }
        }

        /// <summary>
        /// Both handlers added by DownLoadFile are removed here. The callback then receives null
        /// progress args together with the completion args.
        /// </summary>
        public static void DownloadFileCompletedAction(object sender, System.ComponentModel.AsyncCompletedEventArgs AsyncCompletedEventArgs)
        {
            (sender as HttpClient).DownloadProgressChanged -= DownloadProgressChangedAction;
            (sender as HttpClient).DownloadFileCompleted -= DownloadFileCompletedAction;
            if (AsyncCompletedEventArgs.UserState is System.Action<HttpClient, System.Net.DownloadProgressChangedEventArgs, AsyncCompletedEventArgs>)
            {
                (AsyncCompletedEventArgs.UserState as System.Action<HttpClient, DownloadProgressChangedEventArgs, AsyncCompletedEventArgs>)(sender as HttpClient, null, AsyncCompletedEventArgs);
            }
        }

        /// <summary>
        /// 使用HttpClient异步下载数据
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="Action"></param>
        public static void DownloadData(System.Uri Url, System.Action<HttpClient, DownloadDataCompletedEventArgs> Action, HttpClient HttpClient)
        {
            // The callback is not stored anywhere else; it travels as the user state token and
            // comes back in the event args.
            HttpClient.DownloadDataCompleted += DownloadDataCompletedAction;
            HttpClient.DownloadDataAsync(Url, Action);
        }

        /// <summary>
        /// 使用HttpClient异步向服务器发送键值对
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="Action"></param>
        public static void UploadValues(System.Uri Url, NameValueCollection NameValueCollection, System.Action<HttpClient, UploadValuesCompletedEventArgs> Action, HttpClient HttpClient)
        {
            HttpClient.UploadValuesCompleted += UploadValuesCompletedAction;
            // Passing null as the method makes WebClient use its default for UploadValues, which
            // is POST.
            HttpClient.UploadValuesAsync(Url, null, NameValueCollection, Action);
        }

        /// <summary>
        /// 使用HttpClient异步下载文件
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="FileName"></param>
        /// <param name="Action"></param>
        public static void DownLoadFile(System.Uri Url, string FileName, System.Action<HttpClient, DownloadProgressChangedEventArgs, AsyncCompletedEventArgs> Action, HttpClient HttpClient)
        {
            HttpClient.DownloadProgressChanged += DownloadProgressChangedAction;
            HttpClient.DownloadFileCompleted += DownloadFileCompletedAction;
            // Action is the user state for both the progress events and the completion event.
            HttpClient.DownloadFileAsync(Url, FileName, Action);
        }

        /// <summary>
        /// 使用HttpClient异步下载数据
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="Action"></param>
        public static void DownloadData(System.Uri Url, System.Action<HttpClient, DownloadDataCompletedEventArgs> Action)
        {
            // Each new client still uses the static cookie container, so the cookies are shared.
            DownloadData(Url, Action, new HttpClient());
        }

        /// <summary>
        /// 使用HttpClient异步向服务器发送键值对
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="Action"></param>
        public static void UploadValues(System.Uri Url, NameValueCollection NameValueCollection, System.Action<HttpClient, UploadValuesCompletedEventArgs> Action)
        {
            UploadValues(Url, NameValueCollection, Action, new HttpClient());
        }

        /// <summary>
        /// 使用HttpClient异步下载文件
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="FileName"></param>
        /// <param name="Action"></param>
        public static void DownLoadFile(System.Uri Url, string FileName, System.Action<HttpClient, DownloadProgressChangedEventArgs, AsyncCompletedEventArgs> Action)
        {
            DownLoadFile(Url, FileName, Action, new HttpClient());
        }

        /// <summary>
        /// 使用自己安全的异步下载数据
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="Action"></param>
        public void DownloadData2me(System.Uri Url, System.Action<HttpClient, DownloadDataCompletedEventArgs> Action)
        {
            // WebClient allows only one async operation at a time, so calling this again on the
            // same instance before the first call completes throws.
            DownloadData(Url, Action, this);
        }

        /// <summary>
        /// 使用自己安全的的异步向服务器发送键值对
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="Action"></param>
        public void UploadValues2me(System.Uri Url, NameValueCollection NameValueCollection, System.Action<HttpClient, UploadValuesCompletedEventArgs> Action)
        {
            // This uses the current instance, with the same one-operation-at-a-time limit.
            UploadValues(Url, NameValueCollection, Action, this);
        }

        /// <summary>
        /// 使用自己安全的的异步下载文件
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="FileName"></param>
        /// <param name="Action"></param>
        public void DownLoadFile2me(System.Uri Url, string FileName, System.Action<HttpClient, DownloadProgressChangedEventArgs, AsyncCompletedEventArgs> Action)
        {
            // This uses the current instance; its progress and completion handlers are removed
            // once the file completes.
            DownLoadFile(Url, FileName, Action, this);
        }
    }
}
