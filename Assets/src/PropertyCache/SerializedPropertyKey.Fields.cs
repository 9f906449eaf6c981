using UnityEditor;

namespace PropertyCache
{
    internal partial struct SerializedPropertyKey
    {
        private readonly SerializedObject axh;
        private readonly TargetRef[] axi;
        private readonly string axj;
        private readonly int axk;
    }
}
