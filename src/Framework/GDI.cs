using UnityEngine;
using System;
using System.Collections.Generic;

namespace Framework
{
    class GDI
    {
        public static float width = Screen.width;
        public static float height = Screen.height;
        public static bool UseSystemScale = false;
        public static float GUIWidth;
        public static float GUIWidthScale;
        public static float GUIHeight;
        public static List<Window> Windows = new List<Window>();
        public static List<System.Action> MainThreadActions = new List<Action>();
        public static Control TouchControl;
        public static bool OnlyESC;
        public static System.Action Action4BeforeQuit;
        public static System.Action OnClick;

        public static void Init(int FrameRate, float Width, bool UseSystemScale)
        {
            Application.targetFrameRate = FrameRate;
            GUIWidth = Width;
            GUIWidthScale = width / GUIWidth;
            GUIHeight = height / GUIWidthScale;
            GDI.UseSystemScale = UseSystemScale;

            for (Byte i = 0; i < Events.TouchList.Length; i++)
            {
                Events.TouchList[i] = new Events.TouchItem();
            }
        }

        public static void ClearMemory()
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        public static System.Action Action;
        public static void OnGUI()
        {
            if(Event.current.type == EventType.Repaint)
            {
                Events.Update();
                if (Windows[0].Close)
                {
                    if (Windows.Count > 1)
                    {
                        if (Windows[0].Rect.x < width - 0.4f)
                        {
                            Windows[0].Rect.x = width - (width - Windows[0].Rect.x) * 0.83f + 1f;
                            Windows[1].Repaint();
                        }
                        else
                        {
                            Windows.RemoveAt(0);
                            ClearMemory();
                        }
                    }
                }
                else if (Windows[0].Rect.x != 0)
                {
                    if (Windows[0].Rect.x > 0.4f)
                    {
                        if (Windows[0].Enter)
                        {
                            Windows[0].Rect.x = Windows[0].Rect.x * 0.83f - 1f;
                        }
                    }
                    else
                    {
                        for (Byte i = 1; i < Windows.Count; i++)
                        {
                            if (Windows[i].Close)
                            {
                                Windows.RemoveAt(i);
                                ClearMemory();
                                i--;
                            }
                        }
                        Windows[0].Rect.x = 0;
                        Windows[0].Enter = false;
                    }
                    if (Windows.Count > 1)
                    {
                        Windows[1].Repaint();
                    }
                }
                Windows[0].Repaint();
                while (MainThreadActions.Count > 0)
                {
                    Action = MainThreadActions[0];
                    MainThreadActions.RemoveAt(0);
                    Action();
                }
                if (MessageBox.MessageBoxs.Count > 0)
                {
                    OnClick = null;
                    MessageBox.MessageBoxs[0].Repaint();
                }
                if (OnClick != null)
                {
                    Action = OnClick;
                    OnClick = null;
                    Action();
                }
                TouchControl = null;

                if (OnlyESC)
                {
                    OnlyESC = false;
                    if (Windows.Count > 1)
                    {
                        if (!Windows[0].Enter)
                        {
                            Windows[0].Close = true;
                        }
                    }
                    else
                    {
                        MessageBox MB = new MessageBox(true);
                        MB.Content.Text = "是否要退出应用？";
                        MB.ButtonOK.Text = "退出";
                        MB.ButtonOK.OnClick = () =>
                        {
                            if (GDI.Action4BeforeQuit != null)
                            {
                                GDI.Action4BeforeQuit();
                            }
                            #if UNITY_ANDROID
                                UnityEngine.AndroidJavaObject jo = new UnityEngine.AndroidJavaObject("java.lang.System");
                                jo.CallStatic("exit", 0);
                            #else
                                UnityEngine.Application.Quit();
                            #endif
                            MB.Close();
                        };
                    }
                }
            }
            else
            {
                Windows[0].OnGUI();
                if(Event.current.isKey && Event.current.type == EventType.KeyUp)
                {
                    switch (Event.current.keyCode)
                    {
                        case KeyCode.Escape:
                            OnlyESC = true;
                            break;
                    }
                }
            }
        }
    }
}
