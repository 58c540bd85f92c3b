// Stand-in for UI Toolkit's controls: Label, Button, Image, ScrollView, Slider and Toggle with their values and change events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
}

namespace UnityEngine.UIElements
{
    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }
    public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }

    public class TextElement : VisualElement
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) => this.text = text;
    }

    public class Button : TextElement
    {
        public event Action clicked;
        public Button() { }
        public Button(Action clickEvent) => clicked += clickEvent;
        internal void Click() => clicked?.Invoke();
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
        public ScaleMode scaleMode { get; set; } = ScaleMode.ScaleToFit;
    }

    public class ScrollView : VisualElement
    {
        /// <summary>
        /// scrollViewMode is ignored and content is a direct child with no viewport or scrollers;
        /// Unity's ScrollView wraps content in a viewport and adds scrollers per the mode.
        /// </summary>
        public ScrollView(ScrollViewMode scrollViewMode)
        {
            content = new VisualElement { name = "unity-content-container" };
            content.inline.flexGrow = 1f;
            InsertChild(0, content);
        }
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
    }

    public interface INotifyValueChanged<T> { }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is not VisualElement element) return false;
            element.RegisterCallback(callback);
            return true;
        }
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        TValueType current;
        protected BaseField(string label) => this.label = label;
        /// <summary>
        /// The label is kept as a string only; Unity's field also shows it in a Label child
        /// element.
        /// </summary>
        public string label { get; set; }

        // As in Unity: a change sends ChangeEvent only while the field is in a panel.
        public virtual TValueType value
        {
            get => current;
            set
            {
                var previous = current;
                SetValueWithoutNotify(value);
                if (!EqualityComparer<TValueType>.Default.Equals(previous, current) && Document != null) EventBase.Send(new ChangeEvent<TValueType> { previousValue = previous, newValue = current }, this, true);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => current = newValue;
    }

    public class Slider : BaseField<float>
    {
        public Slider(string label, float start = 0f, float end = 10f) : base(label) { lowValue = start; highValue = end; }
        public float lowValue { get; set; }
        public float highValue { get; set; }
        public override void SetValueWithoutNotify(float newValue) =>
            base.SetValueWithoutNotify(Mathf.Clamp(newValue, Mathf.Min(lowValue, highValue), Mathf.Max(lowValue, highValue)));
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle(string label) : base(label) { }
    }
}
