/*
 * Runs the whole program once in a shared fixture and records what happened, so the tests only
 * read the results. StartRun wraps the calc and draw actions to count frames and capture the
 * window during the logo. Its start action then swaps in its own calc and draw and deactivates the
 * window for five draws. It then reactivates the window and closes it at the sixty-first calc.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using Zenvatro;
using Zenvatro.DXManager;
using Zenvatro.Generic;

/// <summary>
/// Runs the program once as Program.Main does, with the shipped data, and a start action that
/// deactivates the window, checks the frame loop and then closes the window as a user would.
/// </summary>
public class StartRun
{
    /// <summary>
    /// InactiveCalcs starts at -1 so a run that never records it differs from one that records 0
    /// calcs.
    /// </summary>
    public int Frame, StartCalls, StartFrame, Calcs, Draws, InactiveCalcs = -1, InactiveDraws, Fps, ExecutionCounter;
    public bool MusicPlaying;
    public string Title;
    public Size ClientSize;
    public Bitmap Logo, Faded;
    public DGImage Graphic;
    public DSSound Sound;
    public Form Window;
    bool inactive;

    public StartRun()
    {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        InitializeParameters param = new InitializeParameters();
        param.BeginingAction = Start;
        param.SetMultimediaParameter();
        // Keeps the parameter's own actions so the wrappers can still call them.
        Action calc = param.CalcAction, draw = param.DrawAction;
        param.CalcAction = () =>
        {
            // Calc runs before the frame is drawn, so the window shows the frame before.
            if (Frame == 78) Logo = Capture();
            // Frame counts drawn frames; at 78 the logo is on screen, and by 140 it has faded.
            if (Frame == 140) Faded = Capture();
            calc();
        };
        param.DrawAction = () => { draw(); Frame++; };
        Core.Run(param);
        // Core.Run has returned by here; EndFlag is cleared so later code does not see the game as
        // ended.
        Core.EndFlag = false;
    }

    static Bitmap Capture()
    {
        Bitmap shot = new Bitmap(640, 480);
        using (Graphics g = Graphics.FromImage(shot))
            g.CopyFromScreen(Core.GameForm.PointToScreen(Point.Empty), Point.Empty, shot.Size);
        return shot;
    }

    void Start()
    {
        StartCalls++;
        StartFrame = Frame;
        Window = Core.GameForm;
        Title = Window.Text;
        ClientSize = Window.ClientSize;
        Graphic = GR.Data[0];
        Sound = SE.Data[0];
        BGM.Number = 0;
        BGM.Play();
        MusicPlaying = BGM.Playing;
        Core.Calc = Calc;
        Core.Draw = Draw;
        Devices.Raise(Window, "OnDeactivate", EventArgs.Empty);
        inactive = true;
    }

    void Draw()
    {
        DG.Clear(unchecked((int)0xFF000000));
        Draws++;
        // Counts draws while inactive. After the fifth, it records the calc count, which is 0 if
        // no calc ran, and activates the window again.
        if (inactive && ++InactiveDraws == 5)
        {
            InactiveCalcs = Calcs;
            inactive = false;
            Devices.Raise(Window, "OnActivated", EventArgs.Empty);
        }
    }

    void Calc()
    {
        switch (Calcs++)
        {
            case 0:
                // The next frame resets the display idle timer.
                typeof(Core).GetField("cnt", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, 1);
                break;
            case 1:
                // Reads back the counter one frame after it was set to 1.
                ExecutionCounter = (int)Devices.Field(typeof(Core), "cnt");
                break;
            case 60:
                Fps = Core.FPS;
                // Closing at calc 60 leaves Calcs at 61, since the switch used the old value after
                // the increment.
                Window.Close();
                break;
            case 300:
                // Ends the loop through EndFlag if closing the window has not stopped it by calc
                // 300.
                Core.EndFlag = true;
                break;
        }
    }
}

public class StartTests : IClassFixture<StartRun>
{
    readonly StartRun run;

    public StartTests(StartRun run) { this.run = run; }

    [Fact]
    public void StartShowsTheLogoLoadsTheDataAndReachesTheStartAction()
    {
        Assert.Equal("μGCL", run.Title);
        Assert.Equal(new Size(640, 480), run.ClientSize);
        // The whole 368x116 logo is centred at (319, 240), then faded to black.
        Assert.Equal(Color.White.ToArgb(), run.Logo.GetPixel(319, 240).ToArgb());
        Assert.Equal(Color.White.ToArgb(), run.Logo.GetPixel(136, 183).ToArgb());
        Assert.Equal(Color.White.ToArgb(), run.Logo.GetPixel(501, 296).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), run.Logo.GetPixel(134, 240).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), run.Logo.GetPixel(319, 180).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), run.Faded.GetPixel(319, 240).ToArgb());
        Assert.True(run.MusicPlaying);
        Assert.Equal(1, run.StartCalls);
        Assert.InRange(run.StartFrame, 150, 160);
        Assert.Equal(32, run.Graphic.iW);
    }

    [Fact]
    public void UserCloseEndsTheLoopAndEverythingIsDisposed()
    {
        Assert.Equal(61, run.Calcs);
        Assert.True(run.Graphic.Tex.IsDisposed);
        Assert.True(((SharpDX.DisposeBase)Devices.Field(typeof(DSSound), "se", run.Sound)).IsDisposed);
        Assert.True(run.Window.IsDisposed);
        Assert.False(BGM.Playing);
    }

    [Fact]
    public void FrameLoopSwitchesActionsPacesFramesAndResetsTheIdleTimer()
    {
        Assert.InRange(run.Fps, 4500, 6100);
        Assert.Equal(3540, run.ExecutionCounter);
        // Draws outnumber calcs because five frames were drawn with no calc.
        Assert.True(run.Draws > run.Calcs);
    }

    [Fact]
    public void InactiveWindowStillDrawsButSkipsCalc()
    {
        Assert.Equal(0, run.InactiveCalcs);
        Assert.Equal(5, run.InactiveDraws);
    }
}
