/*
 * The about-us page: a title bar, a logo centred in a background square, a heading and a wrapped
 * text block. The text comes from the watch_taiji response cached on disk, or from the built-in
 * content when the cache is missing or unusable. A request to the same API then starts, and its
 * callback applies GetContent again to the same JSON object.
 */
using Framework;
using FrameworkTv;
using System.Collections.Specialized;
using System.IO;
using UnityEngine;
using LitJson;
using System;

namespace SelvaZo.Pages
{
    class Aboutus : Window
    {
        public Aboutus()
        {
            BackgroundImage = FrameworkTv.Global.WindowColorT2D;
            Label Title = new Label();

            this.AddChild(Title);
            Title.BackgroundImage = FrameworkTv.Global.TitleBackT2d;
            Title.TextAnchor = TextAnchor.MiddleCenter;
            Title.ForeColor = FrameworkTv.Global.TitleForeColor;
            Title.FontSize = FrameworkTv.Global.TitleFontSize;
            Title.Rect.width = Rect.width;
            Title.Rect.height = Conf.PageTitleBarHeight;
            Title.Text = "关于我们";

            Container Container = new Container();
            this.AddChild(Container);
            Container.Rect.width = Rect.width;
            Container.Rect.y = Title.Rect.height;
            Container.Rect.height = Rect.height - Container.Rect.y;

            EventsControl ImageLayout = new EventsControl();
            Container.AddChild(ImageLayout);
            ImageLayout.BackgroundImage = Home.Cttbg;
            ImageLayout.Rect.x = 256 * GDI.GUIWidthScale;
            ImageLayout.Rect.y = 128 * GDI.GUIWidthScale;
            // At scale 1 the square is 160 wide at (256, 128), so the 122×110 logo is centred at
            // (275, 153).
            ImageLayout.Rect.width = ImageLayout.Rect.height = 160 * GDI.GUIWidthScale;

            EventsControl Image = new EventsControl();
            Container.AddChild(Image);
            Image.BackgroundImage = Resources.Load("logo@3x") as Texture2D;
            Image.Rect.width = 122 * GDI.GUIWidthScale;
            Image.Rect.height = 110 * GDI.GUIWidthScale;
            Image.Rect.x = ImageLayout.Rect.x + (ImageLayout.Rect.width - Image.Rect.width) / 2;
            Image.Rect.y = ImageLayout.Rect.y + (ImageLayout.Rect.height - Image.Rect.height) / 2;

            Label DaTitle = new Label();
            Container.AddChild(DaTitle);
            DaTitle.FontSize = Conf.FontSize48;
            // The heading starts 64 to the right of the square, at x 480 at scale 1.
            DaTitle.Rect.x = ImageLayout.Rect.x + ImageLayout.Rect.width + 64 * GDI.GUIWidthScale;
            DaTitle.Rect.y = ImageLayout.Rect.y;
            DaTitle.Rect.width = Rect.width - DaTitle.Rect.x;
            DaTitle.Rect.height = 1.15f * DaTitle.GUIFontSize;
            DaTitle.Text = "关于我们";

            Label Content = new Label();
            Container.AddChild(Content);
            Content.ForeColor = Conf.Gray4;
            Content.AutoSize = Content.WordWarp = true;
            Content.Rect.x = DaTitle.Rect.x;
            Content.Rect.y = DaTitle.Rect.y + DaTitle.Rect.height + 16 * GDI.GUIWidthScale;
            // Subtracting ImageLayout.Rect.x leaves a right margin equal to the square's left
            // margin.
            Content.Rect.width = Rect.width - Content.Rect.x - ImageLayout.Rect.x;
            Content.Rect.height = Rect.height - Content.Rect.y;
            LitJson.JsonData JSonData = new LitJson.JsonData();
            if (File.Exists(Conf.CachePath + API.watch_taiji))
            {
                JSonData = LitJson.JsonData.Parse(File.ReadAllText(Conf.CachePath + API.watch_taiji));
            }
            Content.Text = this.GetContent(JSonData);
            // A single selection container holding one blank control.
            SelectContainers = new SelectsContainer[1];
            SelectContainers[0] = new SelectsContainer();

            SelectContainers[0].AddChild(new EventsControl());

            bool B = false;
            SelectContainers[0].SelectedControlAction = (SelectedControl) =>
            {
                if (B) { B = false; }
                else { B = true; }
            };
            // The callback reads the JSonData variable, the same object passed to the request, and
            // applies GetContent again.
            API.UploadValues(
                API.watch_taiji,
                new NameValueCollection(),
                () => { Content.Text = this.GetContent(JSonData); },
                JSonData,
                Conf.CachePath + API.watch_taiji);
        }

        /// <summary>
        /// Returns data.title only when status exists and is not 0, data exists and title is a
        /// string; otherwise it returns the built-in text. {"status":1,"data":{"title":"X"}} gives
        /// "X", and a status of 0 gives the default.
        /// </summary>
        private string GetContent(LitJson.JsonData JSonData)
        {
            if (!JSonData.ContainsKey("status")) { return content; }
            if (JSonData["status"].Equals((LitJson.JsonData)0)) { return content; }
            if (!JSonData.ContainsKey("data") || JSonData["data"] == null) { return content; }
            JSonData = JSonData["data"];
            if (!JSonData.ContainsKey("title") || !JSonData["title"].IsString) { return content; }
            return (string)JSonData["title"];
        }

        /// <summary>
        /// Default text shown when the cached or fetched JSON gives no title.
        /// </summary>
        private static string content = "传统太极拳的习练没有想像中那么高深，只要你能坚持，就一定能练成。天天太极打破封闭的门护保护，邀请各门各派众多的名师手把手的教你练太极拳，加入我们，开始你的太极人生。";
    }
}
