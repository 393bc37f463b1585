namespace Opsive.Shared.Editor.UIElements.Controls
{
    /// <summary>
    /// The base class for attribute controls.
    /// </summary>
    public abstract class ControlBase
    {
        /// <summary>
        /// Tells the inspector whether to draw a label alongside the control.
        /// </summary>
        public abstract bool UseLabel { get; }

        protected ControlBase() { }
    }
}
