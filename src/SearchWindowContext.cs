using UnityEngine;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Passed into the SearchWindowProvider when the tree is being created.
    /// </summary>
    [System.Serializable]
    public struct SearchWindowContext
    {
        /// <summary>
        /// The position the search window opens from.
        /// </summary>
        public Vector2 MousePosition;
        /// <summary>
        /// Width and height default to 0 when not supplied.
        /// </summary>
        public float RequestedWidth;
        public float RequestedHeight;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="mousePosition">MousePosition of the cursor.</param>
        /// <param name="requestedWidth">Width of the search window container.</param>
        /// <param name="requestedHeight">Height of the search window container.</param>
        public SearchWindowContext(Vector2 mousePosition, float requestedWidth = 0f, float requestedHeight = 0f)
        {
            MousePosition = mousePosition;

            RequestedWidth = requestedWidth;
            RequestedHeight = requestedHeight;
        }
    }
}
