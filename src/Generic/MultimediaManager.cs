/*
 * Runs a frame-counted startup logo and owns the game's shared graphics, sound effect and BGM
 * resources. SetMultimediaParameter rewires an InitializeParameters so its begin hook loads the
 * logo and BGM, its calc and draw hooks play the logo animation while GR and SE load in parallel,
 * and the caller's original begin action runs once the logo ends; its finish hook disposes the
 * resources. The static counter cnt is shared by Load_Calc, which advances it, and Load_Draw,
 * which picks the animation phase from it. GR and SE read loose files from relative folders when
 * DebugMode is set, and packed split data otherwise.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zenvatro.DXManager;
using Zenvatro.FileManger;
using Zenvatro.Extension.Enumerable;
using TeltaTor.Properties;

namespace Zenvatro.Generic
{
    public static class MultimediaManager
    {
        /// <summary>
        /// Read when GR and SE load, at counter 70, so it must be set before then.
        /// </summary>
        public static bool DebugMode { get; set; }

        /// <summary>
        /// -1 has every bit set, so as a packed ARGB colour it is opaque white.
        /// </summary>
        const int White = -1;

        /// <summary>
        /// Screen centre used to lay out the logo; Load_Draw also uses twice these values as the
        /// full screen width and height.
        /// </summary>
        static int cX = 320;
        static int cY = 240;
        /// <summary>
        /// Load_Calc must capture the original BeginingAction before it is replaced by Initialize;
        /// that action runs when the logo finishes.
        /// </summary>
        public static void SetMultimediaParameter(this InitializeParameters param)
        {
            param.CalcAction = Load_Calc(param.BeginingAction);
            param.DrawAction = Load_Draw;
            param.BeginingAction = Initialize;
            param.FinishingAction = Terminate;
            // Integer halves; a 640 by 480 screen gives 320 and 240, the same as the defaults.
            cX = param.Width / 2;
            cY = param.Height / 2;
        }
        static DSSound logoSound = null;
        static DGImage logoImage = null;
        static void Initialize()
        {
            BGM.Initialize();
            // The logo resource is a split collection whose item 0 is the image and item 1 the
            // sound.
            using (SplitItemCollection col = new SplitItemCollection(new MemoryStream(Resources.logo), true))
            {
                logoImage = new DGImage(col[0].GetStream());
                logoSound = new DSSound(col[1].GetStream());
            }
        }
        /// <summary>
        /// The logo image and sound are not disposed here; Load_Calc disposes them when the logo
        /// ends.
        /// </summary>
        static void Terminate()
        {
            GR.Dispose();
            SE.Dispose();
            BGM.Dispose();
        }

        /// <summary>
        /// Shared frame counter, never reset, so the logo sequence runs once per process.
        /// </summary>
        static int cnt = 0;

        static Action Load_Calc(Action startAction)
        {
            return new Action(() =>
            {
                // Frames with the counter below 70 only count up; at counter 1 the logo sound is
                // started.
                if (cnt < 70) { if (cnt == 1) { logoSound.Stand(); logoSound.Play(); } cnt++; return; }
                else if (cnt == 70)
                {
                    cnt++;
                    // Parallel.Invoke blocks until all three actions finish. Each one adds 1, so
                    // the counter goes from 71 to 74, and the next frame continues past the check
                    // cnt < 74. The third action only advances the counter.
                    Parallel.Invoke(() => { GR.Load(); Interlocked.Increment(ref cnt); }, () => { SE.Load(); Interlocked.Increment(ref cnt); }, () => { Interlocked.Increment(ref cnt); });
                    // Escape quitting stays off from this frame until the counter has passed 74.
                    DI.EnableEndKey = false;
                    return;
                }
                else if (cnt < 74) return;
                // From 74 the counter rises once per frame: at 159 it becomes 160, so the logo
                // ends 86 frames after loading finished.
                DI.EnableEndKey = true;
                cnt++;
                // Frames past 160 rerun this branch, disposing the logo and calling startAction
                // again, so startAction is expected to switch Core.Calc away.
                if (cnt < 160) return;
                logoImage.Dispose();
                logoSound.Dispose();
                startAction();
            });
        }

        static int spinnerCnt = 0;
        /// <summary>
        /// Phases by counter: below 10 one piece zooms and fades in, 10 to 39 pieces slide apart,
        /// 40 to 69 they drop and grow into place, 70 to 84 the full logo is shown, 85 to 135 an
        /// overlay fades over it, and from 136 only the clear remains.
        /// </summary>
        static void Load_Draw()
        {
            DG.Clear(unchecked((int)0xFF000000));
            // Scale (20 - cnt) / 10 shrinks from 2.0 at counter 0 to 1.1 at counter 9, while alpha
            // cnt*25 rises from 0 to 225.
            if (cnt < 10) DG.Draw2D(logoImage, 346, 93, 22, 22, 400, 323, (float)(20d - cnt) / 10f, 0, DG.ARGB((byte)(cnt * 25)));
            else if (cnt < 40)
            {
                // dA is 1 at counter 10 and falls to 1/900 at 39, so each piece starts at cX and
                // eases out to its final offset.
                float dA = (cnt - 40) * (cnt - 40) / 900f;
                DG.Draw2D(logoImage, 1, 093, 22, 22, cX - 173 + dA * 173, cY + 023, White);
                DG.Draw2D(logoImage, 24, 070, 22, 22, cX - 150 + dA * 150, cY + 023, White);
                DG.Draw2D(logoImage, 47, 070, 22, 22, cX - 127 + dA * 127, cY + 023, White);
                DG.Draw2D(logoImage, 70, 070, 22, 22, cX - 104 + dA * 104, cY + 023, White);
                DG.Draw2D(logoImage, 93, 001, 22, 30, cX - 081 + dA * 081, cY + 027, White);
                DG.Draw2D(logoImage, 116, 001, 22, 30, cX - 058 + dA * 058, cY + 027, White);
                DG.Draw2D(logoImage, 139, 47, 68, 68, cX - 012 + dA * 012, cY + 023, 22, 22, White);
                DG.Draw2D(logoImage, 208, 47, 68, 68, cX + 057 - dA * 057, cY + 023, 22, 22, White);
                DG.Draw2D(logoImage, 277, 47, 68, 68, cX + 126 - dA * 126, cY + 023, 22, 22, White);
                DG.Draw2D(logoImage, 346, 093, 22, 22, cX + 172 - dA * 172, cY + 023, White);
            }
            else if (cnt < 70)
            {
                // dA falls from 1 at counter 40 to near 0 at 69; dB starts at (68 - 46) / 68,
                // about 0.32, drawing the 68 pixel pieces at 22 pixels to match the previous
                // phase, and grows to near 1.
                float dA = (cnt - 70) * (cnt - 70) / 900f;
                double dB = (68d - 46d * (cnt - 70) * (cnt - 70) / 900d) / 68d;
                DG.Draw2D(logoImage, 001, 001, 22, 22, cX - 173, cY - 046 + dA * 069, White);
                DG.Draw2D(logoImage, 001, 024, 22, 22, cX - 173, cY - 023 + dA * 046, White);
                DG.Draw2D(logoImage, 001, 047, 22, 22, cX - 173, cY + 000 + dA * 023, White);
                DG.Draw2D(logoImage, 001, 070, 22, 22, cX - 173, cY + 023, White);
                DG.Draw2D(logoImage, 001, 093, 22, 22, cX - 173, cY + 046 - dA * 023, White);
                DG.Draw2D(logoImage, 024, 070, 22, 22, cX - 150, cY + 023, White);
                DG.Draw2D(logoImage, 047, 001, 22, 22, cX - 127, cY - 046 + dA * 069, White);
                DG.Draw2D(logoImage, 047, 024, 22, 22, cX - 127, cY - 023 + dA * 046, White);
                DG.Draw2D(logoImage, 047, 047, 22, 22, cX - 127, cY + 000 + dA * 023, White);
                DG.Draw2D(logoImage, 047, 070, 22, 22, cX - 127, cY + 023, White);
                DG.Draw2D(logoImage, 070, 070, 22, 22, cX - 104, cY + 023, White);
                DG.Draw2D(logoImage, 093, 001, 22, 30, cX - 081, cY - 42 + dA * 069, White);
                DG.Draw2D(logoImage, 116, 001, 22, 30, cX - 058, cY - 42 + dA * 069, White);
                DG.Draw2D(logoImage, 139, 47, 68, 68, cX - 012, cY + 023, (float)dB, 0, White);
                DG.Draw2D(logoImage, 208, 47, 68, 68, cX + 057, cY + 023, (float)dB, 0, White);
                DG.Draw2D(logoImage, 277, 47, 68, 68, cX + 126, cY + 023, (float)dB, 0, White);
                DG.Draw2D(logoImage, 346, 93, 22, 22, cX + 172, cY + 046 - dA * 023, White);
            }
            else if (cnt < 85) DG.Draw2D(logoImage, 0, 0, 368, 116, cX - 1, cY, White);
            else if (cnt < 136)
            {
                DG.Draw2D(logoImage, 0, 0, 368, 116, cX - 1, cY, White);
                // Alpha cnt*5 - 425 runs from 0 at counter 85 to 250 at counter 135.
                DG.DrawS(DG.ARGB((byte)(cnt * 5 - 425), 0), 0, 0, cX * 2, cY * 2);
            }
            // During the load window the spinner's source column moves 40 pixels per counter step,
            // so its frame changes as each load finishes; it rotates 2 degrees per draw.
            if (70 <= cnt && cnt <= 74)
            {
                spinnerCnt = (spinnerCnt + 1) % 360;
                DG.Draw2D(logoImage, 121 + (cnt - 70) * 40, 116, 38, 38, cX * 2 - 140, cY * 2 - 36, (float)(Math.PI / 180 * (spinnerCnt * 2)), White);
                // Blink alpha cos(8 degrees times spinnerCnt) * 112 + 112 stays between 0 and 224.
                DG.DrawS(logoImage, 0, 115, 120, 24, cX * 2 - 140, cY * 2 - 48,
                    DG.ARGB((byte)((int)(Math.Cos((Math.PI / 180) * (spinnerCnt * 8)) * 112) + 112)));
            }
        }
    }

    /// <summary>グラフィックのリソースをまとめて利用できるクラスです。</summary>
    public static class GR
    {
        /// <summary>
        /// Null until Load runs at counter 70.
        /// </summary>
        static DGImage[] _data;
        /// <summary>グラフィックのリソースが配列になっているものです。</summary>
        public static DGImage[] Data { get { return _data; } }
        internal static void Load()
        {
            // In DebugMode the PNGs are ordered by the number in the first two characters of their
            // names, so "03x.png" sorts as 3; a name whose first two characters are not digits
            // makes int.Parse throw.
            if (MultimediaManager.DebugMode) _data = Directory
            .EnumerateFiles("../_graphics", "*.png", SearchOption.TopDirectoryOnly)
            .OrderBy(path => int.Parse(Path.GetFileNameWithoutExtension(path).Substring(0, 2)))
            .Select(path => new DGImage(path)).ToArray();
            else FileManager.LoadSplitData("./data/graphics.zenvatro",
                col => _data = col.Select(i => new DGImage(i.GetStream())).ToArray());
        }
        internal static void Dispose()
        {
            ZenvatroArrayExtension.DisposeAll(_data);
        }
    }

    /// <summary>サウンドエフェクトのリソースをまとめて利用できるクラスです。</summary>
    public static class SE
    {
        static DSSound[] _data;
        /// <summary>サウンドエフェクトのリソースが配列になっているものです。</summary>
        public static DSSound[] Data { get { return _data; } }
        /// <summary>指定IDのサウンドエフェクトのインスタンスを停止させます。</summary>
        public static void Stand(int ID) { _data[ID].Stand(); }
        /// <summary>指定IDのサウンドエフェクトのインスタンスの停止処理を解除させます。</summary>
        public static void Unstand(int ID) { _data[ID].Standing = false; }
        /// <summary>すべてのサウンドエフェクトのインスタンスのボリュームを設定します。</summary>
        public static int Volume { set { for (int i = 0; i < _data.Length; i++) _data[i].Volume = value; } }
        /// <summary>すべてのサウンドエフェクトのインスタンスを再生します。</summary>
        public static void PlayAll() { for (int i = 0; i < _data.Length; i++) _data[i].Play(); }
        internal static void Load()
        {
            // Same ordering rule as GR.Load, for WAV files in the ../_se folder.
            if (MultimediaManager.DebugMode) _data = Directory
                .EnumerateFiles("../_se", "*.wav", SearchOption.TopDirectoryOnly)
                .OrderBy(path => int.Parse(Path.GetFileNameWithoutExtension(path).Substring(0, 2)))
                .Select(path => new DSSound(path)).ToArray();
            else FileManager.LoadSplitData("./data/se.zenvatro",
                col => _data = col.Select(i => new DSSound(i.GetStream())).ToArray());
        }
        internal static void Dispose()
        {
            ZenvatroArrayExtension.DisposeAll(_data);
        }
    }

    /// <summary>BGMのリソースをまとめて利用できるクラスです。</summary>
    public static class BGM
    {
        /// <summary>
        /// Created by Initialize; every member but Dispose needs it to exist.
        /// </summary>
        static DSBGM data;
        /// <summary>再生のボリュームを設定、取得できます。</summary>
        public static int Volume { get { return data.Volume; } set { data.Volume = value; } }
        static int bgmNumber;

        /// <summary>再生を行うトラックを選択/取得できます。</summary>
        public static int Number
        {
            get { return bgmNumber; }
            set
            {
                // Stops any playback before loading the new track and does not restart it, so Play
                // must be called afterwards.
                if (data.Playing) data.Stop();
                data.LoadBGM(value);
                bgmNumber = value;
            }
        }
        /// <summary>再生中ならtrueを、なければfalseを返します。</summary>
        public static bool Playing { get { return data.Playing; } }

        /// <summary>最初からループ再生します。</summary>
        public static void Play() { data.Play(); }
        /// <summary>直前の再生状態からループ再生します。</summary>
        public static void Replay() { data.RePlay(); }
        /// <summary>再生を停止します。</summary>
        public static void Stop() { data.Stop(); }

        internal static void Initialize() { data = new DSBGM("./data/bgm.zenvatro", "./data/bgmd.zenvatro"); }
        internal static void Dispose()
        {
            // Lets Terminate run even if Initialize never created the player.
            if (data == null) return;
            data.Dispose();
        }
    }
}
