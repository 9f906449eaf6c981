// Stand-in for UnityEngine.UIElements styles (Unity can't be had here): only the inline style, with no style sheets.
// resolvedStyle reads the inline style back; setting width or height sets the size of the element's layout.
namespace UnityEngine.UIElements
{
    public enum StyleKeyword
    {
        Undefined,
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
