/*
 * Applies a getter only when the source reference is not null and gives null otherwise, so chained
 * member reads stop at the first null.
 */
using System;

namespace Zenvatro.Extension
{
    public static class ZenvatroExtensions
    {
        public static TResult GetOrNull<TSource, TResult>(this TSource source, Func<TSource, TResult> getter)
            where TSource : class
            where TResult : class
        {
            if (source == null) return null;
            else return getter(source);
        }
    }
}
