// Stand-in for Unity's UI Toolkit: text elements, buttons, value fields, foldout, scroll view, list view and IMGUI container.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement element)) { return false; }
            element.RegisterCallback(callback);
            return true;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement element)) { return false; }
            element.UnregisterCallback(callback);
            return true;
        }
    }

    public class TextElement : BindableElement
    {
        public virtual string text { get; set; } = string.Empty;
        public bool enableRichText { get; set; } = true;
    }

    public class Label : TextElement
    {
        public Label() : this(string.Empty) { }
        public Label(string text) { this.text = text; AddToClassList("unity-label"); }
    }

    public class Button : TextElement
    {
        public static readonly string ussClassName = "unity-button";
        private Clickable m_Clickable;

        public Clickable clickable
        {
            get => m_Clickable;
            set { this.RemoveManipulator(m_Clickable); m_Clickable = value; this.AddManipulator(m_Clickable); }
        }

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            AddToClassList(ussClassName);
            clickable = new Clickable(clickEvent);
        }
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
    }

    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>
    {
        public static readonly string ussClassName = "unity-base-field";
        public static readonly string labelUssClassName = "unity-base-field__label";
        private TValueType m_Value;

        public Label labelElement { get; private set; }
        public bool isDelayed { get; set; }

        protected BaseField(string label)
        {
            AddToClassList(ussClassName);
            this.label = label;
        }

        public string label
        {
            get => labelElement?.text;
            set {
                if (string.IsNullOrEmpty(value)) {
                    labelElement?.RemoveFromHierarchy();
                    labelElement = null;
                    return;
                }
                if (labelElement == null) {
                    labelElement = new Label();
                    labelElement.AddToClassList(labelUssClassName);
                    HierarchyInsert(0, labelElement);
                }
                labelElement.text = value;
            }
        }

        /// <summary>Sets the value; a different value sends a ChangeEvent with the previous and the new value.</summary>
        public virtual TValueType value
        {
            get => m_Value;
            set {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value)) { return; }
                var previous = m_Value;
                SetValueWithoutNotify(value);
                SendEvent(ChangeEvent<TValueType>.GetPooled(previous, m_Value));
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) { m_Value = newValue; }
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle() : this(null) { }

        public Toggle(string label) : base(label)
        {
            AddToClassList("unity-toggle");
            var checkmark = new VisualElement { name = "unity-checkmark" };
            checkmark.AddToClassList("unity-toggle__checkmark");
            HierarchyAdd(checkmark);
            this.AddManipulator(new Clickable(() => value = !value));
        }
    }

    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        /// <summary>The element that holds the typed text.</summary>
        public class TextInputBase : VisualElement { }

        protected TextInputBaseField(string label) : base(label)
        {
            HierarchyAdd(new TextInputBase { name = "unity-text-input" });
        }

        public int maxLength { get; set; } = -1;
        public bool multiline { get; set; }
        public int cursorIndex { get; set; }
        public virtual string text => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
    }

    public class TextField : TextInputBaseField<string>
    {
        public TextField() : this(null) { }

        public TextField(string label) : base(label)
        {
            AddToClassList("unity-text-field");
            SetValueWithoutNotify(string.Empty);
        }

        public override void SetValueWithoutNotify(string newValue)
        {
            base.SetValueWithoutNotify(newValue ?? string.Empty);
            cursorIndex = value.Length;
        }
    }

    public class IntegerField : TextInputBaseField<int>
    {
        public IntegerField() : this(null) { }
        public IntegerField(int maxLength) : this(null, maxLength) { }
        public IntegerField(string label, int maxLength = 1000) : base(label) { this.maxLength = maxLength; }
    }

    public class LongField : TextInputBaseField<long>
    {
        public LongField() : this(null) { }
        public LongField(string label, int maxLength = 1000) : base(label) { this.maxLength = maxLength; }
    }

    public class FloatField : TextInputBaseField<float>
    {
        public FloatField() : this(null) { }
        public FloatField(string label, int maxLength = 1000) : base(label) { this.maxLength = maxLength; }
    }

    public class Vector2Field : BaseField<Vector2> { public Vector2Field() : this(null) { } public Vector2Field(string label) : base(label) { } }
    public class Vector3Field : BaseField<Vector3> { public Vector3Field() : this(null) { } public Vector3Field(string label) : base(label) { } }
    public class Vector4Field : BaseField<Vector4> { public Vector4Field() : this(null) { } public Vector4Field(string label) : base(label) { } }
    public class Vector2IntField : BaseField<Vector2Int> { public Vector2IntField() : this(null) { } public Vector2IntField(string label) : base(label) { } }
    public class Vector3IntField : BaseField<Vector3Int> { public Vector3IntField() : this(null) { } public Vector3IntField(string label) : base(label) { } }
    public class RectField : BaseField<Rect> { public RectField() : this(null) { } public RectField(string label) : base(label) { } }
    public class RectIntField : BaseField<RectInt> { public RectIntField() : this(null) { } public RectIntField(string label) : base(label) { } }
    public class BoundsField : BaseField<Bounds> { public BoundsField() : this(null) { } public BoundsField(string label) : base(label) { } }
    public class BoundsIntField : BaseField<BoundsInt> { public BoundsIntField() : this(null) { } public BoundsIntField(string label) : base(label) { } }

    public class EnumField : BaseField<Enum>
    {
        public EnumField() : this((string)null) { }
        public EnumField(string label) : base(label) { }
        public EnumField(Enum defaultValue) : this((string)null) { Init(defaultValue); }
        public void Init(Enum defaultValue) { SetValueWithoutNotify(defaultValue); }
        public string text => value?.ToString() ?? string.Empty;
    }

    public abstract class BasePopupField<TValueType, TValueChoice> : BaseField<TValueType>
    {
        internal List<TValueChoice> m_Choices;

        protected BasePopupField(string label) : base(label) { }

        public virtual List<TValueChoice> choices { get => m_Choices; set => m_Choices = value; }
        public string text => Convert.ToString(value);
    }

    public class PopupField<T> : BasePopupField<T, T>
    {
        public PopupField(List<T> choices, T defaultValue, Func<T, string> formatSelectedValueCallback = null, Func<T, string> formatListItemCallback = null)
            : this(null, choices, defaultValue, formatSelectedValueCallback, formatListItemCallback) { }

        public PopupField(string label, List<T> choices, T defaultValue, Func<T, string> formatSelectedValueCallback = null, Func<T, string> formatListItemCallback = null) : base(label)
        {
            m_Choices = choices;
            SetValueWithoutNotify(defaultValue);
        }

        public PopupField(List<T> choices, int defaultIndex, Func<T, string> formatSelectedValueCallback = null, Func<T, string> formatListItemCallback = null) : base(null)
        {
            m_Choices = choices;
            SetValueWithoutNotify(choices[defaultIndex]);
        }

        public int index { get => m_Choices == null ? -1 : m_Choices.IndexOf(value); set => this.value = m_Choices[value]; }
    }

    public class Slider : BaseField<float>
    {
        public float lowValue { get; set; }
        public float highValue { get; set; }
        public Slider(float start, float end) : base(null) { lowValue = start; highValue = end; }
        /// <summary>
        /// Clamps only when a value is set, so changing lowValue or highValue afterwards leaves an
        /// out-of-range value in place. Unity's slider re-clamps its value whenever either limit
        /// changes.
        /// </summary>
        public override void SetValueWithoutNotify(float newValue) { base.SetValueWithoutNotify(Mathf.Clamp(newValue, Math.Min(lowValue, highValue), Math.Max(lowValue, highValue))); }
    }

    public class SliderInt : BaseField<int>
    {
        public int lowValue { get; set; }
        public int highValue { get; set; }
        public SliderInt(int start, int end) : base(null) { lowValue = start; highValue = end; }
        public override void SetValueWithoutNotify(int newValue) { base.SetValueWithoutNotify(Mathf.Clamp(newValue, Math.Min(lowValue, highValue), Math.Max(lowValue, highValue))); }
    }

    public class MinMaxSlider : BaseField<Vector2>
    {
        public float lowLimit { get; set; }
        public float highLimit { get; set; }
        public float minValue { get => value.x; set => this.value = new Vector2(value, this.value.y); }
        public float maxValue { get => value.y; set => this.value = new Vector2(this.value.x, value); }

        public MinMaxSlider(float minValue, float maxValue, float minLimit, float maxLimit) : base(null)
        {
            lowLimit = minLimit;
            highLimit = maxLimit;
            // Stores the pair as given. It is not clamped to the limits, and nothing checks that
            // the minimum stays at or below the maximum; Unity's MinMaxSlider applies both.
            SetValueWithoutNotify(new Vector2(minValue, maxValue));
        }
    }

    /// <summary>A toggle that shows or hides its content.</summary>
    public class Foldout : BindableElement, INotifyValueChanged<bool>
    {
        private Toggle m_Toggle;
        private VisualElement m_Container;
        private bool m_Value = true;

        public override VisualElement contentContainer => m_Container;

        public Foldout()
        {
            AddToClassList("unity-foldout");
            m_Toggle = new Toggle { value = true };
            m_Toggle.RegisterValueChangedCallback(evt => {
                value = m_Toggle.value;
                evt.StopPropagation();
            });
            HierarchyAdd(m_Toggle);
            m_Container = new VisualElement { name = "unity-content" };
            HierarchyAdd(m_Container);
        }

        public string text { get => m_Toggle.label; set => m_Toggle.label = value; }

        public bool value
        {
            get => m_Value;
            set {
                if (m_Value == value) { return; }
                var previous = m_Value;
                SetValueWithoutNotify(value);
                SendEvent(ChangeEvent<bool>.GetPooled(previous, value));
            }
        }

        public void SetValueWithoutNotify(bool newValue)
        {
            m_Value = newValue;
            m_Toggle.SetValueWithoutNotify(newValue);
            m_Container.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }

    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }
    public enum ScrollerVisibility { Auto = 0, AlwaysVisible = 1, Hidden = 2 }
    public enum SelectionType { None, Single, Multiple }

    public class Scroller : VisualElement
    {
        private float m_Value;
        public float lowValue { get; set; }
        public float highValue { get; set; }
        public event Action<float> valueChanged;

        /// <summary>Kept between the low and high values; a change raises valueChanged.</summary>
        public float value
        {
            get => m_Value;
            set {
                var clamped = Math.Max(lowValue, Math.Min(value, Math.Max(lowValue, highValue)));
                if (clamped == m_Value) { return; }
                m_Value = clamped;
                valueChanged?.Invoke(m_Value);
            }
        }
    }

    public class ScrollView : VisualElement
    {
        private readonly VisualElement m_ContentContainer;

        public override VisualElement contentContainer => m_ContentContainer;
        public Scroller verticalScroller { get; } = new Scroller();
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
        public ScrollViewMode mode { get; }

        public ScrollView() : this(ScrollViewMode.Vertical) { }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            mode = scrollViewMode;
            AddToClassList("unity-scroll-view");
            m_ContentContainer = new VisualElement { name = "unity-content-container" };
            HierarchyAdd(m_ContentContainer);
        }

        public Vector2 scrollOffset
        {
            // Only a vertical offset exists here: x always reads 0 and the setter ignores value.x.
            // Unity's ScrollView keeps a horizontal offset as well.
            get => new Vector2(0, verticalScroller.value);
            // Nothing sizes the scroller from the content, so its limits stay at 0 and 0 unless
            // set by hand. A y of 5 gives Max(0, Min(5, Max(0, 0))) = 0, so the offset stays 0.
            // Unity sets the limits from the content size during layout.
            set => verticalScroller.value = value.y;
        }
    }

    /// <summary>Makes and binds one element per item on Rebuild.</summary>
    public class ListView : BindableElement
    {
        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }
        public IList itemsSource { get; set; }
        public float fixedItemHeight { get; set; } = 22;
        /// <summary>
        /// Defaults to None here, whereas Unity's ListView starts with Single selection.
        /// </summary>
        public SelectionType selectionType { get; set; }
        public int selectedIndex { get; set; } = -1;

        public ListView() { AddToClassList("unity-list-view"); }

        public void Rebuild()
        {
            Clear();
            if (itemsSource == null || makeItem == null) { return; }
            // Makes an element for every item at once. Unity's ListView creates only the elements
            // needed for the visible rows and recycles them while scrolling.
            for (int i = 0; i < itemsSource.Count; ++i) {
                var item = makeItem();
                item.style.height = fixedItemHeight;
                Add(item);
                bindItem?.Invoke(item, i);
            }
        }

        /// <summary>
        /// The body is empty, so nothing scrolls, unlike Unity, which brings the item at index into
        /// view.
        /// </summary>
        public void ScrollToItem(int index) { }
        public void ClearSelection() { selectedIndex = -1; }
    }

    /// <summary>Runs its handler on every frame while it is in a panel.</summary>
    public class IMGUIContainer : VisualElement
    {
        internal static readonly List<IMGUIContainer> s_Attached = new List<IMGUIContainer>();

        public Action onGUIHandler { get; set; }

        public IMGUIContainer() : this(null) { }

        public IMGUIContainer(Action onGUIHandler)
        {
            this.onGUIHandler = onGUIHandler;
            RegisterCallback<AttachToPanelEvent>(evt => s_Attached.Add(this));
            RegisterCallback<DetachFromPanelEvent>(evt => s_Attached.Remove(this));
        }
    }
}
