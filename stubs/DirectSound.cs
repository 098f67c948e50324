// Stand-in for SharpDX.DirectSound: DirectX cannot run here and nothing is heard. Only the members
// that TeltaTor calls, under the real names. A buffer keeps the bytes written to it, and its play
// cursor moves at the format's AverageBytesPerSecond while it plays.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SharpDX.Multimedia;

namespace SharpDX.DirectSound
{
    public enum CooperativeLevel { Priority = 2 }
    [Flags] public enum BufferFlags { ControlPan = 0x40, ControlVolume = 0x80, GlobalFocus = 0x8000, GetCurrentPosition2 = 0x10000 }
    [Flags] public enum PlayFlags { None = 0, Looping = 1 }
    [Flags] public enum LockFlags { None = 0 }

    public class DirectSound : DisposeBase
    {
        public void SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel cooperativeLevel) { }

        protected override void Dispose(bool disposing) { }
    }

    public class SoundBufferDescription
    {
        public BufferFlags Flags;
        public int BufferBytes;
        public WaveFormat Format { get; set; }
    }

    public class SecondarySoundBuffer : DisposeBase
    {
        private readonly byte[] bytes;
        private readonly int bytesPerSecond;
        private readonly int blockAlign;
        private readonly Stopwatch clock = new Stopwatch();
        private int start;
        private bool looping;

        public SecondarySoundBuffer(DirectSound dSound, SoundBufferDescription description)
        {
            bytes = new byte[description.BufferBytes];
            bytesPerSecond = description.Format.AverageBytesPerSecond;
            blockAlign = description.Format.BlockAlign;
        }

        /// <summary>
        /// Any value is kept in this stub, while DirectSound accepts only -10000 to 0, in
        /// hundredths of a decibel, and fails on others.
        /// </summary>
        public int Volume { get; set; }

        public void Write<T>(T[] data, int startIndex, int count, int bufferOffset, LockFlags flags) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            Buffer.BlockCopy(data, startIndex * size, bytes, bufferOffset, count * size);
        }

        public void Play(int priority, PlayFlags flags)
        {
            lock (clock)
            {
                start = Position();
                looping = (flags & PlayFlags.Looping) != 0;
                clock.Restart();
            }
        }

        public void Stop()
        {
            lock (clock)
            {
                start = Position();
                clock.Reset();
            }
        }

        public int CurrentPosition
        {
            set
            {
                lock (clock)
                {
                    start = value;
                    if (clock.IsRunning) clock.Restart();
                }
            }
        }

        public void GetCurrentPosition(out int currentPlayCursor, out int currentWriteCursor)
        {
            // Both cursors get the same value in this stub; in DirectSound the write cursor runs
            // ahead of the play cursor.
            lock (clock) currentPlayCursor = currentWriteCursor = Position();
        }

        /// <summary>
        /// Wraps at the end with PlayFlags.Looping; without it, playing stops there.
        /// </summary>
        private int Position()
        {
            if (!clock.IsRunning) return start;
            long position = start + clock.ElapsedTicks * bytesPerSecond / Stopwatch.Frequency / blockAlign * blockAlign;
            if (looping) return (int)(position % bytes.Length);
            if (position < bytes.Length) return (int)position;
            clock.Reset();
            return start = 0;
        }

        protected override void Dispose(bool disposing) { }
    }
}
