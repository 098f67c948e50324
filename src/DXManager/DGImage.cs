/*
 * Builds Direct3D 9 textures in four ways: from an image file, from a stream, from a single
 * character drawn with GDI+, or as an empty render target. Every texture is created on the static
 * device, so Direct3DDevice must be set before any constructor runs. Bitmaps pass through
 * FromBitMap or FromBitMap2, and both copy pixels row by row through WriteRows. Character textures
 * read static font state set by SetFont, which all instances share.
 */
using System;


using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Zenvatro.DXManager
{
    /// <summary>
    /// DirectXで使用可能なテクスチャを表現します。
    /// </summary>
    public sealed class DGImage : IDisposable
    {
        /// <summary>
        /// Characters are drawn at FontRaito times the requested size. iW and iH are then divided
        /// back, so callers see the requested size.
        /// </summary>
        private const byte FontRaito = 2;
        private static FontFamily _font = new FontFamily("ＭＳ ゴシック");
        private static Int32 _style = 0;
        private static Pen _black = new Pen(Color.Black, 4.0f) { LineJoin = LineJoin.Round };
        private static Boolean _edge = true;
        /// <summary>
        /// These hold the centre of the sample glyph bounds measured by SetFont at size 100. Until
        /// SetFont runs they are 0, so the glyph origin sits at the bitmap centre.
        /// </summary>
        private static Single xQ = 0.0f, yQ = 0.0f;

        /// <summary>
        /// テクスチャの高さを返します
        /// </summary>
        public Int32 iH { get; private set; }
        /// <summary>
        /// テクスチャの横幅を返します
        /// </summary>
        public Int32 iW { get; private set; }

		internal static SharpDX.Direct3D9.Device Direct3DDevice
		{
			set { DGImage.dev = value; }
		}

        private SharpDX.Direct3D9.Texture tex;
        internal SharpDX.Direct3D9.Texture Tex { get { return this.tex; } }
        private static SharpDX.Direct3D9.Device dev;
        /// <summary>
        /// このテクスチャを破棄します。
        /// </summary>
        public void Dispose()
        {
            if (this.tex != null)
                this.tex.Dispose();
        }

		/// <summary>
		/// 指定したパスの画像からテクスチャを作成します
		/// </summary>
		/// <param name="path">画像ファイルのパス</param>
		public DGImage(String path)
		{
			using (System.IO.FileStream fs = System.IO.File.OpenRead(path))
			{
				// The bitmap is converted and disposed inside the using block because a
				// stream-backed GDI+ Bitmap needs its stream kept open.
				Bitmap bmp = new Bitmap(fs);
				this.tex = FromBitMap(bmp);
				this.iH = bmp.Height;
				this.iW = bmp.Width;
				bmp.Dispose();
			}
		}
		/// <summary>
		/// 指定したデータからテクスチャを作成します
		/// </summary>
		public DGImage(System.IO.Stream Source)
		{
			// The caller owns the stream, and it is not closed here.
			Bitmap bmp = new Bitmap(Source);
			this.tex = FromBitMap(bmp);
			this.iH = bmp.Height;
			this.iW = bmp.Width;
			bmp.Dispose();
		}
		/// <summary>
		/// 指定した文字と大きさの画像からテクスチャを作成します
		/// </summary>
		/// <param name="Source">テクスチャにしたい文字</param>
		/// <param name="size">文字の大きさ</param>
		public DGImage(Char Source, Byte size)
		{
			// With size 16: size2 = 32, height = ceil(16*1.2)*2 = 40, ftsize = 26. The origin is
			// shifted by the measured glyph centre, scaled from 100 down to ftsize, so the glyph
			// sits near the middle of the bitmap.
			Int32 size2 = size * FontRaito;
			Int32 height = (Int32)Math.Ceiling((size2 / 2.0) * 1.2f) * 2;
			Single ftsize = size2 - 6;
            PointF point = new PointF((float)(size2 / 2.0 - (xQ * ftsize) / 100), (float)(height / 2.0 - (yQ * ftsize) / 100));
			GraphicsPath d = new GraphicsPath();
			d.AddString(
				Source.ToString(),
				_font,
				_style,
				ftsize,
				point,
				new StringFormat()
				);
			Bitmap bmp = new Bitmap(size2, height, PixelFormat.Format32bppArgb);
			Graphics g = Graphics.FromImage(bmp);
			// With edging, the path is drawn with the 4-pixel black pen and then filled white over
			// it, which leaves a white glyph with a black border.
			if (_edge)
				g.DrawPath(_black, d);
			else
				g.Clear(Color.FromArgb(0, 255, 255, 255));
			g.FillPath(Brushes.White, d);
			g.Dispose();
			d.Dispose();
			// Continuing the example: 40/2 gives iH = 20, and 32/2 gives iW = 16.
			this.iH = bmp.Height / FontRaito;
			this.iW = bmp.Width / FontRaito;
			// Without edging, FromBitMap2 turns every pixel white, so only the alpha channel
			// carries the glyph shape.
			this.tex = _edge ? FromBitMap(bmp) : FromBitMap2(bmp);
			bmp.Dispose();
		}
		/// <summary>
		/// 指定した大きさの空のテクスチャを作成します
		/// </summary>
		public DGImage(Int32 Width, Int32 Height)
		{
			// iW and iH are read back from the created level 0, not from the arguments.
			this.tex = new SharpDX.Direct3D9.Texture(DGImage.dev, Width, Height, 1, SharpDX.Direct3D9.Usage.RenderTarget, SharpDX.Direct3D9.Format.A8R8G8B8, SharpDX.Direct3D9.Pool.Default);
			var desc = this.tex.GetLevelDescription(0);
			this.iH = desc.Height;
			this.iW = desc.Width;
		}

		private static SharpDX.Direct3D9.Texture FromBitMap(Bitmap Source)
		{
			lock (Source)
			{
				// Locking as Format32bppArgb gives 4 bytes per pixel, matching the A8R8G8B8
				// texture layout.
				BitmapData bitmapData = Source.LockBits(new Rectangle(0, 0, Source.Width, Source.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

				SharpDX.Direct3D9.Texture tex = new SharpDX.Direct3D9.Texture(DGImage.dev, Source.Width, Source.Height, 1, SharpDX.Direct3D9.Usage.None, SharpDX.Direct3D9.Format.A8R8G8B8, SharpDX.Direct3D9.Pool.Managed);
				WriteRows(tex, bitmapData);
				Source.UnlockBits(bitmapData);
				return tex;
			}
		}
		private static SharpDX.Direct3D9.Texture FromBitMap2(Bitmap Source)
		{
			lock (Source)
			{
				var bmpdata = Source.LockBits(new Rectangle(0, 0, Source.Width, Source.Height), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				SharpDX.Direct3D9.Texture tex = new SharpDX.Direct3D9.Texture(DGImage.dev, Source.Width, Source.Height, 1, SharpDX.Direct3D9.Usage.None, SharpDX.Direct3D9.Format.A8R8G8B8, SharpDX.Direct3D9.Pool.Managed);
				unsafe
				{
					byte* C = (byte*)bmpdata.Scan0.ToPointer();
					int len = bmpdata.Stride * bmpdata.Height;
					// In Format32bppArgb memory the byte order is B, G, R, A. Setting the first
					// three bytes of each pixel to 255 makes it white and keeps its alpha.
					// Stride*Height covers the whole locked buffer.
					for (int i = 0; i < len; i += 4)
					{
						C[i] = byte.MaxValue;
						C[i + 1] = byte.MaxValue;
						C[i + 2] = byte.MaxValue;
					}
				}
				WriteRows(tex, bmpdata);
				Source.UnlockBits(bmpdata);
				return tex;
			}
		}

		/// <summary>
		/// Writes each bitmap row at its own texture row pitch, which may be wider than the bitmap
		/// stride, and unlocks the texture.
		/// </summary>
		private static void WriteRows(SharpDX.Direct3D9.Texture tex, BitmapData data)
		{
			SharpDX.DataStream ds;
			SharpDX.DataRectangle rect = tex.LockRectangle(0, SharpDX.Direct3D9.LockFlags.Discard, out ds);
			for (int y = 0; y < data.Height; y++)
			{
				// The row offset is computed in long so large pitch*row products cannot overflow
				// int.
				ds.Position = (long)y * rect.Pitch;
				ds.WriteRange(data.Scan0 + y * data.Stride, data.Stride);
			}
			ds.Dispose();
			tex.UnlockRectangle(0);
		}

		/// <summary>
		/// 文字テクスチャに関する設定をします
		/// </summary>
		public static void SetFont(String FontFace, FontStyle Style, Boolean Edging)
		{
			// This only affects character textures created afterwards; textures that already exist
			// are unchanged.
			_font = new FontFamily(FontFace);
			_style = (Int32)Style;
			_edge = Edging;
			// Four sample glyphs are added at size 100 from the origin, and the centre of their
			// combined bounds becomes xQ and yQ. For example, bounds X=10 and Width=80 give xQ =
			// 50, which shifts a 26-unit glyph left by 13.
			GraphicsPath a = new GraphicsPath();
			a.AddString(
				"Ｏ",
				_font,
				_style,
				100,
				new PointF(0, 0),
				new StringFormat()
				);
			a.AddString(
				"＾",
				_font,
				_style,
				100,
				new PointF(0, 0),
				new StringFormat()
				);
			a.AddString(
				"ｊ",
				_font,
				_style,
				100,
				new PointF(0, 0),
				new StringFormat()
				);
			a.AddString(
				"幸",
				_font,
				_style,
				100,
				new PointF(0, 0),
				new StringFormat()
				);
			RectangleF b = a.GetBounds();
			DGImage.xQ = b.X + (b.Width / 2.0f);
			DGImage.yQ = b.Y + (b.Height / 2.0f);
			a.Dispose();
		}
	}
}
