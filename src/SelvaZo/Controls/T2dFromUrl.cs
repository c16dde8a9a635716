/*
 * Holds a texture and a URL string side by side, both set by the constructor.
 */
using UnityEngine;

namespace SelvaZo.Controls
{
    class T2dFromUrl
    {
        public Texture2D Image;
        public string url;
        public T2dFromUrl(Texture2D texture2d, string url)
        {
            Image = texture2d;
            this.url = url;
        }
    }
}
