/*
 * Key fields: a serialized object, its target references, a property path and a precomputed hash
 * code.
 */
using UnityEditor;

namespace PropertyCache
{
    internal partial struct SerializedPropertyKey
    {
        private readonly SerializedObject m_SerializedObject;
        private readonly TargetRef[] m_Targets;
        private readonly string m_PropertyPath;
        private readonly int m_HashCode;
    }
}
