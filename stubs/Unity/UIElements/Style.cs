// Stand-in for UnityEngine.UIElements styles (Unity can't be had here): only the inline style, with no style sheets.
// resolvedStyle reads the inline style back; setting width or height sets the size of the element's layout.
// customStyle has no values: there are no style sheets.
namespace UnityEngine.UIElements
{
    public enum StyleKeyword
    {
        Undefined,
        Null,
        Auto,
    }

    public enum FlexDirection
    {
        Column,
        ColumnReverse,
        Row,
        RowReverse,
    }

    public struct StyleFloat
    {
        public float value;
        public StyleKeyword keyword;

        public static implicit operator StyleFloat(float value) => new StyleFloat { value = value };
        public static implicit operator StyleFloat(StyleKeyword keyword) => new StyleFloat { keyword = keyword };
        public static bool operator ==(StyleFloat a, StyleFloat b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleFloat a, StyleFloat b) => !(a == b);
        public override bool Equals(object obj) => obj is StyleFloat other && this == other;
        public override int GetHashCode() => System.HashCode.Combine(value, keyword);
    }

    public struct StyleColor
    {
        public Color value;
        public StyleKeyword keyword;

        public static implicit operator StyleColor(Color value) => new StyleColor { value = value };
        public static implicit operator StyleColor(StyleKeyword keyword) => new StyleColor { keyword = keyword };
    }

    public struct CustomStyleProperty<T>
    {
        public string name { get; }

        public CustomStyleProperty(string propertyName)
        {
            name = propertyName;
        }
    }

    public interface ICustomStyle
    {
        bool TryGetValue(CustomStyleProperty<Color> property, out Color value);
    }

    sealed class EmptyCustomStyle : ICustomStyle
    {
        public bool TryGetValue(CustomStyleProperty<Color> property, out Color value)
        {
            value = default;
            return false;
        }
    }

    public interface IResolvedStyle
    {
        FlexDirection flexDirection { get; }
        StyleFloat minWidth { get; }
        StyleFloat maxWidth { get; }
        StyleFloat minHeight { get; }
        StyleFloat maxHeight { get; }
    }

    public interface IStyle
    {
        FlexDirection flexDirection { get; set; }
        StyleFloat width { get; set; }
        StyleFloat height { get; set; }
        StyleFloat minWidth { get; set; }
        StyleFloat maxWidth { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
    }

    sealed class InlineStyle : IStyle, IResolvedStyle
    {
        readonly VisualElement m_Owner;

        public InlineStyle(VisualElement owner)
        {
            m_Owner = owner;
        }

        public FlexDirection flexDirection { get; set; }
        public StyleFloat minWidth { get; set; } = StyleKeyword.Auto;
        public StyleFloat maxWidth { get; set; }
        public StyleFloat minHeight { get; set; } = StyleKeyword.Auto;
        public StyleFloat maxHeight { get; set; }
        public StyleColor unityBackgroundImageTintColor { get; set; }

        /// <summary>
        /// Unlike Unity, where a set width only takes effect at the next layout pass, the layout
        /// changes at once and sends GeometryChangedEvent, and a keyword such as Auto sets the
        /// width to 0.
        /// </summary>
        public StyleFloat width
        {
            get => m_Owner.layout.width;
            set => m_Owner.layout = new Rect(m_Owner.layout.x, m_Owner.layout.y, value.value, m_Owner.layout.height);
        }

        public StyleFloat height
        {
            get => m_Owner.layout.height;
            set => m_Owner.layout = new Rect(m_Owner.layout.x, m_Owner.layout.y, m_Owner.layout.width, value.value);
        }
    }
}
