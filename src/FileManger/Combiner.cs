/*
 * Packs files into one archive stream and unpacks an archive, as read by SplitItemCollection, back
 * onto disk. Combine writes a header value and the item count, then one entry per item: an int
 * byte length (0 for directories) followed by the name as a length byte and UTF-16 code units. The
 * file contents follow in item order. A directory entry opens a subfolder and an entry built from
 * an empty path closes it, so the caller's item order defines the tree. Progress goes through the
 * maxSet and progress callbacks, and the Ansyc variants run the same work on a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Zenvatro.FileManger
{
    /// <summary>
    /// 結合する要素を表します。
    /// </summary>
    public class CombiningItem
    {
        public readonly bool Directory;
        public readonly string FileName;
        public readonly string FullPath;
        /// <summary>
        /// An empty path makes an end-of-directory marker. Any other path that is not an existing
        /// file, including a missing one, is treated as a directory, and only its last name
        /// component is stored.
        /// </summary>
        public CombiningItem(string path)
        {
            if (path == "")
            {
                Directory = true;
                FileName = "";
                FullPath = "";
            }
            else
            {
                FullPath = path;
                Directory = !File.Exists(path);
                FileName = Path.GetFileName(path);
            }
        }
    }
    public static class Combiner
    {
        /// <summary>
        /// 指定した要素を指定したパスへ結合します。
        /// この処理は同期的に行われます。
        /// </summary>
        /// <param name="source">結合する要素を指定して下さい。</param>
        /// <param name="path">結合ファイルのパスを指定して下さい。</param>
        /// <param name="maxSet">総作業量の変更通知を受け取って下さい。</param>
        /// <param name="progress">進捗状況を通知を受け取って下さい。</param>
        public static void Combine(CombiningItem[] source,string path,Action<int>maxSet,Action<int>progress)
        {
            // File.Create truncates any existing file, and the using closes it once Combine
            // finishes or throws.
            using (FileStream stream = File.Create(path)) Combine(source, stream, maxSet, progress);
        }
        /// <summary>
        /// 指定した要素を指定したストリームへ結合します。
        /// この処理は同期的に行われます。
        /// </summary>
        /// <param name="source">結合する要素を指定して下さい。</param>
        /// <param name="stream">結果を出力するストリームを指定して下さい。</param>
        /// <param name="maxSet">総作業量の変更通知を受け取って下さい。</param>
        /// <param name="progress">進捗状況を通知を受け取って下さい。</param>
        public static void Combine(CombiningItem[] source, Stream stream, Action<int> maxSet, Action<int> progress)
        {
            // The writer is not disposed, so the caller's stream stays open. Headers go through
            // the writer and contents through stream.CopyTo, in that order, so file data starts
            // right after the last header, where SplitItemCollection expects it.
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(1668643181);
            writer.Write(source.Length);
            int maxs = 0;
            int prg = 0;
            // First progress phase: one step per header entry, against the item count as the
            // maximum.
            maxSet(source.Length);
            foreach (var item in source)
            {
                // Directories and end markers are written with length 0, which is how
                // SplitItemCollection tells them apart from files.
                if (item.Directory) { writer.Write(0); }
                else
                {
                    FileInfo fileinfo = new FileInfo(item.FullPath);
                    writer.Write((int)fileinfo.Length);
                    maxs += (int)fileinfo.Length;
                }
                // The name is one length byte followed by one 16-bit value per char, matching
                // SplitItemCollection.ReadString.
                writer.Write((byte)item.FileName.Length);
                foreach (var character in item.FileName)
                    writer.Write((short)character);
                progress(++prg);
            }
            // Second progress phase: the maximum becomes the total size of all files, and progress
            // reports cumulative bytes after each file. For example, files of 100 and 20 bytes
            // report 100 and then 120, against a maximum of 120.
            maxSet(maxs);
            int position = 0;
            // Contents follow in header order with directories left out, because readers locate
            // each file by summing the lengths before it.
            foreach (var item in source.Where(s=>!s.Directory))
            {
                using (var _read = File.OpenRead(item.FullPath))
                {
                    _read.CopyTo(stream);
                    position += (int)_read.Length;
                    progress(position);
                }
            }
        }
        /// <summary>
        /// Writes an archive's tree under the current directory. The maximum is the number of
        /// non-end entries; directories are created first and files second, and every counted entry
        /// advances progress once, even when it is skipped. Items whose path resolves outside the
        /// current directory are skipped, and an existing file is never overwritten.
        /// </summary>
        public static void Decombine(SplitItemCollection source, Action<int> maxSet, Action<int> progress)
        {
            int prg = 0;
            maxSet(source.Count(item => !item.IsDirectryEnd));
            foreach (var item in source.Where(item => item.IsDirectory && !item.IsDirectryEnd))
            {
                if (IsInsideBase(item.InnerPath))
                    Directory.CreateDirectory(item.InnerPath);
                progress(++prg);
            }
            foreach (var item in source.Where(item => item.IsFile))
            {
                if (!IsInsideBase(item.InnerPath))
                {
                    progress(++prg);
                    continue;
                }
                // Parent folders are created here as well, so files do not depend on the directory
                // pass.
                var s = Path.GetDirectoryName(item.InnerPath);
                if (!Directory.Exists(s))
                {
                    Directory.CreateDirectory(s);
                }
                // The item stream reads from the archive's shared base stream and is disposed
                // before the next file is opened.
                if(!File.Exists(item.InnerPath))
                using (FileStream fs = File.OpenWrite(item.InnerPath))
                using (var pStream = item.GetStream())
                    pStream.CopyTo(fs);
                progress(++prg);
            }
        }
        /// <summary>
        /// Resolves innerPath against the current directory and compares it, ignoring case, with
        /// the current directory plus one trailing separator. Because of that separator, a sibling
        /// folder named game2 does not match a base named game.
        /// </summary>
        private static bool IsInsideBase(string innerPath)
        {
            string basePath = Path.GetFullPath(".").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(innerPath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Same steps as the collection overload, for a plain array of items.
        /// </summary>
        public static void Decombine(SplitItem[] source, Action<int> maxSet, Action<int> progress)
        {
            int prg = 0;
            maxSet(source.Count(item => !item.IsDirectryEnd));
            foreach (var item in source.Where(item => item.IsDirectory && !item.IsDirectryEnd))
            {
                if (IsInsideBase(item.InnerPath))
                    Directory.CreateDirectory(item.InnerPath);
                progress(++prg);
            }
            foreach (var item in source.Where(item => item.IsFile))
            {
                if (!IsInsideBase(item.InnerPath))
                {
                    progress(++prg);
                    continue;
                }
                var s = Path.GetDirectoryName(item.InnerPath);
                if (!Directory.Exists(s))
                {
                    Directory.CreateDirectory(s);
                }
                if(!File.Exists(item.InnerPath))
                using (FileStream fs = File.OpenWrite(item.InnerPath))
                using (var pStream = item.GetStream())
                    pStream.CopyTo(fs);
                progress(++prg);
            }
        }
        /// <summary>
        /// 指定した要素を指定したパスへ結合します。
        /// この処理は非同期的に行われます。
        /// </summary>
        /// <param name="source">結合する要素を指定して下さい。</param>
        /// <param name="path">結合ファイルのパスを指定して下さい。</param>
        /// <param name="maxSet">総作業量の変更通知を受け取って下さい。</param>
        /// <param name="progress">進捗状況を通知を受け取って下さい。</param>
        public static Task CombineAnsyc(CombiningItem[] source, string path, Action<int> maxSet, Action<int> progress)
        {
            // StartNew runs the work on the thread pool, so maxSet and progress are invoked on
            // that thread rather than the caller's, and exceptions surface through the returned
            // Task.
            return Task.Factory.StartNew(()=>Combine(source,path,maxSet,progress));
        }
        /// <summary>
        /// 指定した要素を指定したストリームへ結合します。
        /// この処理は非同期的に行われます。
        /// </summary>
        /// <param name="source">結合する要素を指定して下さい。</param>
        /// <param name="stream">結果を出力するストリームを指定して下さい。</param>
        /// <param name="maxSet">総作業量の変更通知を受け取って下さい。</param>
        /// <param name="progress">進捗状況を通知を受け取って下さい。</param>
        public static Task CombineAnsyc(CombiningItem[] source, Stream stream, Action<int> maxSet, Action<int> progress)
        {
            return Task.Factory.StartNew(() => Combine(source, stream, maxSet, progress));
        }
        public static Task DecombineAnsyc(SplitItemCollection source, Action<int> maxSet, Action<int> progress)
        {
            return Task.Factory.StartNew(() => Decombine(source, maxSet, progress));
        }
        public static Task DecombineAnsyc(SplitItem[] source, Action<int> maxSet, Action<int> progress)
        {
            return Task.Factory.StartNew(() => Decombine(source, maxSet, progress));
        }
    }
}
