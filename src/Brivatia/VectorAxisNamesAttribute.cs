using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Custom attribute for giving the axes of a vector field their own labels in the inspector.
    /// When only two names are given the z axis has no label.
    /// 
    /// usage: [VectorAxisNames("X", "Y", "Z")] public Vector3 _myPosVar;
    /// </summary>
    public class VectorAxisNamesAttribute : PropertyAttribute
    {
        public VectorAxisNamesAttribute(string _xAxisName, string _yAxisName, string _zAxisName)
        {
            this.xAxisName = new GUIContent(_xAxisName);
            this.yAxisName = new GUIContent(_yAxisName);
            this.zAxisName = new GUIContent(_zAxisName);
        }
        /// <summary>
        /// Two-name form for two-axis use; zAxisName is left null, so readers must check it before
        /// drawing.
        /// </summary>
        public VectorAxisNamesAttribute(string _xAxisName, string _yAxisName)
        {
            this.xAxisName = new GUIContent(_xAxisName);
            this.yAxisName = new GUIContent(_yAxisName);
            this.zAxisName = null;
        }

        public GUIContent xAxisName { get; private set; }
        public GUIContent yAxisName { get; private set; }
        public GUIContent zAxisName { get; private set; }
    }
}
