/*
 * Value key that identifies a serialized property by its property path and the objects it targets,
 * making it usable as a dictionary key. ResolveProperty turns it back into a SerializedProperty on
 * the stored serialized object.
 */
using ArborEditor;
using System;
using UnityEditor;

namespace PropertyCache
{
    internal partial struct SerializedPropertyKey : IEquatable<SerializedPropertyKey>
    {
        public SerializedPropertyKey(SerializedProperty property)
        {
			m_SerializedObject = property.serializedObject;
            m_PropertyPath = property.propertyPath;
            // The hash XORs the path's hash with each target object's hash. Example: path hash h
            // and targets with hashes a and b give h ^ a ^ b. Equality also checks target order,
            // so this order-insensitive hash still agrees with Equals.
            m_HashCode = m_PropertyPath.GetHashCode();
            var targetObjects = m_SerializedObject.targetObjects;
            m_Targets = new TargetRef[targetObjects.Length];
            for (int i = 0; i < targetObjects.Length; i++)
            {
                var target = targetObjects[i];
                m_Targets[i] = new TargetRef(target);
                m_HashCode ^= target.GetHashCode();
            }
        }

        public override int GetHashCode()
        {
            return m_HashCode;
        }

        public SerializedProperty ResolveProperty()
        {
            // Any exception thrown while looking up the property yields null, so callers must
            // handle a null result.
            try
            {
				return m_SerializedObject.FindProperty(m_PropertyPath);
			}
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Two keys are equal when they have the same path and the same targets in the same order;
        /// the stored serialized object is not compared. A null target array on either side, or any
        /// exception during the comparison, makes the keys unequal.
        /// </summary>
        bool IEquatable<SerializedPropertyKey>.Equals(SerializedPropertyKey other)
        {
            try
            {
                var otherTargets = other.m_Targets;
                if (m_PropertyPath != other.m_PropertyPath || m_Targets == null || otherTargets == null || m_Targets.Length != otherTargets.Length)
                {
                    return false;
                }
                for (int i = 0; i < m_Targets.Length; i++)
                {
                    if (m_Targets[i] != otherTargets[i])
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
