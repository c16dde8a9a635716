using UnityEngine;

public class SphereMirror : MonoBehaviour {

    /// <summary>
    ///这段代码是为了将template中的视频在surround ui 里面正确显示
    /// </summary>

	// Use this for initialization
	void Start () {
        //调换uv
        Vector2[] uvs = transform.GetComponent<MeshFilter>().mesh.uv;
        // Flips u once so the template video shows unmirrored, e.g. 0.25 becomes 0.75; running it
        // twice would undo it.
        for (int i = 0; i < uvs.Length; i++)
        {
            uvs[i] = new Vector2(1 - uvs[i].x, uvs[i].y);
        }
        transform.GetComponent<MeshFilter>().mesh.uv = uvs;
	}
	
	// Update is called once per frame
	void Update () {
	    
	}
}
