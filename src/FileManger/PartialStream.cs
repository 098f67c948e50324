using System;
using System.IO;

namespace Zenvatro.FileManger
{
    /// <summary>
    /// 指定されたストリームの特定の部分を返します。
    /// </summary>
    public sealed class PartialStream : Stream
    {
        /// <summary>
        /// Window over the base stream: _begin and _length are absolute bounds, and _position is
        /// the absolute position in the base stream.
        /// </summary>
        private Stream _base;
        private long _length;
        private long _begin;
        private long _position;
        /// <summary>
        /// 基になるストリームの特定の部分のラッパーとして、μGCL.FileManager.PartialStreamクラスのインスタンスを作成します。
        /// </summary>
        /// <param name="BaseStream">基になるストリームを指定してください。</param>
        /// <param name="BeginPosition">基になるストリームの中で有効となる部分の始端のストリーム位置を引き数に指定して下さい。</param>
        /// <param name="Length">有効部分の長さをバイト単位で指定して下さい。</param>
        public PartialStream(Stream BaseStream, long BeginPosition, long Length)
        {
            if (!BaseStream.CanSeek) throw new ArgumentException("BaseStreamに指定するストリームは、シークをサポートする必要があります。", "BaseStream");
            _base = BaseStream;
            _length = Length;
            _begin = BeginPosition;
            _position = BeginPosition;
            // The base stream's position is shared, so the constructor moves it to the start of
            // the window.
            _base.Seek(BeginPosition, SeekOrigin.Begin);
        }
        /// <summary>
        /// 基になるストリームに依存して、現在のストリームで読み取りがサポートされているかどうかを示す値を取得します。
        /// </summary>
        public override bool CanRead
        {
            get { return _base.CanRead; }
        }
        /// <summary>
        /// 基になるストリームに依存して、現在のストリームでシークがサポートされているかどうかを示す値を取得します。
        /// </summary>
        public override bool CanSeek
        {
            get { return _base.CanSeek; }
        }
        /// <summary>
        /// 基になるストリームに依存して、現在のストリームで書き込みがサポートされているかどうかを示す値を取得します。
        /// </summary>
        public override bool CanWrite
        {
            get { return _base.CanWrite; }
        }
        /// <summary>
        /// 基になるストリームにてFlushメソッドを呼び出します。
        /// </summary>
        public override void Flush()
        {
            _base.Flush();
        }
        /// <summary>
        /// 現在のストリームの長さをバイト単位で取得します。
        /// </summary>
        public override long Length
        {
            get { return _length; }
        }
        /// <summary>
        /// 現在のストリーム内における位置を取得または設定します。
        /// </summary>
        public override long Position
        {
            get { return _position - _begin; }
            // value is relative to the window. Both the cached and the base position are set to
            // begin + value, with no bounds check.
            set { _base.Position = _position = value + _begin; }
        }
        /// <summary>
        /// 現在のストリーム内の位置を設定します。
        /// </summary>
        /// <param name="offset">origin で示される参照点に基づいた、ストリーム内の新しい位置を示すバイト単位のオフセットです。</param>
        /// <param name="origin">シーク参照ポイント。 この値は SeekOrigin 型です。</param>
        /// <returns>現在のストリーム内の新しい位置。</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Current:
                    // Seeks are relative to the window: begin 100, offset 5 from Begin means base
                    // position 105, and the return value is 5.
                    return (_position = _base.Seek(_position + offset, SeekOrigin.Begin)) - _begin;
                case SeekOrigin.Begin:
                    return (_position = _base.Seek(_begin + offset, SeekOrigin.Begin)) - _begin;
                case SeekOrigin.End:
                    return (_position = _base.Seek(_begin + _length + offset, SeekOrigin.Begin)) - _begin;
                default:
                    throw new ArgumentException("引数の値が無効です。", "origin");
            }
        }
        /// <summary>
        /// 現在のストリームの長さを設定します。
        /// </summary>
        /// <param name="value">ストリームの新しい長さ。</param>
        public override void SetLength(long value)
        {
            // Changes only the window's length; the base stream is not resized.
            _length = value;
        }
        /// <summary>
        /// 基になるストリームからバイトのブロックを読み取り、そのデータを指定したバッファに書き込みます。
        /// </summary>
        /// <param name="buffer">このメソッドが戻るときに、指定されたバイトの配列を、指定したバイトオフセットの値まで置き換えた配列に設定します。 この引数は初期化されていない状態で渡されてもかまいません。</param>
        /// <param name="offset">
        /// バイトの読み取り開始位置のバイト オフセット (0 から始まるオフセット)。 offset は 0 以上で、
        /// count との合計が、バッファの長さを超えてはなりません。
        /// </param>
        /// <param name="count">ストリームから読み取る最大バイト数。</param>
        /// <returns>指定した数のバイトが、指定したバッファに読み取られます。</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Reads are cut off at the window's end using the base stream's current position:
            // begin 100, length 50, base at 140, count 20 reads 10. If another user has moved the
            // base stream, this bound is computed from that position.
            int tmp = _base.Read(buffer, offset, ((_base.Position + count) < (_begin + _length)) ? count : Math.Max(0, (int)(((_begin + _length) - _base.Position))));
            _position += tmp;
            return tmp;
        }
        /// <summary>
        /// バイトのブロックを基になるストリームにコピーし、現在のストリーム内の位置を書き込まれたバイト数だけ進めます。
        /// </summary>
        /// <param name="buffer">現在のストリームに書き込むデータが入っているバッファ。</param>
        /// <param name="offset">現在のストリームにバイトのコピーを開始する、buffer の 0 から始まるバイト オフセット。</param>
        /// <param name="count">現在のストリームに書き込むバイト数。</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writes are clipped to the window's end in the same way as Read, so bytes past the
            // end are dropped without notice.
            int tmp = ((_base.Position + count) < (_begin + _length)) ? count : (int)(((_begin + _length) - _base.Position));
            _base.Write(buffer, offset, tmp);
            _position += tmp;
        }
        /// <summary>
        /// ストリーム内の 1 バイトを読み取り、その位置を 1 バイト進めます。
        /// </summary>
        /// <returns>
        /// ストリームから読み取られた符号なしバイト キャスト済み Int32、
        /// または、読み取りが試みられた後にストリームの終端に到達した場合は -1 です。
        /// </returns>
        public override int ReadByte()
        {
            // Reads a byte only inside the window, and advances _position past it.
            int value = (_base.Position < (_begin + _length)) ? _base.ReadByte() : -1;
            if (value != -1) _position++;
            return value;
        }
        /// <summary>
        /// 現在のストリームの現在位置にバイトを書き込み、ストリーム内の現在位置を 1 バイト進めます。
        /// </summary>
        /// <param name="value">書き込むバイナリ書式文字列型の値。</param>
        public override void WriteByte(byte value)
        {
            _base.WriteByte(value);
            _position++;
            // Unlike Write, a single byte written at the end grows the window's length to cover
            // it.
            if (_base.Position > (_begin + _length)) _length = _base.Position - _begin;
        }
        /// <summary>
        /// 位置を再取得します。
        /// </summary>
        public long Reseek()
        {
            // Puts the shared base stream back at this window's cached position after another
            // reader has moved it; returns the relative position.
            return _base.Seek(_position, SeekOrigin.Begin) - _begin;
        }
    }
}
