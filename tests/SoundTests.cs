/*
 * Checks DSSound's stand flag and volume mapping, the SE helpers acting on every loaded sound, the
 * shipped music through BGM, and DSBGM tracks that either stop at their end or loop back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using Zenvatro.DXManager;
using Zenvatro.Generic;

public class SoundTests
{
    static int BufferVolume(DSSound sound)
    {
        // Reads the sound's private buffer to see the volume actually sent to it.
        return ((SharpDX.DirectSound.SecondarySoundBuffer)Devices.Field(typeof(DSSound), "se", sound)).Volume;
    }

    [Fact]
    public void SoundPlaysOncePerStandAndClampsItsVolume()
    {
        Devices.Start();
        DSSound sound = new DSSound(Devices.Wav(4410));
        sound.Stand();
        Assert.True(sound.Standing);
        sound.Play();
        Assert.False(sound.Standing);
        sound.Volume = 150;
        // The level is clamped to 0..100; 100 reaches the buffer as 0, and 0 reaches it as -10000.
        Assert.Equal(new[] { 100, 0 }, new[] { sound.Volume, BufferVolume(sound) });
        sound.Volume = -5;
        Assert.Equal(new[] { 0, -10000 }, new[] { sound.Volume, BufferVolume(sound) });
        sound.Volume = 50;
        Assert.Equal(-2500, BufferVolume(sound));
        DS.SEVol = 90;
        sound.Volume = 50;
        // With SEVol at 90, the same level 50 reaches the buffer lower, -2575 against -2500, so
        // SEVol goes back to 100 for the rest.
        Assert.Equal(-2575, BufferVolume(sound));
        DS.SEVol = 100;
        sound.Stop();
        sound.Dispose();
        sound.Dispose();
    }

    [Fact]
    public void SoundEffectsActOnAllOfSEData()
    {
        Devices.Start();
        SE.Load();
        Assert.Single(SE.Data);
        SE.Stand(0);
        Assert.True(SE.Data[0].Standing);
        SE.Unstand(0);
        Assert.False(SE.Data[0].Standing);
        SE.Stand(0);
        // PlayAll plays the standing sound and so clears its flag.
        SE.PlayAll();
        Assert.False(SE.Data[0].Standing);
        SE.Volume = 30;
        Assert.Equal(30, SE.Data[0].Volume);
        SE.Dispose();
    }

    [Fact]
    public void MusicPlaysTheShippedTrack()
    {
        Devices.Start();
        BGM.Initialize();
        BGM.Number = 0;
        BGM.Play();
        Assert.True(BGM.Playing);
        BGM.Volume = 120;
        Assert.Equal(100, BGM.Volume);
        BGM.Stop();
        Assert.False(BGM.Playing);
        BGM.Replay();
        Assert.True(BGM.Playing);
        BGM.Dispose();
        Assert.False(BGM.Playing);
    }

    /// <summary>
    /// A 1.2 s track that stops at its end, then a 0.6 s track that loops to its start.
    /// </summary>
    [Fact]
    public void TrackLoopsUnlessItsLoopPointIsItsEnd()
    {
        Devices.Start();
        string folder = Devices.TempFolder();
        const int length = 105840;
        File.WriteAllBytes(Path.Combine(folder, "bgm"), new byte[length * 3]);
        using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(folder, "bgmd"))))
        {
            writer.Write(2);
            writer.Write("tracks");
            // Each entry is two integers and a name. The first track gives the same number twice,
            // so its loop point is its end; the second gives 0 as its loop point.
            writer.Write(length * 2); writer.Write(length * 2); writer.Write("once");
            writer.Write(length); writer.Write(0); writer.Write("loop");
        }
        DSBGM bgm = new DSBGM(Path.Combine(folder, "bgm"), Path.Combine(folder, "bgmd"));
        bgm.LoadBGM(0);
        bgm.Play();
        Stopwatch clock = Stopwatch.StartNew();
        while (bgm.Playing && clock.ElapsedMilliseconds < 3000) Thread.Sleep(10);
        Assert.False(bgm.Playing);
        Assert.False(bgm.Looped);
        // The track stops no sooner than its 1.2 s length.
        Assert.InRange(clock.ElapsedMilliseconds, 1200, 2000);
        // Played again after it stopped by itself, it plays through once more.
        bgm.Play();
        Thread.Sleep(700);
        Assert.True(bgm.Playing);
        bgm.LoadBGM(1, 0, 0, length);
        bgm.Play();
        // 1.5 s is longer than the 0.6 s track, so it is still playing only because it looped.
        Thread.Sleep(1500);
        Assert.True(bgm.Playing);
        Assert.True(bgm.Looped);
        bgm.Dispose();
    }
}
