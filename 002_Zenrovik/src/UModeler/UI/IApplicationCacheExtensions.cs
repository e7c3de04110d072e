/*
 * Convenience wrappers over IApplicationCache: SetValue stores a value with DateTime.MaxValue as
 * the third argument and SetVolatileValue with DateTime.MinValue. Pop reads a key, falling back to
 * defaultValue, then removes it.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public static class IApplicationCacheExtensions
    {
        public static void SetValue(this IApplicationCache applicationCache, string key, object value)
        {
            applicationCache.SetValue(key, value, DateTime.MaxValue);
        }

        public static void SetVolatileValue(this IApplicationCache applicationCache, string key, object value)
        {
            applicationCache.SetValue(key, value, DateTime.MinValue);
        }

        public static object Pop(this IApplicationCache applicationCache, string key, object defaultValue)
        {
            var value = applicationCache.GetValue(key, defaultValue);
            // The key is removed even when it was absent and the default was returned.
            applicationCache.Remove(key);
            return value;
        }
    }
}
