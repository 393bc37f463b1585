using System;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Delegates that are called when reordering the list. Some fields are optional and their delegates will return defaultValue if they are not defined.
    /// </summary>
    public readonly struct ReorderableListReorderCallbacks
    {
        /// <summary>
        /// Every delegate may be null; the Invoke methods fall back to doing nothing or to a
        /// default value.
        /// </summary>
        private readonly Action<int> OnMouseDown;
        private readonly Action<float, int, int> OnMouseMove;
        private readonly Action<int, int> OnMouseUp;
        /// <summary>
        /// Takes an element index and returns how many following items move with it; 0 means the
        /// element moves alone.
        /// </summary>
        private readonly Func<int, int> GetGroupCount;
        /// <summary>
        /// Takes fromIndex and toIndex and returns whether that move is allowed.
        /// </summary>
        private readonly Func<int, int, bool> CanReorder;

        /// <summary>
        /// Initializes the struct.
        /// </summary>
        /// <param name="onMouseDown">Optional: Invoked when the mouse is pressed. Passes the elementIndex.</param>
        /// <param name="onMouseMove">Optional: Invoked when the mouse is moved. Passes the mouse movement offset, fromIndex, toIndex.</param>
        /// <param name="onMouseUp">Invoked when the mouse is released while moving an item. Passes fromIndex, toIndex.</param>
        /// <param name="canReorder">Optional: Invoked to check if an element can be reordered. Passes fromIndex and toIndex. Defaults to false.</param>
        /// <param name="getGroupCount">Optional: Invoked to get the amount of successive items after an element that will be moved as a group. 0 means none. Defaults to 0.</param>
        public ReorderableListReorderCallbacks(Action<int> onMouseDown = null, Action<float, int, int> onMouseMove = null, Action<int, int> onMouseUp = null,  Func<int, int, bool> canReorder = null, Func<int, int> getGroupCount = null) {
            OnMouseDown = onMouseDown;
            OnMouseMove = onMouseMove;
            OnMouseUp = onMouseUp;
            CanReorder = canReorder;
            GetGroupCount = getGroupCount;
        }

        /// <summary>
        /// Invokes the onMouseDown.
        /// </summary>
        /// <param name="elementIndex">Index of the element being reordered.</param>
        public void InvokeOnMouseDown(int elementIndex) { 
            OnMouseDown?.Invoke(elementIndex);
        }

        /// <summary>
        /// Invokes the onMouseMove.
        /// </summary>
        /// <param name="mouseDelta">The orientationMouseDelta.</param>
        /// <param name="elementIndex">Index of the element being reordered.</param>
        /// <param name="hoverIndex">Index of the element being hovered.</param>
        public void InvokeOnMouseMove(float mouseDelta, int elementIndex, int hoverIndex) { 
            OnMouseMove?.Invoke(mouseDelta, elementIndex, hoverIndex);
        }

        /// <summary>
        /// Invokes the onMouseUp
        /// </summary>
        /// <param name="elementIndex">Index of the element being reordered.</param>
        /// <param name="hoverIndex">Index of the element being hovered.</param>
        public void InvokeOnMouseUp(int elementIndex, int hoverIndex) { 
            OnMouseUp?.Invoke(elementIndex, hoverIndex);
        }

        /// <summary>
        /// Invokes the canReorder and returns the value. Will return defaultValue if the func is null.
        /// </summary>
        /// <param name="fromIndex">The index of the element orginally.</param>
        /// <param name="toIndex">The intended index of the element.</param>
        /// <param name="defaultValue">Default value to return if the function isn't defined.</param>
        /// <returns>The value returned from the func. DefaultValue if the func is null.</returns>
        public bool InvokeCanReorder(int fromIndex, int toIndex, bool defaultValue = false) => CanReorder?.Invoke(fromIndex, toIndex) ?? defaultValue;

        /// <summary>
        /// Invokes the getGroupCount and returns the value. Will return defaultValue if the func is null.
        /// </summary>
        /// <param name="elementIndex">The element being checked.</param>
        /// <param name="defaultValue">Default value to return if the function isn't defined.</param>
        /// <returns>The value returned from the func. DefaultValue if the func is null.</returns>
        public int InvokeGetGroupCount(int elementIndex, int defaultValue = 0) => GetGroupCount?.Invoke(elementIndex) ?? defaultValue;
    }
}
