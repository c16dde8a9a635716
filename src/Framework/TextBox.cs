/*
 * An editable text field drawn with Unity's immediate-mode GUI on top of a Label that shows a
 * placeholder. Repaint tints the inherited label text (EmptyText) while the box is empty and hides
 * it otherwise. It then calls OnGUI, which draws the field and stores the edited string in Text.
 */
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// 输入框
    /// </summary>
    class TextBox : Label
    {
        /// <summary>
        /// 多行？
        /// </summary>
        public bool Multiline;
        /// <summary>
        /// 密码模式？
        /// </summary>
        public bool IsPassword;

        /// <summary>
        /// 密码字符
        /// </summary>
        public static char Passwd = '*';
        public static Color EmptyTextColor = new Color(0, 0, 0, 0.4f);

        /// <summary>
        /// GUI.TextField and GUI.TextArea cap the string at this many characters.
        /// </summary>
        public ushort MaxLength = 15;
        /// <summary>
        /// Hides the inherited Text, which holds the placeholder and is reached through EmptyText.
        /// </summary>
        public string Text = string.Empty;
        public Color ForeColor;

        public TextBox()
            : base()
        {
            TextAnchor = TextAnchor.MiddleLeft;
            ForeColor = Global.ForeColor;
            Rect.height = GUIFontSize * 1.15f;
        }

        public string EmptyText
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        /// <summary>
        /// Writes into the shared GUI.skin styles before each draw, because every field drawn
        /// through that skin reads them.
        /// </summary>
        public void OnGUI()
        {
            if (Multiline)
            {
                GUI.skin.textArea.alignment = TextAnchor;
                GUI.skin.textArea.wordWrap = WordWarp;
                GUI.skin.textArea.richText = RichText;
                GUI.skin.textArea.fontSize = GUIFontSize;
                GUI.skin.textArea.normal.textColor = ForeColor;
                // The returned string replaces Text, which keeps the typed input from frame to
                // frame.
                Text = GUI.TextArea(Rect, Text, MaxLength);
            }
            else
            {
                GUI.skin.textField.normal.textColor = ForeColor;
                GUI.skin.textField.alignment = TextAnchor;
                GUI.skin.textField.wordWrap = WordWarp;
                GUI.skin.textField.fontSize = GUIFontSize;
                if (IsPassword)
                {
                    Text = GUI.PasswordField(Rect, Text, Passwd, MaxLength);
                }
                else
                {
                    Text = GUI.TextField(Rect, Text, MaxLength);
                }
            }
        }

        public override void Repaint()
        {
            // The placeholder shows only while Text is empty. Otherwise the inherited colour is
            // set to Color.clear.
            if (Text.Length < 1)
            {
                base.ForeColor = EmptyTextColor;
            }
            else
            {
                base.ForeColor = Color.clear;
            }
            base.Repaint();
            OnGUI();
        }
    }
}
