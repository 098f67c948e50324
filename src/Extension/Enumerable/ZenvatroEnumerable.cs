/*
 * Adds LINQ-style helpers. Chace wraps a sequence so it is enumerated at most once and then
 * replayed from a list. AndAll and OrElse fold boolean sequences with short-circuiting. The array
 * extensions dispose, slice, zip or project arrays, giving null, nothing or a no-op for a null
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvatro.Extension.Enumerable
{
    public static class ZenvatroEnumerable
    {
        /// <summary>
        /// Every enumerator taken from one instance shares the single source enumerator s and the
        /// list chace. evaluated always equals chace.Count - 1, and an enumerator pulls from s only
        /// when its index passes that value, so each source element is fetched once. For example,
        /// with source [a, b, c], the first pass fills chace; the second pass reads chace[0..2] and
        /// then stops because enumerating is false.
        /// </summary>
        private class ChaceEnamerable<T> : IEnumerable<T>
        {
            private IEnumerable<T> source;
            private IEnumerator<T> s;
            private List<T> chace = new List<T>();
            private bool enumerating = true;
            private int evaluated = -1;

            public ChaceEnamerable(IEnumerable<T> source)
            {
                this.source = source;
            }

            public IEnumerator<T> GetEnumerator()
            {
                // The source enumerator is created on the first GetEnumerator call rather than in
                // the constructor, so wrapping a sequence does not start enumerating it.
                if (this.s == null) this.s=this.source.GetEnumerator();
                return new ChaceEnamerator(this);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }


            private class ChaceEnamerator : IEnumerator<T>
            {
                private ChaceEnamerable<T> parent;
                /// <summary>
                /// This enumerator's index into chace; it is -1 before the first MoveNext.
                /// </summary>
                int count = -1;

                public ChaceEnamerator(ChaceEnamerable<T> parent)
                {
                    this.parent = parent;
                    this.count = -1;
                }

                public T Current => parent.chace[count];

                public void Dispose()
                {
                }

                object System.Collections.IEnumerator.Current => parent.chace[count];

                public bool MoveNext()
                {
                    count++;
                    // The index is already cached, so the item is served without touching the
                    // source.
                    if (this.parent.evaluated >= this.count)
                    {
                        return true;
                    }
                    if (!this.parent.enumerating)
                    {
                        return false;
                    }
                    // Here count equals chace.Count exactly, because every enumerator steps by one
                    // and the cached case was handled above, so the new element lands at index
                    // count.
                    if (this.parent.s.MoveNext())
                    {
                        this.parent.chace.Add(this.parent.s.Current);
                        this.parent.evaluated = this.count;
                        return true;
                    }
                    // Once the source is exhausted it is disposed, and every enumerator, current
                    // or later, is limited to the cached elements. Until then, disposing an
                    // enumerator leaves s open.
                    this.parent.enumerating = false;
                    this.parent.s.Dispose();
                    return false;
                }

                /// <summary>
                /// Reset rewinds only this enumerator. Replay comes from the cache, so the source
                /// is not restarted.
                /// </summary>
                public void Reset()
                {
                    count = -1;
                }
            }
        }
        public static IEnumerable<T> Chace<T>(this IEnumerable<T> source)
        {
            return new ChaceEnamerable<T>(source);
        }

        public static bool AndAll(this IEnumerable<bool> source)
        {
            // Stops at the first false; an empty sequence gives true.
            foreach (bool item in source)
                if (!item) return false;
            return true;
        }
        public static bool OrElse(this IEnumerable<bool> source)
        {
            // Stops at the first true; an empty sequence gives false.
            foreach (bool item in source)
                if (item) return true;
            return false;
        }
    }

    public static class ZenvatroArrayExtension
    {
        public static void DisposeAll(this IDisposable[] target)
        {
            // A null array is ignored and null elements are skipped.
            if (target == null) return;
            for (int i = 0; i < target.Length; i++)
            {
                if (target[i] != null)
                {
                    target[i].Dispose();
                }
            }
        }

        public static IEnumerable<T> GetRange<T>(this T[] source, int from, int count)
        {
            // This is deferred: nothing is checked until enumeration starts. A negative from or a
            // null source yields nothing, and the range is clipped to the array end; for example,
            // length 5, from 3 and count 10 yield indices 3 and 4.
            if (from >= 0 && source != null)
                for (int i = from; i < from + count && i < source.Length; i++)
                    yield return source[i];
        }
        public static T[] GetSubArray<T>(this T[] source, int from, int count)
        {
            if (from < 0||source==null) return null;
            // The result length is clipped to what remains after from; for example, length 5, from
            // 3 and count 10 give a 2-element copy.
            T[] ret = new T[Math.Min(source.Length - from, count)];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = source[i + from];
            }
            return ret;
        }

        public static TResult[] ZipArray<T1, T2, TResult>(this T1[] source1, T2[] source2, Func<T1, T2, TResult> resultSelector)
        {
            if (source1 == null||source2==null) return null;
            // The result has the shorter input's length, and the extra elements of the longer
            // input are ignored.
            TResult[] ret = new TResult[Math.Min(source1.Length, source2.Length)];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = resultSelector(source1[i], source2[i]);
            }
            return ret;
        }
        public static TResult[] SelectArray<TSource, TResult>(this TSource[] source, Func<TSource, TResult> selector)
        {
            if (source == null) return null;
            TResult[] ret = new TResult[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                ret[i] = selector(source[i]);
            }
            return ret;
        }
    }
}
