// Stand-in for the video player plug-in: no decoding. Load prints the address it was given and
// plays at once with a blank texture; the host calls OnEnd when a video ends.
using System;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

    MEDIAPLAYER_STATE State = MEDIAPLAYER_STATE.NOT_READY;

    public Texture2D m_VideoTexture;

    /// <summary>Called when the playing video ends.</summary>
    public Action OnEnd;

    public void Load(string strFileName)
    {
        Console.WriteLine("MediaPlayerCtrl.Load: " + strFileName);
        if (m_VideoTexture == null) { m_VideoTexture = new Texture2D(16, 9); } else { m_VideoTexture.Resize(16, 9); }
        State = MEDIAPLAYER_STATE.PLAYING;
    }

    public void UnLoad()
    {
        Console.WriteLine("MediaPlayerCtrl.UnLoad");
        State = MEDIAPLAYER_STATE.NOT_READY;
    }

    public MEDIAPLAYER_STATE GetCurrentState() { return State; }

    public Texture2D GetVideoTexture() { return m_VideoTexture; }
}
