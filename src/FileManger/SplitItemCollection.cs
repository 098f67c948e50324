/*
 * Reads an archive written by Combiner.Combine and exposes each entry as a SplitItem. The
 * constructor reads every header up front, computes each file's byte offset and its path inside
 * the archive, and keeps the base stream open. Each SplitItem then opens a PartialStream over its
 * own byte range of that shared stream. Disposing the collection closes the base stream only when
 * DisposeTogether is true, which the path constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace Zenvatro.FileManger
{
    /// <summary>
    /// 分割データ一要素を格納します。
    /// </summary>
    public class SplitItem
    {
        private readonly string _name;
        private readonly string _path;
        private readonly Stream _baseStream;
        private readonly long _position;
        private readonly long _length;
        private readonly int _index;
        /// <summary>
        /// Items hold the shared base stream together with their absolute offset and length; they
        /// never close the stream.
        /// </summary>
        internal SplitItem(string Name, string Path, Stream BaseStream, long BeginPosition, long Length, int Index)
        {
            _name = Name;
            _path = Path;
            _baseStream = BaseStream;
            _position = BeginPosition;
            _length = Length;
            _index = Index;
        }
        /// <summary>
        /// この要素へアクセスするためのストリームを返します。
        /// 利用を終了したとき、必ずこれをDisposeして下さい。そうしない場合、正常にファイルを読み込むことができなくなります。
        /// </summary>
        public PartialStream GetStream()
        {
            // Zero length marks a directory or end marker, which has no data and gets null. Each
            // PartialStream seeks the shared base stream to its own start when created, so read
            // one item's stream before opening another.
            if (_length != 0)
                return new PartialStream(_baseStream, _position, _length);
            else
                return null;
        }
        /// <summary>
        /// この要素へアクセスするためのストリームを返します。
        /// </summary>
        /// <param name="ReturnNull">trueを選択した場合、この要素がディレクトリだった場合、nullが返ります。Disposeの必要はありません。</param>
        public PartialStream GetStream(bool ReturnNull)
        {
            // With ReturnNull false, a stream is made even for zero length, giving an empty
            // window.
            if (ReturnNull && _length == 0)
                return null;
            else
                return new PartialStream(_baseStream, _position, _length);
        }
        /// <summary>
        /// この要素の名前を取得します。
        /// </summary>
        public string Name
        {
            get { return _name; }
        }
        /// <summary>
        /// データ内でのこの要素のパスを取得します。
        /// </summary>
        public string InnerPath
        {
            get { return _path; }
        }
        /// <summary>
        /// この要素がディレクトリであるか取得します。
        /// </summary>
        public bool IsDirectory
        {
            // Directory end markers also have length 0, so IsDirectory is true for them too; use
            // IsDirectryEnd to tell them apart.
            get { return _length == 0; }
        }
        /// <summary>
        /// この要素がファイルであるか取得します。
        /// </summary>
        public bool IsFile
        {
            get { return _length != 0; }
        }
        /// <summary>
        /// この要素がディレクトリの終端であるか取得します。
        /// </summary>
        public bool IsDirectryEnd
        {
            get { return _length == 0 && _name == ""; }
        }
        /// <summary>
        /// この要素の順番を取得します。
        /// 結合ファイルでの元ファイルの出現順と同じです。
        /// </summary>
        public int Index
        {
            get { return _index; }
        }
        /// <summary>
        /// この要素の長さを取得します。
        /// ディレクトリの場合は0を返します。
        /// </summary>
        public long Length
        {
            get { return _length; }
        }
    }
    /// <summary>
    /// 分割データを格納します。
    /// </summary>
    public class SplitItemCollection : IEnumerable<SplitItem>, IDisposable
    {
        private SplitItem[] _data;
        private int _length;
        private Stream _stream;
        private bool _auto;
        /// <summary>
        /// μGCL.SplitItemCollectionクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="BaseStream">データを格納したストリームを指定して下さい。</param>
        /// <param name="DisposeTogether">trueにすると、コレクションが破棄される際、基になるストリームも破棄します。</param>
        public SplitItemCollection(Stream BaseStream, bool DisposeTogether)
        {
            if (BaseStream == null) throw new ArgumentNullException("BaseStream", "BaseStreamにnullを指定することはできません。");
            // Reading always starts from the beginning of the stream, whatever its current
            // position.
            BaseStream.Seek(0, SeekOrigin.Begin);
            _stream = BaseStream;
            // The BinaryReader is left undisposed, since disposing it would close the stream that
            // the items read from later.
            var _read = new BinaryReader(_stream);
            // The header value must match the one Combiner.Combine writes first.
            if (_read.ReadInt32() != 1668643181) throw new ArgumentException("不正なファイルフォーマットのストリームが指定されました。", "BaseStream");
            _length = _read.ReadInt32();
            if (_length < 0) throw new ArgumentException("不正なファイルフォーマットのストリームが指定されました。", "BaseStream");
            string[] name = new string[_length];
            int[] length = new int[_length];
            _data = new SplitItem[_length];
            // All headers come before any file data, so they are read in one pass, and the data
            // starts at the position right after them.
            for (int i = 0; i < _length; i++)
            {
                length[i] = _read.ReadInt32(); name[i] = ReadString(_read);
            }
            long position = _stream.Position;
            string path = ".";
            // Offsets and paths are built in header order. A directory extends path, an end marker
            // drops path's last segment, and each file adds its length to position. For example,
            // entries img (dir), a.png (100 bytes), an end marker and b.txt (20 bytes) give ./img,
            // then ./img/a.png at P, then path back to '.', then ./b.txt at P+100.
            for (int i = 0; i < _length; i++)
            {
                _data[i] = new SplitItem(name[i], path + '/' + name[i], _stream, position, length[i], i);
                if (length[i] == 0)
                {
                    if (name[i] != "")
                    {
                        path += '/' + name[i];
                    }
                    else
                    {
                        path = path.Remove(path.LastIndexOfAny(new char[] { '/' }));
                    }
                }
                position += length[i];
            }
            _auto = DisposeTogether;
        }
        /// <summary>
        /// μGCL.SplitItemCollectionクラスのインスタンスを初期化します。このインスタンスはファイルが破棄されるとき、ファイルストリームも自動的に破棄します。
        /// </summary>
        public SplitItemCollection(string path)
            : this(File.OpenRead(path), true)
        {
        }
        /// <summary>
        /// インデックスから指定したオブジェクトを取得します。
        /// </summary>
        public SplitItem this[int Index]
        {
            get
            {
                return _data[Index];
            }
        }
        /// <summary>
        /// 内部に含まれる要素の数を取得します。
        /// </summary>
        public int Length
        {
            get
            {
                return _length;
            }
        }
        /// <summary>
        /// 内部配列を取得します。
        /// </summary>
        public SplitItem[] InnerArray
        {
            // Returns the internal array itself, so changes made to it are seen by the collection.
            get
            {
                return _data;
            }
        }
        /// <summary>
        /// この配列を列挙します。
        /// </summary>
        public IEnumerator<SplitItem> GetEnumerator()
        {
            for (int i = 0; i < _length; i++) yield return _data[i];
        }
        /// <summary>
        /// この配列を列挙します。
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            for (int i = 0; i < _length; i++) yield return _data[i];
        }
        /// <summary>
        /// trueにすると、コレクションが破棄される際、基になるストリームも破棄します。
        /// </summary>
        public bool DisposeTogether
        {
            get
            {
                return _auto;
            }
            set
            {
                _auto = value;
            }
        }
        /// <summary>
        /// Closes the base stream only when DisposeTogether is true; otherwise the caller keeps
        /// ownership of it.
        /// </summary>
        public void Dispose()
        {
            if (_auto && _stream != null) _stream.Close();
        }
        /// <summary>
        /// Reads a name as one length byte (0 to 255) followed by that many 16-bit char values, the
        /// layout Combiner.Combine writes.
        /// </summary>
        private static string ReadString(BinaryReader _read)
        {
            int length = _read.ReadByte();
            char[] buffer = new char[length];
            for (int i = 0; i < length; i++)
            {
                buffer[i] = (char)_read.ReadInt16();
            }
            return new string(buffer);
        }
    }
}
