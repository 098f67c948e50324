/*
 * Runs a single-window game loop. Run builds a fixed-size form, initializes DG, DS and DI against
 * it, then loops calling the calc and draw callbacks until EndFlag becomes true, and finally
 * disposes everything. All state lives in static fields that the loop shares with the form's event
 * handlers, and those handlers run inside the loop's Application.DoEvents calls. The callbacks are
 * copied from InitializeParameters in Initialize and can be swapped later through Calc and Draw.
 * When DirectXSyncro is false, frames are paced by Environment.TickCount to 30 frames per 500 ms;
 * otherwise the loop never waits on the clock.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Zenvatro.DXManager;

namespace Zenvatro
{
    public static class Core
    {
        /// <summary>
        /// Flag values passed to SetThreadExecutionState. Only DisplayRequired is used, and each
        /// call with it resets the display idle timer.
        /// </summary>
        [Flags]
        private enum ExecutionState : uint
        {
            Null = 0,
            SystemRequired = 1,
            DisplayRequired = 2,
            Continuous = 2147483648u
        }

        [DllImport("kernel32.dll")]
        private static extern Core.ExecutionState SetThreadExecutionState(Core.ExecutionState esFlags);

        public static void Run(InitializeParameters param)
        {
            // Run works only once. Later calls return at once, even after the first run has ended,
            // because Runned is never cleared.
            if (Core.Runned)
            {
                return;
            }
            Core.Runned = true;
            Core._gameTitle = param.GameTitle;
            Core.Initialize(param);
            // If EndFlag is set before or during Initialize, BeginingAction and the loop are
            // skipped and cleanup runs straight away.
            if (Core.endFlag)
            {
                Core.Terminate();
                return;
            }
            param.BeginingAction();
            while (!Core.endFlag)
            {
                // With pacing off, every pass renders a frame. With pacing on, a frame runs only
                // once TickCount reaches nextframe, which FPSCount advances; until then the thread
                // sleeps 1 ms so it does not spin.
                if (!Core.fpsMeas || Environment.TickCount >= Core.nextframe)
                {
                    // Input and calc run only while the form is active. Draw, the DG calls and
                    // message pumping still run when it is inactive, so the form stays responsive
                    // and can be reactivated.
                    if (Core.Active)
                    {
                        DI.GetState();
                        Core.calc();
                    }
                    Core.cnt--;
                    // Every 3540 frames the display idle timer is reset so the screen does not
                    // blank during play. At the paced rate of 30 frames per 500 ms, that is every
                    // 59 seconds.
                    if (Core.cnt <= 0)
                    {
                        Core.cnt = 3540;
                        Core.SetThreadExecutionState(Core.ExecutionState.DisplayRequired);
                    }
                    DG.Begin();
                    Core.draw();
                    DG.End();
                    DG.Present();
                    Core.FPSCount();
                    // Pumping messages here delivers Activated, Deactivate, FormClosing and Resize
                    // to the handlers below, so window events can change EndFlag only between
                    // frames.
                    Application.DoEvents();
                }
                else
                {
                    System.Threading.Thread.Sleep(1);
                }
            }
            // FinishingAction runs while the form still exists, before Terminate disposes it along
            // with DG, DS and DI.
            param.FinishingAction();
            Core.Terminate();
        }

        public static bool EndFlag { get => endFlag; set => endFlag = value; }


        public static int FPS => Core.cFPS;

        public static Action Calc { get => Core.calc; set => Core.calc = value; }

        public static Action Draw { get => Core.draw; set => Core.draw = value; }

        public static Form GameForm => Core.frm;

        public static string GameTitle => Core._gameTitle;

        private static void FPSCount()
        {
            // FPSCounter cycles from 0 to 29. Each time it wraps to 0, cFPS is recomputed from the
            // last 30 frames as 3000000/(elapsed+1), which is 100 times the frame rate; for
            // example, 30 frames over 499 ms give 6000. The measurement runs even when pacing is
            // off.
            Core.FPSCounter = (Core.FPSCounter + 1) % 30;
            if (Core.FPSCounter == 0)
            {
                int num = Core.oldTime;
                Core.oldTime = Environment.TickCount;
                Core.cFPS = 3000000 / (Core.oldTime - num + 1);
                if (!Core.fpsMeas)
                {
                    return;
                }
                Core.nextframe += 16;
            }
            else
            {
                // With pacing on, nextframe advances 16 ms at counter values 0, 3, 6 … 27 (ten
                // frames) and 17 ms at the other twenty, so 30 frames span 160 + 340 = 500 ms.
                if (Core.fpsMeas && Core.FPSCounter % 3 == 0)
                {
                    Core.nextframe += 16;
                    return;
                }
                if (!Core.fpsMeas)
                {
                    return;
                }
                Core.nextframe += 17;
            }
        }

        /// <summary>
        /// Creates the form first, because DG, DS and DI are each given it. EndFlag is checked
        /// after every step so that a step which sets it stops the rest.
        /// </summary>
        private static void Initialize(InitializeParameters param)
        {
            if (Core.endFlag)
            {
                return;
            }
            Core.FormCreate(param);
            Core.wWidth = param.Width;
            Core.wHeight = param.Height;
            if (Core.endFlag)
            {
                return;
            }
            DG.Initialize(Core.frm, !param.Windowed, param.Width, param.Height, param.DirectXSyncro);
            if (Core.endFlag)
            {
                return;
            }
            DS.Initialize(Core.frm);
            if (Core.endFlag)
            {
                return;
            }
            DI.Initialize(Core.frm, param.MouseEnabled, param.GamepadEnabled);
            if (Core.endFlag)
            {
                return;
            }
            // Starting nextframe at the current tick makes the first paced frame due immediately,
            // and cnt starts the idle-timer countdown.
            Core.nextframe = Environment.TickCount;
            Core.oldTime = Core.nextframe;
            Core.cFPS = 6000;
            Core.cnt = 3540;
            // fpsMeas is the inverse of DirectXSyncro, so tick pacing is used only when
            // DirectXSyncro is false.
            Core.fpsMeas = !param.DirectXSyncro;
            // The callbacks are copied here, so changing the InitializeParameters object
            // afterwards has no effect. Calc and Draw can still replace the frame callbacks later.
            Core.calc = param.CalcAction;
            Core.draw = param.DrawAction;
            Core.closing = param.FormClosing;
            Core._active = param.FormActivate;
            Core._deactive = param.FormDeactivate;
            Application.DoEvents();
        }

        /// <summary>
        /// Builds a centered, fixed-border form whose client area is Width by Height, wires its
        /// events to the static handlers below, and shows it. A visible maximize box does not keep
        /// the form maximized, because frm_Resize undoes it.
        /// </summary>
        private static void FormCreate(InitializeParameters param)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Core.frm = new Form();
            Core.frm.SuspendLayout();
            Core.frm.MaximizeBox = param.MaximamBox;
            Core.frm.MinimizeBox = param.MinimamBox;
            Core.frm.FormBorderStyle = FormBorderStyle.FixedSingle;
            Core.frm.StartPosition = FormStartPosition.CenterScreen;
            Core.frm.Activated += new EventHandler(Core.frm_Activated);
            Core.frm.Deactivate += new EventHandler(Core.frm_Deactivate);
            Core.frm.FormClosing += new FormClosingEventHandler(Core.frm_FormClosing);
            Core.frm.Resize += new EventHandler(Core.frm_Resize);
            Core.frm.AutoScaleDimensions = new SizeF(6f, 12f);
            Core.frm.AutoScaleMode = AutoScaleMode.Font;
            Core.frm.Name = Core._gameTitle;
            Core.frm.Text = Core._gameTitle;
            if (param.Icon != null)
            {
                Core.frm.Icon = param.Icon;
            }
            // The cursor hidden here is shown again in Terminate.
            if (param.CursolHide)
            {
                Cursor.Hide();
            }
            Core.frm.ResumeLayout(false);
            // Set after the layout resumes, so that font auto-scaling does not change the client size.
            Core.frm.ClientSize = new Size(param.Width, param.Height);
            Core.frm.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// frm is checked for null because Initialize returns before FormCreate when EndFlag is
        /// already set, leaving no form to dispose.
        /// </summary>
        private static void Terminate()
        {
            if (Core.frm != null)
            {
                Core.frm.Dispose();
            }
            DG.Dispose();
            DS.Dispose();
            DI.Dispose();
            Cursor.Show();
        }

        private static void frm_Activated(object sender, EventArgs e)
        {
            Core.Active = true;
            Core._active();
        }

        private static void frm_Deactivate(object sender, EventArgs e)
        {
            Core.Active = false;
            Core._deactive();
        }

        /// <summary>
        /// A user close is cancelled and handed to the closing callback, which must set EndFlag for
        /// the loop to exit. Once EndFlag is set, and for any other close reason, the close goes
        /// ahead.
        /// </summary>
        private static void frm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!Core.endFlag && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Core.closing();
            }
        }

        /// <summary>
        /// A maximized state is never kept: the form goes back to Normal, pending messages are
        /// processed, and then DG.WindowMode is cleared.
        /// </summary>
        private static void frm_Resize(object sender, EventArgs e)
        {
            if (Core.frm.WindowState != FormWindowState.Maximized)
            {
                return;
            }
            Core.frm.WindowState = FormWindowState.Normal;
            Application.DoEvents();
            DG.WindowMode = false;
        }

        /// <summary>
        /// Empty default delegates let every callback be called before Initialize assigns the ones
        /// from InitializeParameters.
        /// </summary>
        private static Action calc = delegate()
        {
        };

        private static Action draw = delegate()
        {
        };

        private static Action closing = delegate()
        {
        };

        private static Action _active = delegate()
        {
        };

        private static Action _deactive = delegate()
        {
        };


        private static Form frm;

        private static bool Runned = false;

        /// <summary>
        /// TickCount deadline for the next paced frame. It is read and advanced only when fpsMeas
        /// is true.
        /// </summary>
        private static int nextframe;

        private static int oldTime;

        /// <summary>
        /// Measured frame rate times 100, exposed as FPS. It stays at 6000 until the first 30
        /// frames complete.
        /// </summary>
        private static int cFPS;

        private static int FPSCounter;

        private static bool endFlag = false;

        private static bool fpsMeas;

        /// <summary>
        /// Gates DI.GetState and calc in the loop. It starts true so that calc runs before the
        /// first Activated event arrives.
        /// </summary>
        private static bool Active = true;

        private static int wHeight;

        private static int wWidth;

        private static string _gameTitle;

        /// <summary>
        /// Frames left until the next reset of the display idle timer.
        /// </summary>
        private static int cnt;
    }
}
