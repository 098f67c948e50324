// Stand-in for SharpDX.Direct3D9: DirectX 9 cannot run here. Only the members that TeltaTor calls,
// under the real names. The device draws its quads into a back buffer with GDI+, and Present shows
// that back buffer on the window. Every blend mode draws as plain alpha blending.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D9
{
    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { Multithreaded = 0x4, HardwareVertexProcessing = 0x40 }
    public enum Format { A8R8G8B8 = 21, X8R8G8B8 = 22 }
    public enum SwapEffect { Discard = 1 }
    [Flags] public enum PresentInterval { One = 1, Immediate = int.MinValue }
    [Flags] public enum Usage { None = 0, RenderTarget = 1 }
    public enum Pool { Default = 0, Managed = 1 }
    [Flags] public enum LockFlags { None = 0, Discard = 0x2000 }
    [Flags] public enum ClearFlags { Target = 1 }
    public enum PrimitiveType { TriangleStrip = 5 }
    [Flags] public enum VertexFormat { PositionRhw = 0x4, Diffuse = 0x40, Texture1 = 0x100 }
    public enum RenderState { SourceBlend = 19, DestinationBlend = 20, AlphaBlendEnable = 27, BlendOperation = 171 }
    public enum Blend { One = 2, SourceAlpha = 5, InverseSourceAlpha = 6 }
    public enum BlendOperation { Add = 1, Subtract = 2, ReverseSubtract = 3, Minimum = 4, Maximum = 5 }
    public enum TextureStage { AlphaOperation = 4 }
    public enum TextureOperation { Modulate = 4 }

    public struct PresentParameters
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
        public Format BackBufferFormat;
        public SwapEffect SwapEffect;
        public IntPtr DeviceWindowHandle;
        public bool Windowed;
        public PresentInterval PresentationInterval;
    }

    public struct SurfaceDescription
    {
        public int Width;
        public int Height;
    }

    public class Direct3D : DisposeBase
    {
        protected override void Dispose(bool disposing) { }
    }

    public class Device : DisposeBase
    {
        private readonly Control window;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private PresentParameters parameters;
        private Bitmap backBuffer;
        private Graphics graphics;
        private Texture texture;

        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
            window = Control.FromHandle(controlHandle);
            Reset(presentParameters);
        }

        public VertexFormat VertexFormat { get; set; }

        public void Reset(params PresentParameters[] presentParameters)
        {
            parameters = presentParameters[0];
            Dispose(true);
            backBuffer = new Bitmap(parameters.BackBufferWidth, parameters.BackBufferHeight, PixelFormat.Format32bppArgb);
            graphics = Graphics.FromImage(backBuffer);
            // Direct3D samples the nearest texel unless told otherwise.
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
        }

        public void SetRenderState(RenderState state, bool enable) { }

        public void SetRenderState(RenderState state, int value) { }

        public void SetTextureStageState(int stage, TextureStage type, TextureOperation textureOperation) { }

        public void SetTexture(int sampler, BaseTexture texture)
        {
            this.texture = texture as Texture;
        }

        public void Clear(ClearFlags clearFlags, RawColorBGRA color, float zdepth, int stencil)
        {
            graphics.Clear(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        public void BeginScene() { }

        public void EndScene() { }

        /// <summary>
        /// Draws a two-triangle strip as one quad. Vertices are read as the PositionRhw, Diffuse,
        /// Texture1 layout: x, y, z, rhw, colour, tu, tv.
        /// </summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, int primitiveCount, T[] data) where T : struct
        {
            int stride = Marshal.SizeOf(typeof(T));
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr p = handle.AddrOfPinnedObject();
                Func<int, int, float> read = (vertex, offset) => BitConverter.ToSingle(BitConverter.GetBytes(Marshal.ReadInt32(p, vertex * stride + offset)), 0);
                PointF[] corners = new PointF[4];
                for (int i = 0; i < 4; i++) corners[i] = new PointF(read(i, 0), read(i, 4));
                Color color = Color.FromArgb(Marshal.ReadInt32(p, 16));
                if (texture == null)
                {
                    using (SolidBrush brush = new SolidBrush(color))
                        graphics.FillPolygon(brush, new[] { corners[0], corners[1], corners[3], corners[2] });
                    return;
                }
                // Direct3D does not draw a texture that is still locked.
                if (texture.Locked != null) return;
                Bitmap image = texture.Image;
                RectangleF source = RectangleF.FromLTRB(read(0, 20) * image.Width, read(0, 24) * image.Height, read(3, 20) * image.Width, read(3, 24) * image.Height);
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    // The diffuse colour and alpha multiply the texture's.
                    attributes.SetColorMatrix(new ColorMatrix { Matrix00 = color.R / 255f, Matrix11 = color.G / 255f, Matrix22 = color.B / 255f, Matrix33 = color.A / 255f });
                    // libgdiplus takes only the corner of the source in the parallelogram overload and
                    // does not enlarge in the rectangle one, so the source is drawn at its own size and
                    // the transform carries it onto the quad.
                    Rectangle area = Rectangle.Round(new RectangleF(PointF.Empty, source.Size));
                    using (Matrix transform = new Matrix(area, new[] { corners[0], corners[1], corners[2] }))
                        graphics.Transform = transform;
                    graphics.DrawImage(image, area, source.X, source.Y, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                    graphics.ResetTransform();
                }
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// With PresentInterval.One, waits for the next 1/60 s first, as a 60 Hz display would.
        /// </summary>
        public void Present()
        {
            if (parameters.PresentationInterval == PresentInterval.One)
            {
                long period = Stopwatch.Frequency / 60;
                long next = (clock.ElapsedTicks / period + 1) * period;
                while (clock.ElapsedTicks < next) Thread.Sleep(1);
            }
            using (Graphics target = window.CreateGraphics())
                target.DrawImageUnscaled(backBuffer, 0, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (graphics == null) return;
            graphics.Dispose();
            backBuffer.Dispose();
        }
    }

    public class BaseTexture : DisposeBase
    {
        protected override void Dispose(bool disposing) { }
    }

    /// <summary>
    /// Keeps its pixels in a bitmap: what is written between LockRectangle and UnlockRectangle
    /// becomes its image.
    /// </summary>
    public class Texture : BaseTexture
    {
        internal readonly Bitmap Image;
        internal BitmapData Locked;

        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool)
        {
            Image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        }

        public DataRectangle LockRectangle(int level, LockFlags flags, out DataStream stream)
        {
            Locked = Image.LockBits(new Rectangle(0, 0, Image.Width, Image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            stream = new DataStream(Locked.Scan0, Locked.Stride * Locked.Height, true, true);
            return new DataRectangle(Locked.Scan0, Locked.Stride);
        }

        public void UnlockRectangle(int level)
        {
            Image.UnlockBits(Locked);
            Locked = null;
        }

        public SurfaceDescription GetLevelDescription(int level)
        {
            return new SurfaceDescription { Width = Image.Width, Height = Image.Height };
        }

        protected override void Dispose(bool disposing)
        {
            Image.Dispose();
        }
    }
}
