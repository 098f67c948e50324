using System;
using System.Windows.Forms;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;

namespace Zenvatro.DXManager
{
    /// <summary>Direct3D9で2Dの描画を制御する。</summary>
    public static class DG
    {
        /// <summary>
        /// These fields are static, so only one window can be drawn per process. Every quad is
        /// built in quad, which is Matrix3.target, and moved there by VectorTransform.
        /// </summary>
        static Direct3D d3d = null;
        static Device device = null;
        static PresentParameters pp;
        static BlendMode _blend = BlendMode.Nomal;
        static Matrix3 screen = Matrix3.Identity();
        static Vertex[] quad = new Vertex[4];
        static bool _windowMode = true;
        static int _width, _height, _clientWidth, _clientHeight;

        /// <summary>
        /// On any failure this shows a message box and sets Core.EndFlag instead of throwing, as
        /// DS and DI do.
        /// </summary>
        internal static void Initialize(Form form, bool fullScreen, int width, int height, bool syncro)
        {
            _width = width;
            _height = height;
            Matrix3.target = quad;
            try
            {
                d3d = new Direct3D();
                pp = new PresentParameters() { BackBufferFormat = Format.X8R8G8B8, SwapEffect = SwapEffect.Discard, DeviceWindowHandle = form.Handle, PresentationInterval = syncro ? PresentInterval.One : PresentInterval.Immediate };
                SetScreen(!fullScreen);
                // GR.Load creates textures on a worker thread.
                device = new Device(d3d, 0, DeviceType.Hardware, form.Handle, CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded, pp);
                SetState();
                DGImage.Direct3DDevice = device;
            }
            catch (Exception Exp)
            {
                MessageBox.Show("Direct3Dがうまく初期化できませんでした。\nエラー内容：\n" + Exp.ToString(), "μGCL", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Core.EndFlag = true;
            }
        }

        /// <summary>
        /// A window's back buffer has the game's size; full screen has the screen's, and the
        /// screen matrix scales and centres the game's size on it.
        /// </summary>
        static void SetScreen(bool windowed)
        {
            _windowMode = windowed;
            _clientWidth = windowed ? _width : Screen.PrimaryScreen.Bounds.Width;
            _clientHeight = windowed ? _height : Screen.PrimaryScreen.Bounds.Height;
            pp.Windowed = windowed;
            pp.BackBufferWidth = _clientWidth;
            pp.BackBufferHeight = _clientHeight;
            float XOffset, YOffset;
            screen.SetScreenCorrect(_width, _height, _clientWidth, _clientHeight, out XOffset, out YOffset);
        }

        /// <summary>
        /// The device's states are lost on Reset, so they are set again after it.
        /// </summary>
        static void SetState()
        {
            device.VertexFormat = VertexFormat.PositionRhw | VertexFormat.Diffuse | VertexFormat.Texture1;
            device.SetRenderState(RenderState.AlphaBlendEnable, true);
            // The vertex alpha multiplies the texture's, so ARGB's alpha fades a sprite.
            device.SetTextureStageState(0, TextureStage.AlphaOperation, TextureOperation.Modulate);
            SetBlendMode(_blend);
        }

        /// <summary>描画の合成方法を設定する。</summary>
        public static void SetBlendMode(BlendMode mode)
        {
            _blend = mode;
            device.SetRenderState(RenderState.DestinationBlend, (int)mode.Destination);
            device.SetRenderState(RenderState.SourceBlend, (int)mode.Source);
            device.SetRenderState(RenderState.BlendOperation, (int)mode.Operation);
        }

        /// <summary>ウィンドウモードかを取得・設定する。falseでフルスクリーンになる。</summary>
        public static bool WindowMode
        {
            get { return _windowMode; }
            set
            {
                if (value == _windowMode) return;
                SetScreen(value);
                device.Reset(pp);
                SetState();
            }
        }

        /// <summary>ゲームの処理上の横幅を取得する。</summary>
        public static int ProcessingWidth { get { return _width; } }

        /// <summary>ゲームの処理上の縦幅を取得する。</summary>
        public static int ProcessingHeight { get { return _height; } }

        /// <summary>表示される横幅を取得する。</summary>
        public static int ClientWidth { get { return _clientWidth; } }

        /// <summary>表示される縦幅を取得する。</summary>
        public static int ClientHeight { get { return _clientHeight; } }

        internal static void Begin() { device.BeginScene(); }

        internal static void End() { device.EndScene(); }

        internal static void Present() { device.Present(); }

        internal static void Dispose()
        {
            if (device != null) device.Dispose();
            if (d3d != null) d3d.Dispose();
        }

        /// <summary>画面を指定色(0xAARRGGBB)で塗りつぶす。</summary>
        public static void Clear(int color)
        {
            device.Clear(ClearFlags.Target, new RawColorBGRA((byte)color, (byte)(color >> 8), (byte)(color >> 16), (byte)(color >> 24)), 1.0f, 0);
        }

        /// <summary>指定した不透明度の白を返す。</summary>
        public static int ARGB(byte alpha) { return ARGB(alpha, 0xFFFFFF); }

        /// <summary>指定した不透明度と色(0xRRGGBB)を合わせた色を返す。</summary>
        public static int ARGB(byte alpha, int rgb) { return alpha << 24 | rgb & 0xFFFFFF; }

        /// <summary>画像の一部を、中心を(x, y)として描画する。</summary>
        public static void Draw2D(DGImage image, int srcX, int srcY, int srcW, int srcH, float x, float y, int color)
        {
            Draw2D(image, srcX, srcY, srcW, srcH, x, y, 1.0f, 0.0f, color);
        }

        /// <summary>画像の一部を、中心を(x, y)として回転させて描画する。</summary>
        public static void Draw2D(DGImage image, int srcX, int srcY, int srcW, int srcH, float x, float y, float angle, int color)
        {
            Draw2D(image, srcX, srcY, srcW, srcH, x, y, 1.0f, angle, color);
        }

        /// <summary>画像の一部を、中心を(x, y)として拡縮・回転させて描画する。</summary>
        public static void Draw2D(DGImage image, int srcX, int srcY, int srcW, int srcH, float x, float y, float scale, float angle, int color)
        {
            Draw(image, srcX, srcY, srcW, srcH, -srcW / 2.0f, -srcH / 2.0f, srcW, srcH, Matrix3.Scaling(scale, scale) * Matrix3.Rotation(angle) * Matrix3.Translation(x, y), color);
        }

        /// <summary>画像の一部を、中心を(x, y)として指定した大きさに伸縮させて描画する。</summary>
        public static void Draw2D(DGImage image, int srcX, int srcY, int srcW, int srcH, float x, float y, int width, int height, int color)
        {
            Draw(image, srcX, srcY, srcW, srcH, -width / 2.0f, -height / 2.0f, width, height, Matrix3.Translation(x, y), color);
        }

        /// <summary>左上を(x, y)として矩形を塗りつぶす。</summary>
        public static void DrawS(int color, int x, int y, int width, int height)
        {
            Draw(null, 0, 0, 0, 0, x, y, width, height, Matrix3.Identity(), color);
        }

        /// <summary>画像の一部を、左上を(x, y)として等倍で描画する。</summary>
        public static void DrawS(DGImage image, int srcX, int srcY, int srcW, int srcH, int x, int y, int color)
        {
            Draw(image, srcX, srcY, srcW, srcH, x, y, srcW, srcH, Matrix3.Identity(), color);
        }

        /// <summary>
        /// Texture coordinates are the source rectangle over iW and iH; the corners go through
        /// matrix and then the screen matrix.
        /// </summary>
        static void Draw(DGImage image, int srcX, int srcY, int srcW, int srcH, float left, float top, float width, float height, Matrix3 matrix, int color)
        {
            float u0 = 0, v0 = 0, u1 = 0, v1 = 0;
            if (image != null)
            {
                u0 = (float)srcX / image.iW; u1 = (float)(srcX + srcW) / image.iW;
                v0 = (float)srcY / image.iH; v1 = (float)(srcY + srcH) / image.iH;
            }
            quad[0] = new Vertex(left, top, 0, color, u0, v0);
            quad[1] = new Vertex(left + width, top, 0, color, u1, v0);
            quad[2] = new Vertex(left, top + height, 0, color, u0, v1);
            quad[3] = new Vertex(left + width, top + height, 0, color, u1, v1);
            matrix.MultiplyTo(screen);
            matrix.VectorTransform();
            device.SetTexture(0, image == null ? null : image.Tex);
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, 2, quad);
        }
    }
}
