namespace Opsive.Shared.Editor.UIElements.Controls
{
    using Opsive.Shared.Editor.UIElements;
    using UnityEngine;
    using UnityEngine.UIElements;

    /// <summary>
    /// A visual element that has an indented label and control.
    /// </summary>
    public class LabelControl : VisualElement
    {
        /// <summary>
        /// Determines how the the label element should change the width of the label and control when the Inspector width is reduced.
        /// </summary>
        public enum WidthAdjustment
        {
            UnityDefault, // Uses the same convention that Unity uses to set the label width.
            FlexibleMargin, // Add some extra margin to allow the label and control to shrink.
            None // Don't adjust the label or control width.
        }

        /// <summary>
        /// Upper bound for the fallback label width when no Inspector element is found: 40% of the
        /// parent width, capped at 150. A 300-wide parent gives min(120, 150) = 120.
        /// </summary>
        private const float c_LabelElementWidthPercent = 0.4f;
        private const float c_MaxLabelElementWidth = 150f;
        /// <summary>
        /// Fraction of the container width given to the label in UnityDefault mode, before padding
        /// and offset are subtracted.
        /// </summary>
        private const float c_LabelWidthRatio = 0.45f; // Based on Unity 2019.4.
        private const float c_LabelExtraPadding = 37f; // Based on Unity 2019.4.
        /// <summary>
        /// Floor for the label width at the left edge of the Inspector; it shrinks by the row's
        /// indentation so nested rows keep their inputs aligned.
        /// </summary>
        private const float c_LabelBaseMinWidth = 123f; // Based on Unity 2019.4.
        private const float c_LabelExtraContextWidth = 1; // Based on Unity 2019.4.

        public Label Label => m_Label;
        public VisualElement Control => m_Control;

        protected Label m_Label;
        protected VisualElement m_Control;
        protected WidthAdjustment m_WidthAdjustment;
        private VisualElement m_CachedContextWidthElement;
        private VisualElement m_CachedInspectorElement;

        /// <summary>
        /// Construct the label control.
        /// </summary>
        /// <param name="label">The label to display.</param>
        /// <param name="tooltip">The tooltip to display.</param>
        /// <param name="control">The control to pair with the label.</param>
        public LabelControl(string label, string tooltip, VisualElement control) : this (label, tooltip, control, WidthAdjustment.UnityDefault)
        {}

        /// <summary>
        /// Construct the label control.
        /// </summary>
        /// <param name="label">The label to display.</param>
        /// <param name="tooltip">The tooltip to display.</param>
        /// <param name="control">The control to pair with the label.</param>
        /// <param name="widthAdjustment">Determines how the the label element should change the width of the label and control when the Inspector width is reduced.</param>
        public LabelControl(string label, string tooltip, VisualElement control, WidthAdjustment widthAdjustment)
        {
            m_Control = control;

            // A foldout carries its own caption, so the label text and tooltip go onto the foldout
            // and no separate Label is created; m_Label stays null in this branch.
            if (control is Foldout foldout) {
                foldout.text = label;
                foldout.tooltip = tooltip;
                control.style.flexGrow = 1f;
                Add(control);
            } else {
                // The width mode is stored only for non-foldout rows, so a foldout row always
                // keeps the default UnityDefault value but never registers the geometry callback.
                m_WidthAdjustment = widthAdjustment;
                AddToClassList("horizontal-layout");
                AddToClassList("unity-base-field");
                AddToClassList("unity-base-text-field");
    
                // Becomes the Inspector label.
                m_Label = new Label();
                m_Label.text = label;
                m_Label.tooltip = tooltip;
                m_Label.AddToClassList("unity-text-element");
                m_Label.AddToClassList("unity-label");
                m_Label.AddToClassList("unity-base-field__label");
                m_Label.AddToClassList("unity-base-text-field__label");
                Add(m_Label);
    
                if (control != null) {
                    control.AddToClassList("unity-base-field__input");
                    // The control takes the input style of a Unity field and drops its own
                    // base-field style, so it is not laid out as a second complete field inside
                    // this row.
                    control.RemoveFromClassList("unity-base-field");
                    control.style.marginRight = 0f;
                    Add(control);
                }
    
                AddToClassList("flex-grow");
    
                if (m_WidthAdjustment != WidthAdjustment.None) {
                    style.flexShrink = 1f;
                    m_Label.style.flexGrow = 0f;
                    m_Label.style.overflow = Overflow.Hidden;
                    // The geometry callback exists only while attached to a panel, so a detached
                    // row holds no layout handler and re-attaching registers it again.
                    RegisterCallback<AttachToPanelEvent>((evt) => {
                        RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
                    });
                    RegisterCallback<DetachFromPanelEvent>((evt) => {
                        UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
                    });
                }
            }
        }

        /// <summary>
        /// Adjust the label width after the the parent has been resized.
        /// </summary>
        /// <param name="evt">The geomoetry change event.</param>
        private void OnGeometryChanged(GeometryChangedEvent evt)
        {
            // Runs on every geometry change, so the parent search below is skipped once both
            // elements are cached; the cache is never cleared, even if the row is moved.
            if (m_WidthAdjustment == WidthAdjustment.UnityDefault) {
                // The desired label width is calculated based on the location of the inspector element.
                if (m_CachedContextWidthElement == null || m_CachedInspectorElement == null) {
                    // Walks up until the main container is found. The Inspector element and
                    // settings panel are recorded on the way, and a nearer match is replaced by a
                    // farther one.
                    var parent = this.parent;
                    while (parent != null) {
                        if (parent.ClassListContains("unity-inspector-element")) {
                            m_CachedInspectorElement = parent;
                        } else if (parent.ClassListContains("settings-panel")) {
                            m_CachedInspectorElement = parent;
                        } else if (parent.ClassListContains("unity-inspector-main-container")) {
                            // unity-inspector-main-container is required to get the correct width of the inspector element because the shared component editor has
                            // additional fields in the header.
                            m_CachedContextWidthElement = parent;
                            break;
                        }
                        parent = parent.parent;
                    }

                    if (m_CachedInspectorElement == null) {
                        // The PropertyField control might be contained within a vertical-layout. Find the level that is not inside of the vertican-layout.
                        parent = this.parent;
                        // Skips vertical-layout wrappers so the width comes from the first real
                        // container. If the walk runs off the top, it falls back to the direct
                        // parent.
                        while (parent.name == "vertical-layout") {
                            parent = parent.parent;
                            if (parent == null) {
                                parent = this.parent;
                                break;
                            }
                        }
                        // If you can't find the unity-inspector-element class then the shared settings editors have been loaded into an IMGUI and the
                        // label width needs to be calculated based on the width of the window. 
                        m_Label.style.minWidth = m_Label.style.width = Mathf.Min(parent.layout.width * c_LabelElementWidthPercent,
                                                                                          c_MaxLabelElementWidth + Mathf.Min(m_Label.resolvedStyle.marginRight, 0));
                                                                                          // MarginRight shouldn't have any effect on the label size. Add part of the extra margin as extra label width when required.
                        // Reset the extra margin.
                        m_Label.style.marginRight = Mathf.Max(m_Label.resolvedStyle.marginRight, 0);
                        // Returns without caching, so this fallback search runs again on every
                        // geometry change.
                        return;
                    }
                }

                // The width should change based on where the control is positioned relative to the Inspector parent.
                float extraPadding = c_LabelExtraPadding;
                // Horizontal offset of this row inside the Inspector content area; deeper nesting
                // gives a larger offset and so a narrower label.
                var relativeX = this.worldBound.x - this.m_CachedInspectorElement.worldBound.x - this.m_CachedInspectorElement.resolvedStyle.paddingLeft;
                extraPadding += relativeX;

                extraPadding += this.resolvedStyle.paddingLeft;
                var minWidth = c_LabelBaseMinWidth - relativeX - this.resolvedStyle.paddingLeft;

                // There can be some additional padding on the Inspector element.
                var containerElement = this.m_CachedContextWidthElement != null ? this.m_CachedContextWidthElement : this.m_CachedInspectorElement;
                m_Label.style.minWidth = Mathf.Max(minWidth, 0);
                // For example, a container width of 400 gives (400 + 1) * 0.45 = 180.45. With a
                // zero offset and zero padding, 37 is subtracted, giving about 143.45.
                var desiredLabelWidth = (containerElement.resolvedStyle.width + c_LabelExtraContextWidth) * c_LabelWidthRatio - extraPadding;
                // The width is written only when it actually changes, because writing it triggers
                // another geometry change and could otherwise loop.
                if (Mathf.Abs(m_Label.resolvedStyle.width - desiredLabelWidth) > 0.001f) { // Fuzzy 0.
                    m_Label.style.width = Mathf.Max(0, desiredLabelWidth);
                }
            } else if (m_WidthAdjustment == WidthAdjustment.FlexibleMargin) {
                // If the control no longer wants to have a right margin then enable the margin again.
                m_Label.style.marginRight = Mathf.Max(m_Label.resolvedStyle.marginRight, 0);
            }
        }
    }
}
