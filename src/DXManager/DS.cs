/*
 * Sets up one shared DirectSound device on a window handle and hands it to the music and
 * sound-effect classes. It also holds the global volume levels they read.
 */
using System;
using SharpDX.DirectSound;
using System.Windows.Forms;

namespace Zenvatro.DXManager
{
	public static class DS
	{
		internal static DirectSound device = null;
		public static byte SEVol = 100;
		public static byte BGMVol = 80;
		internal static bool PlaySE = true;

		internal static void Initialize(Control wind)
		{
			try
			{
				device = new DirectSound();
				device.SetCooperativeLevel(wind.Handle, CooperativeLevel.Priority);
			}
			catch (Exception e)
			{
				MessageBox.Show("DirectSoundがうまく初期化できませんでした。\nエラー内容：\n" + e.ToString(), "μGCL", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// On failure an error dialog is shown and the program is flagged to end.
				Core.EndFlag = true;
			}
			// The device is passed on even after a failure. Initialize must run before any DSBGM
			// or DSSound buffer is created.
			DSBGM.DirectSoundDevice = device;
			DSSound.DirectSoundDevice = device;
		}

		internal static void Dispose()
		{
			if (device == null) { return; }
			device.Dispose();
		}
	}
}
