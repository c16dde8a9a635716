/*
 * A Unity component. Start stores the instance and sets up GDI and SelvaZo.Conf, and OnGUI passes
 * each GUI event to GDI.OnGUI.
 */
using FrameworkTv;
using UnityEngine;

public class Main : MonoBehaviour
{
    public static Main Instance;

    /// <summary>
    /// 挂载组件
    /// </summary>
    void Start()
    {
        Instance = this;
        GDI.Init(60, 1920F, false);
        SelvaZo.Conf.Init();
        new SelvaZo.Conf();
    }

    public MediaPlayerCtrl MPC;

    void OnApplicationFocus(bool isFocus)
    {
    }

    void OnApplicationPause(bool paused)
    {
    }

    void OnGUI()
    {
        GDI.OnGUI();
    }
}
