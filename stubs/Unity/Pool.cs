// Stand-in for UnityEngine.Pool (Unity can't be had here): a plain object pool.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public static class GenericPool<T> where T : class, new()
    {
        static readonly Stack<T> s_Pool = new Stack<T>();

        public static T Get()
        {
            return s_Pool.Count > 0 ? s_Pool.Pop() : new T();
        }

        public static PooledObject<T> Get(out T value)
        {
            value = Get();
            return new PooledObject<T>(value);
        }

        /// <summary>
        /// Pushes without any check, unlike Unity's pool, which throws in the editor when an
        /// element is released twice.
        /// </summary>
        public static void Release(T element)
        {
            s_Pool.Push(element);
        }
    }

    public struct PooledObject<T> : IDisposable where T : class, new()
    {
        readonly T m_Value;

        internal PooledObject(T value)
        {
            m_Value = value;
        }

        void IDisposable.Dispose()
        {
            GenericPool<T>.Release(m_Value);
        }
    }
}
