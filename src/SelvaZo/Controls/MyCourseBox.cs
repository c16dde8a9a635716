/*
 * Thin CourseBox subclass that passes its JSON data and index to the base constructor.
 */
using LitJson;
using UnityEngine;

namespace SelvaZo.Controls
{
    class MyCourseBox : CourseBox
    {
        public MyCourseBox(JsonData jsondata, int JsonIndex) : base(jsondata, JsonIndex)
        {
        }

    }

}
