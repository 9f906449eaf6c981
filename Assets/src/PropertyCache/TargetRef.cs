/*
 * Refers to a Unity object only by its instance ID, so two refs are equal exactly when their IDs
 * match; the constructor needs a non-null object.
 */
using UnityEngine;

namespace PropertyCache
{
    internal readonly struct TargetRef
    {
        private readonly int m_InstanceID;

        public TargetRef(Object target)
        {
            m_InstanceID = target.GetInstanceID();
        }

        public static bool operator ==(TargetRef a, TargetRef b) => a.m_InstanceID == b.m_InstanceID;

        public static bool operator !=(TargetRef a, TargetRef b) => !(a == b);
    }
}
