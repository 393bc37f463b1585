/*
 * A TextField that turns IME composition on while it has focus and returns it to automatic when
 * focus leaves, so input-method text can be composed while editing.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// A custom UnicodeTextField.
    /// </summary>
    public class UnicodeTextField : TextField
    {
        public UnicodeTextField() : base()
        {
            RegisterCallback<FocusInEvent>((evt) => {
                // Input.imeCompositionMode is a global setting, so it stays on until the focus-out
                // handler resets it.
                Input.imeCompositionMode = IMECompositionMode.On;
            }, TrickleDown.NoTrickleDown);
            RegisterCallback<FocusOutEvent>((evt) => {
                Input.imeCompositionMode = IMECompositionMode.Auto;
            }, TrickleDown.NoTrickleDown);
        }

        /// <summary>
        /// This registers the same focus handlers as the parameterless constructor, so change both
        /// together.
        /// </summary>
        public UnicodeTextField(string name) : base(name) 
        {
            RegisterCallback<FocusInEvent>((evt) => {
                Input.imeCompositionMode = IMECompositionMode.On;
            }, TrickleDown.NoTrickleDown);
            RegisterCallback<FocusOutEvent>((evt) => {
                Input.imeCompositionMode = IMECompositionMode.Auto;
            }, TrickleDown.NoTrickleDown);
        }
    }
}
