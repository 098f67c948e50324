/*
 * Streams background music from one raw sample file that holds its tracks back to back, through a
 * one-second looping DirectSound buffer split into two halves. LoadBGM turns a track's table entry
 * into file offsets and creates the buffer. Play fills both halves and starts Move on a task,
 * which polls the play cursor and has LoadData refill whichever half has just finished, either
 * wrapping to the loop point or ending the track. DS.Initialize must set the shared device first.
 */
using System;
using System.IO;
using SharpDX.Multimedia;
using SharpDX.DirectSound;
using System.Threading.Tasks;
using System.Threading;

namespace Zenvatro.DXManager
{
	public sealed class DSBGM:IDisposable
	{
		internal struct BGMData
		{
			public int LoopPoint;
			public int EndPoint;
			public BGMData(int _EndPoint, int _LoopPoint)
			{
				LoopPoint = _LoopPoint;
				EndPoint = _EndPoint;
			}

			/// <summary>
			/// The table holds an Int32 count and a skipped string, then for each track its
			/// EndPoint, its LoopPoint and another skipped string.
			/// </summary>
			public static BGMData[] LoadBGMData(string FileName)
			{
				BinaryReader fs = new BinaryReader(File.OpenRead(FileName));
				BGMData[] data = new BGMData[fs.ReadInt32()];
				fs.ReadString();
				for (int i = 0; i < data.Length; i++)
				{
					data[i].EndPoint = fs.ReadInt32();
					data[i].LoopPoint = fs.ReadInt32();
					fs.ReadString();
				}
				fs.Close();
				return data;
			}
		}
		private BGMData[] bgmData;


		private FileStream StrBGM;
		private int b_Size;
		private int b_Half;
		private bool FirstBlock;

		/// <summary>
		/// These are byte offsets into the sample file: pPoint is the next read position, bPoint
		/// the track's start, ePoint its end and lPoint the loop target.
		/// </summary>
		int pPoint, bPoint, ePoint, lPoint;

		Task pMove = null;
		bool StopFlag = false;
		bool _loopFlag = false;

		int _volume = 100;
		static DirectSound dev;
		SecondarySoundBuffer _music;
		bool _Playing;

		WaveFormat W;
		bool BGMExist;
		int _number = -1;

		internal DSBGM()
		{
			BGMExist = false;
		}

		public DSBGM(string SourcePath, string Datapath)
		{
			_volume = 10000;
			_Playing = false;
			_music = null;
			bgmData = BGMData.LoadBGMData(Datapath);
			lPoint = 0;
			StrBGM = new FileStream(SourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, 8, true);

			GetWaveFormat();
			// At 44100 Hz stereo with the default 16-bit samples this is 176400 bytes, one second
			// of sound, so each half holds 88200 bytes.
			b_Size = W.AverageBytesPerSecond;
			b_Half = b_Size / 2;

			BGMExist = true;
			_loopFlag = false;
		}

		public void LoadBGM(int bgmNumber)
		{
			if (!BGMExist) { return; }
			_Playing = false;
			StopFlag = false;
			if (_music != null) { _music.Stop(); }
			// Waiting lets the polling task see _Playing false and exit before the buffer it reads
			// is disposed.
			if (pMove != null) { pMove.Wait(); }
			if (_music != null) { _music.Dispose(); }
			_volume = 100;
			_music = new SecondarySoundBuffer(dev, new SoundBufferDescription() { Format = W, Flags = BufferFlags.GetCurrentPosition2 | BufferFlags.GlobalFocus | BufferFlags.ControlPan | BufferFlags.ControlVolume, BufferBytes = b_Size });
			// Each level becomes 10000 minus the square of its distance from 100, and the product
			// is scaled back and shifted into hundredths of a decibel. For example, _volume 100
			// and BGMVol 80 give 9600 - 10000 = -400.
			_music.Volume = (int)((double)(10000 - ((100 - _volume) * (100 - _volume))) *  (10000 - ((100 - DS.BGMVol) * (100 - DS.BGMVol))) / 10000) - 10000;
			bPoint = 0;
			_number = bgmNumber;
			// A track starts at the sum of the EndPoint of every earlier track, and its loop and
			// end points count from that start.
			for (int i = 0; i < bgmNumber; i++) { bPoint += bgmData[i].EndPoint; }
			lPoint = bPoint + bgmData[bgmNumber].LoopPoint;
			ePoint = bPoint + bgmData[bgmNumber].EndPoint;
			pPoint = bPoint;
		}

		public void LoadBGM(int bgmNumber, int begin, int loop, int end)
		{
			if (!BGMExist) { return; }
			_Playing = false;
			StopFlag = false;
			try { _music.Stop(); } catch { }
			if (pMove != null) { pMove.Wait(); }
			if (_music != null) { _music.Dispose(); }
			_volume = 100;
			_music = new SecondarySoundBuffer(dev, new SoundBufferDescription() { Format = W, Flags = BufferFlags.GetCurrentPosition2 | BufferFlags.GlobalFocus | BufferFlags.ControlPan | BufferFlags.ControlVolume, BufferBytes = b_Size });
			_music.Volume = (int)((double)(10000 - ((100 - _volume) * (100 - _volume))) * (10000 - ((100 - DS.BGMVol) * (100 - DS.BGMVol))) / 10000) - 10000;
			bPoint = 0;
			_number = bgmNumber;
			for (int i = 0; i < bgmNumber; i++) { bPoint += bgmData[i].EndPoint; }
			// Here begin, loop and end are offsets from the track's start and replace the table's
			// points.
			bPoint += begin;
			lPoint = bPoint + loop;
			ePoint = bPoint + end;
			pPoint = bPoint;
		}

		void GetWaveFormat()
		{
			W = new WaveFormat(44100, 2);
		}

		public void Dispose()
		{
			if (!BGMExist) { return; }
			_Playing = false;
			if (pMove != null) { pMove.Wait(); }
			if (_music != null)
			{
				try
				{
					_music.Stop();
					_music.Dispose();
				}
				catch { }
				_music = null;
			}
			if (StrBGM == null) { return; }
			StrBGM.Close();
		}

		public void Play()
		{
			if (!BGMExist) { return; }
			if (_Playing) { return; }
			FirstBlock = true;
			StopFlag = false;
			_Playing = true;
			pPoint = bPoint;
			StrBGM.Seek(pPoint, SeekOrigin.Begin);
			LoadData(0);
			LoadData(1);

			try
			{
				_music.CurrentPosition = 0;
				_music.Play(0, PlayFlags.Looping);
			}
			catch
			{
				_Playing = false;
				return;
			}

			pMove = Task.Factory.StartNew(() => Move());
		}

		public void RePlay()
		{
			if (!BGMExist) { return; }
			if (_Playing) { return; }
			_Playing = true;
			try
			{
				_music.Play(0, PlayFlags.Looping);
			}
			catch
			{
				_Playing = false;
			}
			pMove = Task.Factory.StartNew(() => Move());
		}

		public void Stop()
		{
			if (!BGMExist) { return; }
			// Clearing _Playing ends the Move loop on its next pass, while the buffer and file
			// position are kept for RePlay.
			_Playing = false;
			try { _music.Stop(); } catch { }
		}

		public int Volume
		{
			get { return _volume; }
			set
			{
				_volume = value <= 100 ? 0 <= value ? value : 0 : 100;
				if (!BGMExist || _music == null) { return; }
				_music.Volume = (int)((double)(10000 - ((100 - _volume) * (100 - _volume))) * (10000 - ((100 - DS.BGMVol) * (100 - DS.BGMVol))) / 10000) - 10000;
			}
		}

		public bool Playing
		{
			get { return _Playing; }
		}

		public int LoadedBGMNumber
		{
			get { return _number; }
		}
		public bool Looped
		{
			get { return _loopFlag; }
		}
		
		private void Move()
		{
			int curPoint = 0, dPoint = 0;
			while (_Playing)
			{
				_music.GetCurrentPosition(out dPoint, out curPoint);
				// While FirstBlock is true, half 0 is playing, so once the cursor passes the
				// midpoint half 0 is free to refill.
				if (FirstBlock)
				{
					if (curPoint > b_Half)
					{
						if (StopFlag) { Stop(); }
						else
						{
							FirstBlock = false;
							LoadData(0);
						}
					}
					else
					{
						Thread.Sleep(1);
					}
				}
				else
				{
					if (curPoint < b_Half)
					{
						if (StopFlag) { Stop(); }
						else
						{
							FirstBlock = true;
							LoadData(1);
						}
					}
					else
					{
						Thread.Sleep(1);
					}
				}
			}
		}
		private void LoadData(int OffsetPoint)
		{
			var data = new byte[b_Half];
			pPoint += b_Half;
			if (pPoint >= ePoint)
			{
				// If the half would overrun the end by 87200 of its 88200 bytes, endLoc is 1000,
				// so only the track's last 1000 bytes are read here.
				int endLoc = b_Half - (pPoint - ePoint);
				StrBGM.Read(data, 0, endLoc);
				// When the end equals the loop point, the track does not loop. The unread rest
				// stays zero; the next pass reads nothing and writes a silent half, and Move stops
				// when the cursor reaches it, after the last bytes have played.
				if (ePoint == lPoint)
				{
					StopFlag = endLoc == 0;
					pPoint = StopFlag ? bPoint : ePoint;
				}
				else
				{
					_loopFlag = true;
					// In that example the other 87200 bytes come from the loop point, so pPoint
					// becomes lPoint + 87200.
					pPoint = lPoint + b_Half - endLoc;
					StrBGM.Seek(lPoint, SeekOrigin.Begin);
					StrBGM.Read(data, endLoc, b_Half - endLoc);
				}
			}
			else
			{
				StrBGM.Read(data, 0, b_Half);
			}
			// An offset of 0 fills the buffer's first half and 1 fills its second.
			_music.Write(data, 0, b_Half, b_Half * OffsetPoint, LockFlags.None);
		}

		internal static DirectSound DirectSoundDevice
		{
			set { dev = value; }
		}

	}
}
