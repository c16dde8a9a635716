/*
 * Pairs a texture with the rectangle it is drawn into.
 */
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// 贴图及其绘制区域
    /// </summary>
    class T2dAndRect
    {
        public Texture2D Texture2D;
        public Rect Rect;
    }
}
