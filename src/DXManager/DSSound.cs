using System;

namespace Zenvatro.DXManager {

    /// <summary>
    /// Lightweight sound wrapper for DirectSound
    /// </summary>
    public sealed class DSSound : IDisposable {
        private SharpDX.DirectSound.SecondarySoundBuffer se;
        private int _volume = 100;

        /// <summary>
        /// Device for DirectSound.
        /// </summary>
        private static SharpDX.DirectSound.DirectSound dev;

        /// <summary>
        /// PlayFlag.
        /// </summary>
        private bool Flag;

        /// <summary>
        /// Sound system enabled.
        /// </summary>
        private bool Exist;

        #region Constructors
        /// <summary>
        /// Create dummy instance
        /// </summary>
        public DSSound() {
            se = null;
            Flag = false;
            Exist = false;
        }

        /// <summary>
        /// Create instance by file name.
        /// </summary>
        /// <param name="FileName">wav file. PCM, 44.1KHz, 16bit-stereo (CD quality) only.</param>

        public DSSound(string FileName) : this(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(FileName))) {
        }

        /// <summary>
        /// Create instance by wave stream.
        /// </summary>
        /// <param name="Source">wav format Data Source Stream. PCM, 44.1KHz, 16bit-stereo (CD quality) only.</param>
        public DSSound(System.IO.Stream Source) {
            SharpDX.DirectSound.SoundBufferDescription buffer_description = new SharpDX.DirectSound.SoundBufferDescription();
            buffer_description.Flags = SharpDX.DirectSound.BufferFlags.GlobalFocus | SharpDX.DirectSound.BufferFlags.ControlVolume | SharpDX.DirectSound.BufferFlags.ControlPan | SharpDX.DirectSound.BufferFlags.GetCurrentPosition2;

            // Skips a fixed 44-byte wave header; the format is not read, so the file must already
            // be 44.1 kHz 16-bit stereo PCM.
            Source.Seek(44, System.IO.SeekOrigin.Begin);
            buffer_description.Format = new SharpDX.Multimedia.WaveFormat(44100, 2);
            // Everything after the header becomes one buffer, sized from the stream length, so the
            // stream must be seekable.
            int bs = (int)Source.Length - (int)Source.Position;
            buffer_description.BufferBytes = bs;
            byte[] buffer = new byte[bs];
            Source.Read(buffer, 0, bs);
            try {
                // Needs DirectSoundDevice set first; any failure leaves a silent instance whose
                // Play and Stop do nothing.
                se = new SharpDX.DirectSound.SecondarySoundBuffer(dev, buffer_description);
                se.Write<byte>(buffer, 0, bs, 0, SharpDX.DirectSound.LockFlags.None);
                // Squared attenuation from the global level only; this sound's own volume is
                // applied once Volume is set. SEVol 90 gives -100.
                se.Volume = -(100 - DS.SEVol) * (100 - DS.SEVol);
                Exist = true;
            } catch {
                Exist = false;
            }
        }
        #endregion
        #region Preparing

        /// <summary>
        /// Set sound play flag. When called play method, the sound will play.
        /// </summary>
        public void Stand() {
            Flag = true;
        }

        /// <summary>
        /// Sound return to first and play
        /// </summary>
        public void Play() {
            if (!Flag) return;
            Flag = false;
            // The flag is cleared even when nothing can sound, so one Stand allows at most one
            // Play.
            if (!Exist || DS.SEVol == 0) return;
            se.Stop();
            // Rewinds so a sound that is still playing restarts from the beginning.
            se.CurrentPosition = 0;
            se.Play(0, SharpDX.DirectSound.PlayFlags.None);
        }

        /// <summary>
        /// Stop playing
        /// </summary>
        public void Stop() {
            if (!Exist || DS.SEVol == 0) return;
            se.Stop();
        }
        #endregion

        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose() {
            if (se == null) return;
            try { se.Stop(); } catch { }
            se.Dispose();
        }

        internal static SharpDX.DirectSound.DirectSound DirectSoundDevice {
            set { dev = value; }
        }

        /// <summary>
        /// Get or Set StandFlag
        /// </summary>
        public bool Standing {
            get { return Flag; }
            set { Flag = value; }
        }

        /// <summary>
        /// Get or set volume of sound.
        /// </summary>
        public int Volume {
            get { return _volume; }
            set {
                // Clamped to 0..100 before it enters the formula.
                _volume = (value <= 100) ? ((0 <= value) ? value : 0) : 100;
                if (!Exist) return;
                // Buffer volume is in hundredths of a decibel, 0 loudest and -10000 quietest. Each
                // 0..100 level maps to 10000 - (100 - v)^2, the two are multiplied and scaled
                // back. Example: _volume 50, SEVol 100 gives 7500 * 10000 / 10000 - 10000 = -2500.
                se.Volume = (int)(((10000 - (100 - _volume) * (100 - _volume)) * (10000 - (100 - DS.SEVol) * (100 - DS.SEVol)) / 10000.0)) - 10000;
            }
        }
    }
}
