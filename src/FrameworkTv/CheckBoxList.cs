/*
 * A panel of check boxes that acts as a radio group unless MultSelect is set: clicking any box
 * unchecks every child and then checks the clicked one.
 */
using Framework;
using UnityEngine;

namespace FrameworkTv
{
    /// <summary>
    /// 使用滚动条的复选框列表类，不能嵌套，不能在构造函数内引用滚动条
    /// </summary>
    class CheckBoxList : Panel
    {
        bool MultSelect;

        public CheckBoxList(bool MultSelect)
            : base()
        {
            this.MultSelect = MultSelect;
        }

        /// <summary>
        /// Hides Panel.AddChild, so it only runs when called through a CheckBoxList reference. The
        /// handler is added after the box's own toggle, so the clicked box ends up checked whatever
        /// its previous state.
        /// </summary>
        public new void AddChild(CheckBox CheckBox)
        {
            base.AddChild(CheckBox);
            if (MultSelect)
            {
            }
            else
            {
                CheckBox.OnClick += () =>
                {
                    // Assumes every child is a CheckBox.
                    for (byte i = 0; i < Controls.Count; i++)
                    {
                        (Controls[i] as CheckBox).Checked = false;
                    }
                    CheckBox.Checked = true;
                };
            }
        }

        public void AddChild(CheckBox[] CheckBoxs)
        {
            for (byte i = 0; i < CheckBoxs.Length; i++)
            {
                base.AddChild(CheckBoxs[i]);
                if (MultSelect)
                {
                    continue;
                }
                // Copies the counter so each closure checks its own box, because a for loop shares
                // one variable across iterations.
                byte I = i;
                // Unlike the single-box overload, this replaces the box's toggle handler instead
                // of adding to it.
                CheckBoxs[i].OnClick = () =>
                {
                    for (byte j = 0; j < Controls.Count; j++)
                    {
                        (Controls[j] as CheckBox).Checked = false;
                    }
                    CheckBoxs[I].Checked = true;
                };
            }
        }
    }
}
