/*
 * Checks the archive format. Combiner packs a depth-first list of files and folders into one file
 * or stream, with an empty path closing the current folder. SplitItemCollection reads that back as
 * items with inner paths, lengths and streams, and Decombine writes them out under the current
 * directory. The other tests cover progress reporting, refusal of streams without the tag, and
 * PartialStream, a read-and-seek window over part of another stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zenvatro.FileManger;

public class ArchiveTests
{
    /// <summary>a.txt, sub/b.txt and sub/deep/c.txt, listed depth-first with "" closing each folder.</summary>
    static CombiningItem[] Tree(string root)
    {
        Directory.CreateDirectory(Path.Combine(root, "sub", "deep"));
        File.WriteAllText(Path.Combine(root, "a.txt"), "A");
        File.WriteAllText(Path.Combine(root, "sub", "b.txt"), "BB");
        File.WriteAllText(Path.Combine(root, "sub", "deep", "c.txt"), "CCC");
        // Empty entries stay empty rather than passing through Path.Combine, which would turn them
        // into root itself.
        return new[] { "a.txt", "sub", "sub/b.txt", "sub/deep", "sub/deep/c.txt", "", "" }
            .Select(path => new CombiningItem(path == "" ? "" : Path.Combine(root, path))).ToArray();
    }

    static string Read(SplitItem item)
    {
        // Disposing the reader also disposes the stream that GetStream returned.
        using (StreamReader reader = new StreamReader(item.GetStream())) return reader.ReadToEnd();
    }

    [Fact]
    public async Task ArchiveRoundTripsNestedFolders()
    {
        string root = Devices.TempFolder();
        List<int> maxima = new List<int>(), progress = new List<int>();
        await Combiner.CombineAnsyc(Tree(root), Path.Combine(root, "all.zenvatro"), maxima.Add, progress.Add);
        // Two passes are reported. The first counts the seven items. The second has maximum 6, the
        // bytes 1 + 2 + 3 of the three files, and its progress 1, 3, 6 is the running sum after
        // each file.
        Assert.Equal(new[] { 7, 6 }, maxima);
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 1, 3, 6 }, progress);
        using (SplitItemCollection items = new SplitItemCollection(Path.Combine(root, "all.zenvatro")))
        {
            // Inner paths start with "./", and each closing entry becomes its folder's path with a
            // trailing slash, innermost first.
            Assert.Equal(new[] { "./a.txt", "./sub", "./sub/b.txt", "./sub/deep", "./sub/deep/c.txt", "./sub/deep/", "./sub/" }, items.Select(i => i.InnerPath));
            Assert.Equal(new long[] { 1, 0, 2, 0, 3, 0, 0 }, items.Select(i => i.Length));
            Assert.Equal(new[] { false, true, false, true, false, true, true }, items.Select(i => i.IsDirectory));
            // Folder ends count as directories as well, so only they set both flags.
            Assert.Equal(new[] { false, false, false, false, false, true, true }, items.Select(i => i.IsDirectryEnd));
            Assert.Equal("c.txt", items[4].Name);
            // Items are read out of order, 2, 4, then 0, so each stream has to find its own place
            // in the archive.
            Assert.Equal("BB", Read(items[2]));
            Assert.Equal("CCC", Read(items[4]));
            Assert.Equal("A", Read(items[0]));
            // A folder has no content: GetStream() gives null, while GetStream(false) gives an
            // empty stream.
            Assert.Null(items[1].GetStream());
            Assert.Equal(0, items[1].GetStream(false).Length);
            Assert.Equal(7, items.InnerArray.Length);
            string output = Devices.TempFolder();
            // Decombine writes relative to the current directory; the finally puts that back so
            // other tests start from the base directory.
            Environment.CurrentDirectory = output;
            try { await Combiner.DecombineAnsyc(items, i => { }, i => { }); }
            finally { Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory; }
            Assert.Equal("CCC", File.ReadAllText(Path.Combine(output, "sub", "deep", "c.txt")));
            Assert.Equal("BB", File.ReadAllText(Path.Combine(output, "sub", "b.txt")));
        }
    }

    [Fact]
    public void DecombineNeverOverwritesAndStaysInsideTheFolder()
    {
        string root = Devices.TempFolder(), output = Devices.TempFolder();
        // outside is where "./../name" would land if extraction left the output folder: next to
        // it, in the parent directory.
        string name = Path.GetFileName(output) + ".txt", outside = Path.Combine(Path.GetDirectoryName(output), name);
        File.WriteAllText(Path.Combine(root, name), "E");
        // "./.." and "./../name" lie outside the folder the archive is extracted into.
        CombiningItem[] items = Tree(root).Take(2).Concat(new[] { new CombiningItem(""), new CombiningItem(Path.Combine(root, "..")), new CombiningItem(Path.Combine(root, name)), new CombiningItem("") }).ToArray();
        MemoryStream stream = new MemoryStream();
        Combiner.Combine(items, stream, i => { }, i => { });
        // An existing a.txt with other text shows whether extraction overwrites it.
        File.WriteAllText(Path.Combine(output, "a.txt"), "old");
        List<int> progress = new List<int>();
        int max = 0;
        Environment.CurrentDirectory = output;
        try { Combiner.Decombine(new SplitItemCollection(stream, false).InnerArray, i => max = i, progress.Add); }
        finally { Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory; }
        Assert.Equal("old", File.ReadAllText(Path.Combine(output, "a.txt")));
        Assert.False(File.Exists(outside));
        Assert.True(Directory.Exists(Path.Combine(output, "sub")));
        // Progress runs to 4 and ends exactly at the maximum reported, though a.txt and the entry
        // outside the folder were not written.
        Assert.Equal(new[] { 1, 2, 3, 4 }, progress);
        Assert.Equal(max, progress.Last());
    }

    [Fact]
    public void StreamWithoutTheTagIsRefused()
    {
        // Sixteen zero bytes lack the tag the collection looks for, which gives ArgumentException;
        // a null stream gives ArgumentNullException.
        Assert.Throws<ArgumentException>(() => new SplitItemCollection(new MemoryStream(new byte[16]), false));
        Assert.Throws<ArgumentNullException>(() => new SplitItemCollection(null, false));
    }

    [Fact]
    public void PartialStreamReadsAndSeeksInsideItsWindow()
    {
        MemoryStream source = new MemoryStream(Enumerable.Range(0, 100).Select(i => (byte)i).ToArray());
        // The window covers source bytes 10 to 29, so window position p reads source byte 10 + p.
        PartialStream part = new PartialStream(source, 10, 20);
        byte[] buffer = new byte[100];
        // A read asking for 100 bytes stops at the window's end after 20.
        Assert.Equal(20, part.Read(buffer, 0, 100));
        Assert.Equal(new byte[] { 10, 29 }, new[] { buffer[0], buffer[19] });
        Assert.Equal(-1, part.ReadByte());
        Assert.Equal(5, part.Seek(5, SeekOrigin.Begin));
        Assert.Equal(3, part.Read(buffer, 0, 3));
        Assert.Equal(new byte[] { 15, 16, 17 }, buffer.Take(3));
        // Seeking from the current position gives 8 after the read, plus 2, which is 10.
        Assert.Equal(10, part.Seek(2, SeekOrigin.Current));
        // Seeking from the end gives 20 - 2, which is 18.
        Assert.Equal(18, part.Seek(-2, SeekOrigin.End));
        Assert.Equal(18, part.Position);
        // Moving the source underneath leaves the window's position at 18. Reseek puts the source
        // back at 10 + 18 and returns the window position.
        source.Position = 0;
        Assert.Equal(18, part.Reseek());
        Assert.Equal(28, part.ReadByte());
        Assert.Equal(19, part.Position);
        part.WriteByte(7);
        Assert.Equal(20, part.Position);
        // Setting the window position moves the source to the matching place, 10 + 0.
        part.Position = 0;
        Assert.Equal(10, source.Position);
        Assert.Equal(20, part.Length);
    }
}
