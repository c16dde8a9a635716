/*
 * An editable text box drawn on top of a Label. The Label part shows EmptyText as a faded hint,
 * but only while Text is empty. OnGUI then draws a Unity TextArea, PasswordField or TextField over
 * the same Rect. The string returned by that call is written back to Text on every frame, which is
 * how typed input is kept.
 */
using UnityEngine;

namespace FrameworkTv
{
    /// <summary>
    /// 输入框类
    /// </summary>
    class TextBox : Label
    {
        /// <summary>
        /// 密码圆点
        /// </summary>
        public static char Passwd = '*';
        /// <summary>
        /// 多行
        /// </summary>
        public bool Multiline;
        /// <summary>
        /// 密码模式
        /// </summary>
        public bool IsPassword;
        /// <summary>
        /// 文本
        /// </summary>
        new public string Text = string.Empty;
        /// <summary>
        /// 前景色
        /// </summary>
        new public Color ForeColor;
        /// <summary>
        /// 最大长度
        /// </summary>
        public ushort MaxLength = 15;
        /// <summary>
        /// 空的文本框给的提示
        /// </summary>
        new public string EmptyText { get { return base.Text; } set { base.Text = value; } }
        /// <summary>
        /// 空的文本框给的提示的颜色
        /// </summary>
        public static Color EmptyTextColor = new Color(0, 0, 0, 0.4f);
        /// <summary>
        /// 构造
        /// </summary>
        public TextBox()
        {
            TextAnchor = TextAnchor.MiddleLeft;
            ForeColor = Global.ForeColor;
            // The height follows the font size. For example, a GUIFontSize of 20 gives a height of
            // 23.
            Rect.height = GUIFontSize * 1.15f;
        }

        /// <summary>
        /// gui绘制
        /// </summary>
        public void OnGUI()
        {
            // These settings are written to the shared GUI.skin styles, so they also affect later
            // text fields that do not set the same values themselves.
            if (Multiline)//判断类型
            {
                //多行
                GUI.skin.textArea.alignment = TextAnchor;
                GUI.skin.textArea.wordWrap = WordWarp;
                GUI.skin.textArea.richText = RichText;
                GUI.skin.textArea.fontSize = GUIFontSize;
                GUI.skin.textArea.normal.textColor = ForeColor;//设置颜色
                // MaxLength limits how much the GUI call accepts. Assigning the returned string to
                // Text is what keeps the user's edits.
                Text = GUI.TextArea(Rect, Text, MaxLength);
            }
            else
            {
                //单行
                GUI.skin.textField.normal.textColor = ForeColor;//设置颜色
                GUI.skin.textField.alignment = TextAnchor;
                GUI.skin.textField.wordWrap = WordWarp;
                GUI.skin.textField.fontSize = GUIFontSize;
                if (IsPassword)//密码？
                {
                    // Passwd is static and shared by all text boxes; each typed character is shown
                    // as that mask.
                    Text = GUI.PasswordField(Rect, Text, Passwd, MaxLength);
                }
                else {
                    Text = GUI.TextField(Rect, Text, MaxLength);
                }
            }
        }

        /// <summary>
        /// 绘制
        /// </summary>
        public override void Repaint()
        {
            if (Text.Length < 1)
            {
                // base.ForeColor colours the Label's EmptyText. When Text is not empty, it is set
                // to transparent so the hint no longer shows under the typed text.
                base.ForeColor = EmptyTextColor;
            }
            else {
                base.ForeColor = Color.clear;
            }
            base.Repaint();
            // OnGUI runs after base.Repaint, so the input field is drawn over the label's hint.
            OnGUI();
        }
    }
}
