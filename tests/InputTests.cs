/*
 * Checks DI against key and mouse events raised on the game window. Escape ends the game only
 * while EnableEndKey is set, and the right mouse button reads as button 1. The cursor position
 * comes through in client coordinates, and the centred gamepad reads 0 with no buttons down.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SharpDX.DirectInput;
using Xunit;
using Zenvatro;
using Zenvatro.DXManager;

public class InputTests
{
    [Fact]
    public void EscapeEndsTheGameOnlyWhileTheEndKeyIsEnabled()
    {
        Form form = Devices.Start();
        DI.EnableEndKey = false;
        Devices.Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Escape));
        DI.GetState();
        Assert.True(DI.Key(Key.Escape));
        Assert.False(Core.EndFlag);
        DI.EnableEndKey = true;
        // Escape is still held, since no key-up has come yet, so the next GetState sees it with
        // the end key now enabled.
        DI.GetState();
        Assert.True(Core.EndFlag);
        Core.EndFlag = false;
        Devices.Raise(form, "OnKeyUp", new KeyEventArgs(Keys.Escape));
        DI.GetState();
        Assert.False(DI.Key(Key.Escape));
        Assert.False(Core.EndFlag);
    }

    [Fact]
    public void MouseAndGamepadAreRead()
    {
        Form form = Devices.Start();
        Devices.Raise(form, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
        DI.GetState();
        Assert.True(DI.MouseButton(1));
        Assert.False(DI.MouseButton(0));
        Assert.Equal(form.PointToClient(Cursor.Position).X, DI.MouseX);
        Assert.Equal(form.PointToClient(Cursor.Position).Y, DI.MouseY);
        // Centred axes read as 0.
        Assert.True(DI.PadReload());
        Assert.True(DI.PadExist);
        Assert.Equal(new[] { 0, 0 }, new[] { DI.PadX, DI.PadY });
        Assert.False(DI.PadButton(0));
        Assert.Empty(DI.PushedButton.ToArray());
    }
}
