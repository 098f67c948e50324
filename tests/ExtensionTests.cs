/*
 * Checks the extension helpers. Chace caches a sequence so its source runs once. AndAll and OrElse
 * stop at the first deciding value. The array helpers clamp ranges, pass null through and dispose
 * each element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenvatro.Extension;
using Zenvatro.Extension.Enumerable;

public class ExtensionTests
{
    /// <summary>
    /// Counts Dispose calls, so disposing the same object twice shows up as 2.
    /// </summary>
    sealed class Counted : IDisposable
    {
        public int Disposed;
        public void Dispose() { Disposed++; }
    }

    [Fact]
    public void ChaceEnumeratesItsSourceOnce()
    {
        int pulled = 0;
        IEnumerable<int> source = Enumerable.Range(1, 3).Select(i => { pulled++; return i; });
        IEnumerable<int> cached = source.Chace();
        // Nothing is pulled until enumeration starts.
        Assert.Equal(0, pulled);
        using (IEnumerator<int> first = cached.GetEnumerator())
        {
            Assert.True(first.MoveNext());
            // A second full enumeration, made while the first is still at 1, yields all three
            // values; the first then goes on at 2, so both share one cache.
            Assert.Equal(new[] { 1, 2, 3 }, cached);
            Assert.True(first.MoveNext());
            Assert.Equal(2, first.Current);
        }
        Assert.Equal(new[] { 1, 2, 3 }, cached);
        Assert.Equal(3, pulled);
    }

    [Fact]
    public void AndAllAndOrElseStopAtTheAnswer()
    {
        Func<bool> fail = () => { throw new InvalidOperationException(); };
        Assert.False(new Func<bool>[] { () => true, () => false, fail }.Select(f => f()).AndAll());
        Assert.True(new Func<bool>[] { () => false, () => true, fail }.Select(f => f()).OrElse());
        // With no values, AndAll gives true and OrElse gives false.
        Assert.True(new bool[0].AndAll());
        Assert.False(new bool[0].OrElse());
    }

    [Fact]
    public void ArrayHelpersClampToTheirSources()
    {
        int[] numbers = { 1, 2, 3, 4, 5 };
        Assert.Equal(new[] { 4, 5 }, numbers.GetRange(3, 10));
        // A negative start gives an empty array from GetRange but null from GetSubArray.
        Assert.Empty(numbers.GetRange(-1, 2));
        Assert.Equal(new[] { 2, 3 }, numbers.GetSubArray(1, 2));
        Assert.Equal(new[] { 5 }, numbers.GetSubArray(4, 3));
        Assert.Null(numbers.GetSubArray(-1, 1));
        Assert.Equal(new[] { "1a", "2b" }, numbers.ZipArray(new[] { "a", "b" }, (n, s) => n + s));
        Assert.Null(numbers.ZipArray((string[])null, (n, s) => n + s));
        Assert.Equal(new[] { 2, 4, 6, 8, 10 }, numbers.SelectArray(n => n * 2));
        Assert.Null(((int[])null).SelectArray(n => n));
        Counted counted = new Counted();
        // The null element is skipped, and the object listed twice is disposed twice.
        new IDisposable[] { counted, null, counted }.DisposeAll();
        Assert.Equal(2, counted.Disposed);
        ZenvatroArrayExtension.DisposeAll(null);
        Assert.Null(((string)null).GetOrNull(s => s.ToUpper()));
        Assert.Equal("A", "a".GetOrNull(s => s.ToUpper()));
    }
}
