using ArborEditor;
using ArborEditor.UIElements;
using PropertyCache;
using UnityEngine;
using UnityEngine.UIElements;

namespace BranchDrag
{
    internal sealed partial class StateLinkView
    {
        private static readonly CustomStyleProperty<Color> btf;
        private readonly SerializedPropertyKey bsx;
        private readonly string bsy;
        private readonly Image bsz;
        private readonly Label bta;
        private readonly PopupButton btb;
        private readonly StateLinkDragManipulator btc;
        private readonly MarkerElement btd;
        private readonly BezierElement bte;

        protected override SerializedPropertyKey propertyKey => bsx;

        private sealed partial class StateLinkDragManipulator
        {
            private static readonly CustomStyleProperty<Color> btp;
            private NodeEditor btl;
            private readonly BezierElement btm;
            private readonly MarkerElement btn;
            private bool bto;
        }
    }
}
