// Stand-in for SharpDX.DirectInput: DirectX cannot run here. Only the members that TeltaTor calls,
// under the real names. Keyboard and Mouse take their state from the key and mouse-button events of
// the window given to SetCooperativeLevel; one gamepad is always attached, centred, no button down.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpDX.DirectInput
{
    [Flags] public enum CooperativeLevel { NonExclusive = 2, Foreground = 4 }
    public enum DeviceAxisMode { Absolute = 0 }
    public enum DeviceType { Joystick = 20, Gamepad = 21 }
    public enum DeviceEnumerationFlags { AttachedOnly = 1 }
    /// <summary>Scan codes, named as System.Windows.Forms.Keys names them.</summary>
    public enum Key { Escape = 1 }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }
    }

    public class DirectInput : DisposeBase
    {
        private static readonly Guid gamepad = Guid.NewGuid();

        public IList<DeviceInstance> GetDevices(DeviceType deviceType, DeviceEnumerationFlags flags)
        {
            List<DeviceInstance> devices = new List<DeviceInstance>();
            if (deviceType == DeviceType.Gamepad) devices.Add(new DeviceInstance { InstanceGuid = gamepad });
            return devices;
        }

        protected override void Dispose(bool disposing) { }
    }

    public class ObjectProperties
    {
        public int BufferSize { get; set; }
        public DeviceAxisMode AxisMode { get; set; }
    }

    public abstract class Device : DisposeBase
    {
        protected Control Window;

        /// <summary>
        /// These properties are only stored in this stub and change nothing, unlike DirectInput,
        /// where setting them configures the device.
        /// </summary>
        public ObjectProperties Properties { get; } = new ObjectProperties();

        public void SetCooperativeLevel(IntPtr handle, CooperativeLevel level)
        {
            Window = Control.FromHandle(handle);
            Attach(true);
        }

        /// <summary>
        /// Acquire and Unacquire do nothing in this stub; in DirectInput a device must be acquired
        /// before its state can be read.
        /// </summary>
        public void Acquire() { }

        public void Unacquire() { }

        protected virtual void Attach(bool attach) { }

        protected override void Dispose(bool disposing)
        {
            if (Window != null) Attach(false);
        }
    }

    public class KeyboardState
    {
        private readonly HashSet<Key> Pressed;

        internal KeyboardState(IEnumerable<Key> pressed) { Pressed = new HashSet<Key>(pressed); }

        public bool IsPressed(Key key) { return Pressed.Contains(key); }
    }

    public class Keyboard : Device
    {
        private readonly HashSet<Key> down = new HashSet<Key>();
        private readonly HashSet<Key> typed = new HashSet<Key>();

        public Keyboard(DirectInput directInput) { }

        /// <summary>
        /// A key typed since the last call reads as pressed once, even if it is already up.
        /// </summary>
        public KeyboardState GetCurrentState()
        {
            typed.UnionWith(down);
            KeyboardState state = new KeyboardState(typed);
            typed.Clear();
            return state;
        }

        protected override void Attach(bool attach)
        {
            if (attach) { Window.KeyDown += OnKeyDown; Window.KeyUp += OnKeyUp; }
            else { Window.KeyDown -= OnKeyDown; Window.KeyUp -= OnKeyUp; }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            Key key;
            if (Enum.TryParse(e.KeyCode.ToString(), out key)) { down.Add(key); typed.Add(key); }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            Key key;
            if (Enum.TryParse(e.KeyCode.ToString(), out key)) down.Remove(key);
        }
    }

    public class MouseState
    {
        public bool[] Buttons { get; } = new bool[8];
    }

    public class Mouse : Device
    {
        private readonly bool[] down = new bool[8];

        public Mouse(DirectInput directInput) { }

        public MouseState GetCurrentState()
        {
            MouseState state = new MouseState();
            down.CopyTo(state.Buttons, 0);
            return state;
        }

        protected override void Attach(bool attach)
        {
            if (attach) { Window.MouseDown += OnMouseDown; Window.MouseUp += OnMouseUp; }
            else { Window.MouseDown -= OnMouseDown; Window.MouseUp -= OnMouseUp; }
        }

        private static int Index(MouseButtons button)
        {
            // Every button other than left and right lands on index 2 in this stub, whereas
            // DirectInput gives the middle button index 2 and the extra buttons their own indices.
            return button == MouseButtons.Left ? 0 : button == MouseButtons.Right ? 1 : 2;
        }

        private void OnMouseDown(object sender, MouseEventArgs e) { down[Index(e.Button)] = true; }

        private void OnMouseUp(object sender, MouseEventArgs e) { down[Index(e.Button)] = false; }
    }

    public class JoystickState
    {
        public int X { get; internal set; }
        public int Y { get; internal set; }
        public bool[] Buttons { get; } = new bool[128];
    }

    public class Joystick : Device
    {
        public Joystick(DirectInput directInput, Guid deviceGuid) { }

        public JoystickState GetCurrentState()
        {
            return new JoystickState { X = 32767, Y = 32767 };
        }
    }
}
