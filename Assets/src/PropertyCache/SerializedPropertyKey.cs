using ArborEditor;
using System;
using System.Runtime.CompilerServices;
using UnityEditor;

namespace PropertyCache
{
    internal partial struct SerializedPropertyKey : IEquatable<SerializedPropertyKey>
    {
        public SerializedPropertyKey(SerializedProperty property)
        {
			axh = property.serializedObject;
            axj = property.propertyPath;
            axk = axj.GetHashCode();
            var targetObjects = axh.targetObjects;
            axi = new TargetRef[targetObjects.Length];
            for (int i = 0; i < targetObjects.Length; i++)
            {
                var target = targetObjects[i];
                axi[i] = new TargetRef(target);
                axk ^= target.GetHashCode();
            }
        }

        public override int GetHashCode()
        {
            return axk;
        }

        public SerializedProperty ResolveProperty()
        {
            try
            {
				return axh.FindProperty(axj);
			}
            catch
            {
                return null;
            }
        }

        bool IEquatable<SerializedPropertyKey>.Equals(SerializedPropertyKey other)
        {
            try
            {
                var targetID = other.axi;
                if (axj != other.axj || axi == null || targetID == null || axi.Length != targetID.Length)
                {
                    return false;
                }
                for (int i = 0; i < axi.Length; i++)
                {
                    if (axi[i] != targetID[i])
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
