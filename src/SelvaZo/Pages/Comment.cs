/*
 * Builds a feedback page that lists options with check boxes, plus a submit button in a bottom
 * bar. The options come from a cached file if one exists and are rebuilt, through GetContent and
 * AddItems, when the fresh response arrives. Ticking items encodes their positions into Value. The
 * submit button sends Value with the user's uid and closes the page.
 */
using FrameworkTv;
using LitJson;
using System.Collections.Specialized;
using System.IO;
using UnityEngine;

namespace SelvaZo.Pages
{
	class Comment : Window
	{
		/// <summary>
		/// Ticked options as decimal digits, each one its position counted from 1 in list order. A
		/// value of 0 means nothing is ticked.
		/// </summary>
		public int Value = 0;
		
		JsonData JSonData = new JsonData();

		public Comment()
		{
			BackgroundImage = Global.WindowColorT2D;

			//标题框
			var TitleLabel = new FrameworkTv.Label();
			AddChild(TitleLabel);
			TitleLabel.BackgroundImage = Global.TitleBackT2d;
			TitleLabel.TextAnchor = TextAnchor.MiddleCenter;
			TitleLabel.ForeColor = Global.TitleForeColor;
			TitleLabel.FontSize = Global.TitleFontSize;
			TitleLabel.Rect.width = Rect.width;
			TitleLabel.Rect.height = Conf.PageTitleBarHeight;
			TitleLabel.Text = "意见反馈";

            var thank = new Label();
            thank.TextAnchor = TextAnchor.MiddleCenter;
            thank.Rect.y = TitleLabel.Rect.height;
            thank.Rect.width = GDI.GUIWidthScale * 640;
            thank.Rect.height = GDI.GUIWidthScale * 128;
            thank.Rect.x = (Rect.width - thank.Rect.width) / 2;
            thank.Text = "感谢您的宝贵意见";

            // Container 0 holds the options list; container 1 is the bottom bar with the submit
            // button.
            SelectContainers = new SelectsContainer[2];

            SelectContainers[0] = new CommentList();
            AddChild(SelectContainers[0]);

            //文字选择框
            SelectContainers[1] = new SelectsContainer();
			AddChild(SelectContainers[1]);
			SelectContainers[1].Rect.width = Rect.width;
			SelectContainers[1].Rect.height = GDI.GUIWidthScale * 156;
            SelectContainers[1].Rect.y = Rect.height - SelectContainers[1].Rect.height;
            bool B = false;
			// Alternate calls colour the selected label red and then white again, giving a
			// blinking highlight.
			SelectContainers[1].SelectedControlAction = (SelectedControl) =>
			{
				if (B)
				{
					B = false;
					((Label)SelectedControl).ForeColor = Color.white;
				}
				else
				{
					B = true;
					((Label)SelectedControl).ForeColor = Color.red;
				}
			};

            SelectContainers[0].LineMaxCounts = 1;
            SelectContainers[0].Rect.x = GDI.GUIWidthScale * 96;
            SelectContainers[0].Rect.width = Rect.width - SelectContainers[0].Rect.x * 2;
            SelectContainers[0].Rect.y = TitleLabel.Rect.y + TitleLabel.Rect.height + GDI.GUIWidthScale * 24;
            // The list fills the space between the title and the bottom bar.
            SelectContainers[0].Rect.height = SelectContainers[1].Rect.y - SelectContainers[0].Rect.y;
            Color Color2 = Global.ForeColor;
            bool b = false;
            // Same blink for list items, but the item's own colour is saved on the red call and
            // restored on the next call.
            SelectContainers[0].SelectedControlAction = (SelectedControl) =>
            {
                if (b)
                {
                    b = false;
                    ((CommentItem)SelectedControl).Text.ForeColor = Color2;
                }
                else
                {
                    b = true;
                    Color2 = ((CommentItem)SelectedControl).Text.ForeColor;
                    ((CommentItem)SelectedControl).Text.ForeColor = Color.red;
                }
            };
            

            //评论按钮
            var Submit = new Label();
			SelectContainers[1].AddChild(Submit);
			Submit.BackgroundImage = Resources.Load("submit_comment") as Texture2D;
			Submit.ForeColor = Color.white;
			Submit.TextAnchor = TextAnchor.MiddleCenter;
			Submit.Text = "提交";
			Submit.FontSize = Conf.FontSize42;
			Submit.Rect.size = new Vector2(GDI.GUIWidthScale * 374, GDI.GUIWidthScale * 120);
			Submit.Rect.position = new Vector2(
				(SelectContainers[1].Rect.width - Submit.Rect.width) / 2,
				(SelectContainers[1].Rect.height - Submit.Rect.height) / 2);
			Submit.OnClick = () =>
			{
				// With nothing ticked, the page closes without sending anything.
				if (Value == 0)
				{
					Close = true;
					return;
				}

				NameValueCollection nvc = new NameValueCollection();
				nvc.Add("uid", Conf.UserBox.uid);
				nvc.Add("adv_id", Value.ToString());
				// No callback is given, so the page closes and thanks the viewer without waiting
				// for the reply.
				API.UploadValues(API.watch_get_advice, nvc, null, new JsonData());
				Close = true;
				new MessageBox("感谢您的宝贵意见！");
			};

            // Cached options are shown at once; the request below refreshes them.
            if (File.Exists(Conf.CachePath + API.watch_advice))
            {
                JSonData = JsonData.Parse(File.ReadAllText(Conf.CachePath + API.watch_advice));
            }

            AddItems(GetContent(JSonData));

            // The reply is handled on the main thread and rebuilds the list, which clears any
            // ticks made in the meantime.
            API.UploadValues(API.watch_advice, new NameValueCollection(), () =>
            {
                GDI.MainThreadActions.Add(() =>
                {
                    JSonData = JSonData.me;
                    AddItems(GetContent(JSonData));
                });
            }, JSonData, Conf.CachePath + API.watch_advice);
        }

        /// <summary>
        /// Takes each option's title from a valid response. Any failed check returns the one-line
        /// fallback in content.
        /// </summary>
        string[] GetContent(JsonData JSonData)
        {
            if (!JSonData.ContainsKey("status"))
            {
                return content;
            }

            if (JSonData["status"].Equals(0))
            {
                return content;
            }

            if (!(JSonData.ContainsKey("data") && JSonData["data"].IsArray))
            {
                return content;
            }

            JsonData Data = JSonData["data"];
            if (Data.Count < 1)
            {
                return content;
            }

            string[] Options = new string[Data.Count];
            for (byte i = 0; i < Data.Count; i++)
            {
                Options[i] = (string)Data[i]["title"];
            }
            return Options;
        }
        /// <summary>
        /// Rebuilds the list, which also clears the ticks and Value.
        /// </summary>
        void AddItems(string[] Selects)
        {
            SelectContainers[0].Controls.Clear();
            Value = 0;
            for (byte i = 0; i < Selects.Length; i++)
            {
                CommentItem Select = new CommentItem();
                SelectContainers[0].AddChild(Select);
                Select.Rect.width = SelectContainers[0].Rect.width;
                Select.Text.Rect.width = Select.Rect.width - Select.Text.Rect.x;
                // Keeps the check box's right margin equal to the text's left margin.
                Select.CheckBoxRect.x = Select.Rect.width - Select.Text.Rect.x - Select.CheckBoxRect.width;
                Select.Text.Text = (i + 1) + "、" + Selects[i];

                Select.OnClick = () =>
                {
                    Select.Checked = ! Select.Checked;
                    Value = 0;
                    for (byte j = 0; j < SelectContainers[0].Controls.Count; j++)
                    {
                        if (((CommentItem)SelectContainers[0].Controls[j]).Checked)
                        {
                            // Recomputed from every item on each click. For example, ticking the
                            // first and third items gives 1, then 1 * 10 + 3 = 13.
                            Value = Value * 10 + j + 1;
                        }
                    }
                };
            }

        }
        /// <summary>
        /// Fallback list shown when the options cannot be read.
        /// </summary>
        static string[] content = new string[] { "获取失败..." };
    }
}
