/*
 * Wraps binary file loading and saving with game-level error handling. Loads fall back to a reset
 * callback and saves retry through a dialog. A failed archive load or a missing file is reported
 * in a message box titled with Core.GameTitle, and LoadSplitData also sets Core.EndFlag so that
 * Core.Run stops.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Zenvatro.FileManger
{
    /// <summary>
    /// ファイル読み書きの手間を省きます。
    /// 静的クラスです。
    /// </summary>
    public static class FileManager
    {
        /// <summary>
        /// 指定したパスのファイルが存在するとき、行動を実行します。
        /// このメソッド終了後、BinaryReaderは破棄されます。
        /// ファイルが存在しなかったとき、オプションに指定したメソッドを実行します。
        /// </summary>
        /// <param name="path">ファイルのパス(フルパス・相対パス)を指定して下さい。</param>
        /// <param name="action">実行する行動を引き数を取るメソッドとして指定して下さい。</param>
        /// <param name="reset">ファイルが存在しなかったとき行われる行動を引き数を取らないメソッドで指定して下さい。</param>
        public static void LoadFile(string path, Action<BinaryReader> action, Action reset)
        {
            // reset runs when the file is missing and also when opening the file or action throws,
            // possibly after action has already used part of the data. The reader is closed in
            // every case.
            if (!File.Exists(path)) { reset(); return; }
            BinaryReader _read = null;
            try { _read = new BinaryReader(File.OpenRead(path)); action(_read); }
            catch { reset(); }
            finally { if (_read != null) _read.Close(); }
        }
        /// <summary>
        /// 指定したパスにファイルを作成し、行動を実行します。
        /// このメソッドが終了すると、BinaryWriterは破棄されます。
        /// </summary>
        /// <param name="path">ファイルのパス(フルパス・相対パス)を指定して下さい。</param>
        /// <param name="action">実行する行動を引き数を取るメソッドとして指定して下さい。</param>
        public static void SaveFile(string path, Action<BinaryWriter> action)
        {
            BinaryWriter _write = null;
            // Each retry re-creates the file with File.Create, discarding what the failed attempt
            // wrote. Cancel leaves the loop with the partial file in place.
            while (true)
            {
                try { _write = new BinaryWriter(File.Create(path)); action(_write); }
                catch
                {
                    if(_write!=null)
                    _write.Close();
                    if (MessageBox.Show("ファイル\"" + path + "\"に正常に書き込むことができませんでした。\n" +
                        "ディスクがいっぱいでないか、ファイルが読み取り専用でないか確認して下さい。", Core.GameTitle,
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry) continue;
                }
                break;
            }
            
            if (_write != null) _write.Close();
        }
        /// <summary>
        /// 指定したパスの分割データをデータアクセスコレクションとして返します。
        /// ファイルが存在しなかったときは、ゲームを終了します。
        /// </summary>
        /// <param name="action">データアクセスコレクションを引数に受け取り、実行する行動をデリゲートで指定して下さい。</param>
        public static bool LoadSplitData(string path,Action<SplitItemCollection>action)
        {
            SplitItemCollection sic = null;
            // The collection opened from a path closes its file when the finally block disposes
            // it, so item streams must not be used after action returns. Any exception from
            // opening the file, the format check or action is reported and ends the game.
            try { sic = new SplitItemCollection(path); action(sic); }
            catch (Exception ex)
            {
                MessageBox.Show("ファイル\"" + path + "\"が存在しないか壊れているため、ゲームを開始できません。\n" + 
                    ex.ToString(),Core.GameTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                Core.EndFlag = true; return false;
            }
            finally { if (sic != null) sic.Dispose(); }
            return true;
        }
        public static bool CheckFileExist(params string[] paths)
        {
            // Stops at the first missing path and reports only that one. Unlike LoadSplitData, it
            // leaves EndFlag unchanged. Passing no paths gives true.
            foreach (var path in paths)
            {
                if (!File.Exists(path))
                {
                    MessageBox.Show("ファイル\"" + path + "\"が存在しないため、ゲームを開始できません。",Core.GameTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }
    }
}
