/*
 * Declares an editor ScriptableSingleton that nests a serializable key cache type mapping
 * TargetRef keys to CacheEntry values.
 */
using PropertyCache;
using System;
using UnityEditor;

namespace ArborEditor
{
    [Serializable]
    internal sealed class TransformCache : ScriptableSingleton<TransformCache>
    {
        [Serializable]
        private class PropertyKeyCache : KeyCacheBase<TargetRef, CacheEntry>
        {
        }
    }
}
