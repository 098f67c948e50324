/*
 * Checks that in debug mode GR.Load and SE.Load read loose files from the _graphics and _se
 * folders in the parent of the current directory, ordered by their leading numbers. Outside debug
 * mode, GR.Load loads the shipped data instead.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zenvatro.Generic;

public class ResourceTests
{
    [Fact]
    public void DebugModeLoadsNumberedFilesInNumberOrder()
    {
        Devices.Start();
        string root = Devices.TempFolder();
        Directory.CreateDirectory(Path.Combine(root, "game"));
        Directory.CreateDirectory(Path.Combine(root, "_graphics"));
        Directory.CreateDirectory(Path.Combine(root, "_se"));
        File.WriteAllBytes(Path.Combine(root, "_graphics", "20a.png"), Devices.Png(2, 2).ToArray());
        File.WriteAllBytes(Path.Combine(root, "_graphics", "03z.png"), Devices.Png(3, 3).ToArray());
        File.WriteAllBytes(Path.Combine(root, "_graphics", "11.png"), Devices.Png(1, 1).ToArray());
        File.WriteAllBytes(Path.Combine(root, "_se", "01.wav"), Devices.Wav(400).ToArray());
        Environment.CurrentDirectory = Path.Combine(root, "game");
        MultimediaManager.DebugMode = true;
        try
        {
            GR.Load();
            SE.Load();
        }
        finally
        {
            MultimediaManager.DebugMode = false;
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }
        // Ordered by number, 03z, 11 and 20a give widths 3, 1 and 2.
        Assert.Equal(new[] { 3, 1, 2 }, GR.Data.Select(image => image.iW).ToArray());
        Assert.Single(SE.Data);
        GR.Load();
        Assert.Equal(32, Assert.Single(GR.Data).iW);
        GR.Dispose();
        SE.Dispose();
    }
}
