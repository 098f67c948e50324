/*
 * Polls the keyboard through DirectInput, and optionally the mouse and one gamepad, all bound to a
 * single window, and exposes the latest snapshot through static queries. Initialize must run
 * first: it creates the devices with foreground, non-exclusive cooperation and reads an initial
 * state. GetState is then called once per frame to refresh the snapshots, re-acquire lost devices
 * and raise Core.EndFlag on Escape. Key, PadX, PadButton and MouseButton read only the stored
 * snapshots, so they reflect the last GetState call. A failure during Initialize shows a message
 * box and sets Core.EndFlag instead of rethrowing.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using SharpDX.DirectInput;

namespace Zenvatro.DXManager
{
    /// <summary>DirectInputでキーボード・マウス・ゲームパッドの入力を制御する。</summary>
    public static class DI
    {
        /// <summary>
        /// Created in Initialize and used to build every device; PadReload enumerates through it,
        /// so it must exist before any pad call.
        /// </summary>
        static DirectInput dInput = null;
        static Keyboard keyboard = null;
        static Mouse mouse = null;
        static Joystick pad = null;
        /// <summary>
        /// Set by PadReload when a device was found, and cleared by GetState when the pad cannot be
        /// re-acquired.
        /// </summary>
        static bool _padExist = false;

        /// <summary>
        /// Snapshots replaced by GetState and read by the public queries. DMouseState stays null
        /// unless the mouse is enabled, and the pad snapshots stay null until a pad is found.
        /// </summary>
        static KeyboardState DKeyState = null;
        static MouseState DMouseState = null;
        static JoystickState DPadState = null;
        /// <summary>
        /// The Buttons array of the last pad state, indexed by button number.
        /// </summary>
        static bool[] DButtonState = null;
        static Form wind;

        static bool _enabledMouse;
        static bool _enabledGamepad;
        static bool _enableEndKey = true;

        /// <summary>
        /// The keyboard is always created. The mouse is created only when MouseEnabled is true, and
        /// the pad only when GamepadEnabled is true, through PadReload, which returns false without
        /// throwing when no pad is attached.
        /// </summary>
        internal static void Initialize(Form wind, bool MouseEnabled, bool GamepadEnabled)
        {
            DI.wind = wind;
            _enabledMouse = MouseEnabled;
            _enabledGamepad = GamepadEnabled;
            try
            {
                //direct_inputデバイス宣言&初期化
                dInput = new DirectInput();
                keyboard = new Keyboard(dInput);
                // With Foreground cooperation the device delivers input only while the window is
                // active, so reads can fail after focus is lost; GetState handles that by
                // re-acquiring.
                keyboard.SetCooperativeLevel(wind.Handle, CooperativeLevel.Foreground | CooperativeLevel.NonExclusive);
                keyboard.Properties.BufferSize = 128;
                keyboard.Acquire();
                DKeyState = keyboard.GetCurrentState();
                if (_enabledMouse)
                {
                    mouse = new Mouse(dInput);
                    mouse.SetCooperativeLevel(wind.Handle, CooperativeLevel.Foreground | CooperativeLevel.NonExclusive);
                    mouse.Properties.BufferSize = 128;
                    mouse.Properties.AxisMode = DeviceAxisMode.Absolute;
                    mouse.Acquire();
                    DMouseState = mouse.GetCurrentState();
                }
                if (_enabledGamepad) PadReload();
            }
            catch (Exception Exp)
            {
                // Any exception from the setup steps lands here, including one from PadReload's
                // Acquire.
                MessageBox.Show("DirectInputがうまく初期化できませんでした。\nエラー内容：\n" + Exp.ToString(), "μGCL", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Core.EndFlag = true;
            }
        }
        /// <summary>
        /// Call only after Initialize has succeeded, because keyboard is dereferenced
        /// unconditionally.
        /// </summary>
        internal static void GetState()
        {
            try
            {
                DKeyState = keyboard.GetCurrentState();
            }
            catch (SharpDX.SharpDXException)
            {
                // Blocks, retrying Acquire every 16 ms while pumping window messages, until it
                // succeeds; with a foreground device this waits until the window is active again.
                // DKeyState keeps the previous snapshot for this frame.
                while (true)
                {
                    try
                    {
                        keyboard.Acquire();
                        break;
                    }
                    catch (SharpDX.SharpDXException)
                    {
                        System.Threading.Thread.Sleep(16);
                        Application.DoEvents();
                    }
                }
            }
            // The mouse follows the same blocking retry as the keyboard.
            if (_enabledMouse)
                try
                {
                    DMouseState = mouse.GetCurrentState();
                }
                catch (SharpDX.SharpDXException)
                {
                    while (true)
                    {
                        try
                        {
                            mouse.Acquire();
                            break;
                        }
                        catch (SharpDX.SharpDXException)
                        {
                            System.Threading.Thread.Sleep(16);
                            Application.DoEvents();
                        }
                    }
                }
            if (_enabledGamepad && _padExist)
                try
                {
                    DPadState = pad.GetCurrentState();
                    DButtonState = DPadState.Buttons;
                }
                catch (SharpDX.SharpDXException)
                {
                    // The pad gets only two tries: the first failure sets flag and waits 16 ms,
                    // and the second clears _padExist and gives up, so an unplugged pad does not
                    // freeze the loop; PadReload can find it again later.
                    bool flag = false;
                    while (true)
                    {
                        try
                        {
                            pad.Acquire();
                            break;
                        }
                        catch (SharpDX.SharpDXException)
                        {
                            if (flag)
                            {
                                _padExist = false;
                                break;
                            }
                            flag = true;
                            System.Threading.Thread.Sleep(16);
                            Application.DoEvents();
                        }
                    }
                }
            // Checks the keyboard snapshot just read, so quitting happens in the same frame Escape
            // is seen.
            if (_enableEndKey && Key(SharpDX.DirectInput.Key.Escape)) Core.EndFlag = true;
        }

        /// <summary>キーが押されているかチェックする。</summary>
        public static bool Key(Key index)
        {
            return DKeyState.IsPressed(index);
        }

        /// <summary>ゲームパッドの横入力を取得する。取得値は-32767から32767。</summary> 
        public static int PadX { get { return DPadState.X - 32767; } }

        /// <summary>ゲームパッドの縦入力を取得する。取得値は-32767から32767。</summary> 
        public static int PadY { get { return DPadState.Y - 32767; } }

        /// <summary>ゲームパッドの各ボタンの入力状態を取得する。</summary> 
        public static bool PadButton(int Number) { return DButtonState[Number]; }

        /// <summary>押されたゲームパッドボタンを取得する。</summary>
        public static IEnumerable<byte> PushedButton
        {
            get
            {
                // Scans only indices 0 to 15; for example, with buttons 0 and 3 held it yields 0
                // then 3, and buttons past 15 are never reported.
                for (byte i = 0; i < 16; i++)
                    if (DButtonState[i])
                        yield return i;
            }
        }

        /// <summary>マウスの横座標を取得する。ウィンドウを超えている場合も、座標を返す仕様となっている。</summary>
        public static int MouseX
        {
            // Reads the Windows cursor rather than the DirectInput mouse. In window mode it
            // converts screen to client coordinates; otherwise it scales by integer math,
            // multiplying before dividing, so X 960 with ProcessingWidth 640 and ClientWidth 1280
            // gives 960*640/1280 = 480.
            get
            {
                if (DG.WindowMode) return wind.PointToClient(Cursor.Position).X;
                else return Cursor.Position.X * DG.ProcessingWidth / DG.ClientWidth;
            }
        }

        /// <summary>マウスの縦座標を取得する。ウィンドウを超えている場合も、座標を返す仕様となっている。</summary>
        public static int MouseY
        {
            get
            {
                if (DG.WindowMode) return wind.PointToClient(Cursor.Position).Y;
                else return Cursor.Position.Y * DG.ProcessingHeight / DG.ClientHeight;
            }
        }

        /// <summary>マウスのボタン入力状態を取得する。（0は左クリック、1は右クリック、2は中クリック）。</summary>
        public static bool MouseButton(byte index)
        {
            // Needs the mouse enabled at Initialize; otherwise DMouseState is null.
            return DMouseState.Buttons[index];
        }

        /// <summary>
        /// Only unacquires and disposes the devices and DirectInput. The static fields keep their
        /// references, so Initialize must run again before any further use.
        /// </summary>
        internal static void Dispose()
        {
            if (keyboard != null) { keyboard.Unacquire(); keyboard.Dispose(); }
            if (mouse != null) { mouse.Unacquire(); mouse.Dispose(); }
            if (pad != null) { pad.Unacquire(); pad.Dispose(); }
            // DirectInput is disposed last, after the devices created from it.
            if (dInput != null) dInput.Dispose();
        }

        /// <summary>ゲームパッドが生成されているかを取得する。</summary>
        public static bool PadExist { get { return _padExist; } }

        /// <summary>ゲームパッドを再読込する。</summary>
        public static bool PadReload()
        {
            if (!_enabledGamepad) return false;
            // An existing pad is kept as is, so this re-enumerates only after GetState has given
            // up on the pad.
            if (_padExist) return true;
            //gamepadかjoystickを検索し、無ければ終わり
            Guid PadID = Guid.Empty;
            // Keeps the GUID of the last device listed, so with several gamepads the last one is
            // used; joysticks are searched only when no gamepad was found.
            foreach (var item in dInput.GetDevices(DeviceType.Gamepad, DeviceEnumerationFlags.AttachedOnly))
                PadID = item.InstanceGuid;
            if (PadID == Guid.Empty)
                foreach (var item in dInput.GetDevices(DeviceType.Joystick, DeviceEnumerationFlags.AttachedOnly))
                    PadID = item.InstanceGuid;
            if (PadID == Guid.Empty) _padExist = false;
            else _padExist = true;
            //あれば再設定
            if (_padExist)
            {
                // Releases the device that GetState gave up on before creating the replacement.
                if (pad != null) pad.Dispose();
                pad = new Joystick(dInput, PadID);
                pad.Properties.AxisMode = DeviceAxisMode.Absolute;
                pad.Properties.BufferSize = 128;
                pad.SetCooperativeLevel(wind.Handle, CooperativeLevel.Foreground | CooperativeLevel.NonExclusive);
                // Not guarded here, so a failed Acquire propagates to the caller.
                pad.Acquire();
                DPadState = pad.GetCurrentState();
                DButtonState = DPadState.Buttons;
            }
            return _padExist;
        }

        /// <summary>Escapeキーでの終了を有効化/無効化します。デフォルトでは有効です。</summary>
        public static bool EnableEndKey
        {
            get { return _enableEndKey; }
            set { _enableEndKey = value; }
        }
    }
}
