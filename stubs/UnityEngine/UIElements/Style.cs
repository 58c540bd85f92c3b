// Stand-in for UI Toolkit's inline style (IStyle), its value types and enums, and the USS declaration parser.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    // Null first: a property never set reads as StyleKeyword.Null, as Unity's inline style does; a value is Undefined.
    public enum StyleKeyword { Null, Undefined, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum WhiteSpace { Normal, NoWrap }
    public enum PickingMode { Position, Ignore }
    public enum BackgroundSizeType { Length, Cover, Contain }

    internal interface IStyleValue { StyleKeyword keyword { get; } }

    public struct Length
    {
        public float value;
        public LengthUnit unit;
        public Length(float value, LengthUnit unit = LengthUnit.Pixel) { this.value = value; this.unit = unit; }
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static implicit operator Length(float value) => new Length(value);
        internal float Resolve(float basis) => unit == LengthUnit.Percent ? basis * value / 100f : value;
        public override string ToString() => unit == LengthUnit.Percent ? value.ToString(CultureInfo.InvariantCulture) + "%" : value.ToString(CultureInfo.InvariantCulture) + "px";
    }

    public struct Angle
    {
        /// <summary>
        /// Stored as degrees with no unit; Unity's Angle also carries a unit such as radians or
        /// turns.
        /// </summary>
        float degrees;
        public Angle(float value) => degrees = value;
        public static implicit operator Angle(float value) => new Angle(value);
    }

    public struct Scale
    {
        public Vector3 value;
        public Scale(Vector3 scale) => value = scale;
    }

    public struct Rotate
    {
        public Angle angle;
        public Rotate(Angle angle) => this.angle = angle;
    }

    public struct Translate
    {
        public Length x, y;
        public Translate(Length x, Length y) { this.x = x; this.y = y; }
    }

    public struct TimeValue
    {
        public float value;
        public TimeValue(float value) => this.value = value;
    }

    public struct BackgroundSize
    {
        public BackgroundSizeType sizeType;
        public BackgroundSize(BackgroundSizeType sizeType) => this.sizeType = sizeType;
    }

    // What a background image holds: a texture or sprite.
    public struct Background
    {
        public Texture2D texture;
        public Sprite sprite;
    }

    public struct StyleLength : IStyleValue
    {
        public Length value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct StyleFloat : IStyleValue
    {
        public float value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString(CultureInfo.InvariantCulture) : keyword.ToString();
    }

    public struct StyleColor : IStyleValue
    {
        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static implicit operator StyleColor(Color32 v) => new StyleColor(v);
    }

    public struct StyleEnum<T> : IStyleValue where T : struct, IConvertible
    {
        public T value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.keyword == b.keyword && EqualityComparer<T>.Default.Equals(a.value, b.value);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);
        public override bool Equals(object obj) => obj is StyleEnum<T> other && this == other;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct StyleBackground : IStyleValue
    {
        public Background value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleBackground(Texture2D v) { value = new Background { texture = v }; keyword = StyleKeyword.Undefined; }
        public StyleBackground(Sprite v) { value = new Background { sprite = v }; keyword = StyleKeyword.Undefined; }
    }

    public struct StyleBackgroundSize : IStyleValue
    {
        public BackgroundSize value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleBackgroundSize(BackgroundSize v) { value = v; keyword = StyleKeyword.Undefined; }
    }

    public struct StyleScale : IStyleValue
    {
        public Scale value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleScale(Scale v) { value = v; keyword = StyleKeyword.Undefined; }
        public static implicit operator StyleScale(Scale v) => new StyleScale(v);
    }

    public struct StyleRotate : IStyleValue
    {
        public Rotate value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleRotate(Rotate v) { value = v; keyword = StyleKeyword.Undefined; }
        public static implicit operator StyleRotate(Rotate v) => new StyleRotate(v);
    }

    public struct StyleTranslate : IStyleValue
    {
        public Translate value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleTranslate(Translate v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleTranslate(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleTranslate(Translate v) => new StyleTranslate(v);
    }

    public struct StyleList<T> : IStyleValue
    {
        public List<T> value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleList(List<T> v) { value = v; keyword = StyleKeyword.Undefined; }
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleFloat opacity { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength maxHeight { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleFloat borderLeftWidth { get; set; }
        StyleFloat borderRightWidth { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleColor borderBottomColor { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleColor color { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleBackgroundSize backgroundSize { get; set; }
        StyleLength fontSize { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleScale scale { get; set; }
        StyleRotate rotate { get; set; }
        StyleTranslate translate { get; set; }
        StyleList<TimeValue> transitionDelay { get; set; }
        StyleList<TimeValue> transitionDuration { get; set; }
    }

    // Holds the values as set: an element's inline style, and the declarations of one USS rule.
    internal sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<Visibility> visibility { get; set; }
        public StyleFloat opacity { get; set; }
        public StyleEnum<Position> position { get; set; }
        public StyleLength left { get; set; }
        public StyleLength top { get; set; }
        public StyleLength right { get; set; }
        public StyleLength bottom { get; set; }
        public StyleLength width { get; set; }
        public StyleLength height { get; set; }
        public StyleLength minWidth { get; set; }
        public StyleLength minHeight { get; set; }
        public StyleLength maxWidth { get; set; }
        public StyleLength maxHeight { get; set; }
        public StyleFloat flexGrow { get; set; }
        public StyleFloat flexShrink { get; set; }
        public StyleEnum<Justify> justifyContent { get; set; }
        public StyleEnum<Align> alignItems { get; set; }
        public StyleLength paddingLeft { get; set; }
        public StyleLength paddingRight { get; set; }
        public StyleLength paddingTop { get; set; }
        public StyleLength paddingBottom { get; set; }
        public StyleFloat borderLeftWidth { get; set; }
        public StyleFloat borderRightWidth { get; set; }
        public StyleFloat borderTopWidth { get; set; }
        public StyleFloat borderBottomWidth { get; set; }
        public StyleColor borderLeftColor { get; set; }
        public StyleColor borderRightColor { get; set; }
        public StyleColor borderTopColor { get; set; }
        public StyleColor borderBottomColor { get; set; }
        public StyleColor backgroundColor { get; set; }
        public StyleColor color { get; set; }
        public StyleColor unityBackgroundImageTintColor { get; set; }
        public StyleBackground backgroundImage { get; set; }
        public StyleBackgroundSize backgroundSize { get; set; }
        public StyleLength fontSize { get; set; }
        public StyleEnum<WhiteSpace> whiteSpace { get; set; }
        public StyleScale scale { get; set; }
        public StyleRotate rotate { get; set; }
        public StyleTranslate translate { get; set; }
        public StyleList<TimeValue> transitionDelay { get; set; }
        public StyleList<TimeValue> transitionDuration { get; set; }

        // Parses "prop: value; prop: value" (a USS rule body): the properties the game's .uss sets; others are skipped.
        internal void Parse(string declarations)
        {
            foreach (var declaration in declarations.Split(';'))
            {
                int colon = declaration.IndexOf(':');
                // Values outside the plain subset (var(), several lengths) are left out.
                try { if (colon > 0) Set(declaration.Substring(0, colon).Trim(), declaration.Substring(colon + 1).Trim()); }
                catch (FormatException) { }
                catch (IndexOutOfRangeException) { }
            }
        }

        void Set(string property, string v)
        {
            switch (property)
            {
                // Any value but none, initial included, becomes Flex here, and any but absolute
                // becomes Relative on the next line; USS keeps initial as a keyword.
                case "display": display = v == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                case "position": position = v == "absolute" ? Position.Absolute : Position.Relative; break;
                case "opacity": opacity = Number(v); break;
                case "left": left = ParseLength(v); break;
                case "top": top = ParseLength(v); break;
                case "right": right = ParseLength(v); break;
                case "bottom": bottom = ParseLength(v); break;
                case "width": width = ParseLength(v); break;
                case "height": height = ParseLength(v); break;
                case "font-size": fontSize = ParseLength(v); break;
                case "background-color": backgroundColor = ParseColor(v); break;
                case "color": color = ParseColor(v); break;
            }
        }

        static float Number(string v) => float.Parse(v.Replace("px", "").Trim(), CultureInfo.InvariantCulture);

        /// <summary>
        /// Keywords other than auto, such as initial, fail in Number and drop the declaration; USS
        /// accepts initial on every property.
        /// </summary>
        static StyleLength ParseLength(string v) =>
            v == "auto" ? StyleKeyword.Auto
            : v.EndsWith("%") ? Length.Percent(Number(v.TrimEnd('%')))
            : Number(v);

        static StyleColor ParseColor(string v)
        {
            // Only transparent, white and black are known by name; another color name fails in
            // Number and the declaration is dropped, while USS accepts the CSS named colors.
            if (v == "transparent") return new Color(0f, 0f, 0f, 0f);
            if (v == "white") return new Color(1f, 1f, 1f, 1f);
            if (v == "black") return new Color(0f, 0f, 0f, 1f);
            if (v.StartsWith("#"))
            {
                var hex = v.Substring(1);
                if (hex.Length <= 4) hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
                if (hex.Length == 6) hex += "ff";
                uint n = uint.Parse(hex, NumberStyles.HexNumber);
                return (Color)new Color32((byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n);
            }
            var parts = v.Substring(v.IndexOf('(') + 1).TrimEnd(')').Split(',');
            return new Color(Number(parts[0]) / 255f, Number(parts[1]) / 255f, Number(parts[2]) / 255f, parts.Length > 3 ? Number(parts[3]) : 1f);
        }
    }

    // Unity's resolvedStyle, plainly: display and visibility after class rules (visibility inherited).
    public interface IResolvedStyle
    {
        DisplayStyle display { get; }
        Visibility visibility { get; }
    }
}
