using UnityEngine;

public class VideoCopyTexture : MonoBehaviour
{
    /// <summary>
    /// 课程演练界面
    /// 这段代码是：template播放展示的视频内容
    /// </summary>

	public MediaPlayerCtrl m_srcVideo;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		if (m_srcVideo !=null) {
			// The texture is only taken while paused or playing, and it is compared first so the
			// same texture is not reassigned every frame.
			if ((m_srcVideo.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED) ||(m_srcVideo.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)) {
				if (m_srcVideo.GetVideoTexture() != null) {
					if(this.transform.GetComponent<MeshRenderer>().material.mainTexture !=m_srcVideo.GetVideoTexture())
						this.transform.GetComponent<MeshRenderer>().material.mainTexture = m_srcVideo.GetVideoTexture();
				}
			}
		}
	}
}
