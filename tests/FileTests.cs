/*
 * Checks that FileManager saves a file through a writer action and reads it back through a reader
 * action. The reset action runs when the file is missing or too short to read, and shipped split
 * data reaches its action.
 */
using System;
using System.IO;
using Xunit;
using Zenvatro.FileManger;

public class FileTests
{
    [Fact]
    public void SavedFileLoadsBackAndMissingOrBrokenFilesReset()
    {
        string path = Path.Combine(Devices.TempFolder(), "save.dat");
        int resets = 0, value = 0;
        FileManager.LoadFile(path, reader => value = reader.ReadInt32(), () => resets++);
        Assert.Equal(1, resets);
        FileManager.SaveFile(path, writer => writer.Write(42));
        FileManager.LoadFile(path, reader => value = reader.ReadInt32(), () => resets++);
        Assert.Equal(new[] { 42, 1 }, new[] { value, resets });
        // Four bytes were saved, so reading eight fails and the reset runs a second time.
        FileManager.LoadFile(path, reader => reader.ReadInt64(), () => resets++);
        Assert.Equal(2, resets);
        Assert.True(FileManager.CheckFileExist(path, path));
    }

    [Fact]
    public void SplitDataIsHandedToTheAction()
    {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        int entries = 0;
        Assert.True(FileManager.LoadSplitData("./data/se.zenvatro", items => entries = items.Length));
        Assert.Equal(1, entries);
    }
}
