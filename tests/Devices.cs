using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;
using Zenvatro.DXManager;

// The devices and Core are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the devices on a window of the tests' own, as Core.Initialize does.</summary>
static class Devices
{
    public static Form Start()
    {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        Form form = new Form { ClientSize = new Size(640, 480) };
        form.Show();
        DG.Initialize(form, false, 640, 480, false);
        DS.Initialize(form);
        DI.Initialize(form, true, true);
        return form;
    }

    /// <summary>Raises a window event (OnKeyDown, OnDeactivate, ...) as the window system does.</summary>
    public static void Raise(Control control, string method, EventArgs e)
    {
        control.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(control, new object[] { e });
    }

    public static object Field(Type type, string name, object target = null)
    {
        return type.GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }

    public static MemoryStream Png(int width, int height)
    {
        MemoryStream stream = new MemoryStream();
        using (Bitmap bitmap = new Bitmap(width, height)) bitmap.Save(stream, ImageFormat.Png);
        stream.Position = 0;
        return stream;
    }

    /// <summary>A WAV file as DSSound reads it: a 44-byte header, then 16-bit stereo samples.</summary>
    public static MemoryStream Wav(int bytes)
    {
        MemoryStream stream = new MemoryStream();
        stream.Write(new byte[44 + bytes], 0, 44 + bytes);
        stream.Position = 0;
        return stream;
    }

    public static string TempFolder()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(path);
        return path;
    }
}
