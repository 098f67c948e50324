/*
 * Carries the settings and callbacks that Core.Run reads once at startup. The constructor fills in
 * defaults: a 640 by 480 window, a hidden cursor, no maximize or minimize box, DirectXSyncro on,
 * windowed mode, and mouse and gamepad off. Every callback property turns null into an empty
 * delegate, so Core can call the callbacks without checks.
 */
using System;
using System.Drawing;

namespace Zenvatro
{
    public class InitializeParameters
    {
        public InitializeParameters()
        {
            this.GameTitle = "μGCL";
            this._begining = delegate()
            {
            };
            this._finishing = delegate()
            {
            };
            this.Icon = null;
            this._calc = delegate()
            {
            };
            this._draw = delegate()
            {
            };
            // The default closing callback sets Core.EndFlag, so a user closing the window ends
            // the loop. A replacement must set it too, because Core cancels every user close while
            // EndFlag is false.
            this._closing = delegate()
            {
                Core.EndFlag = true;
            };
            this._active = delegate()
            {
            };
            this._deactive = delegate()
            {
            };
            this.Width = 640;
            this.Height = 480;
            this.MaximamBox = false;
            this.MinimamBox = false;
            this.CursolHide = true;
            this.DirectXSyncro = true;
            this.Windowed = true;
            this.MouseEnabled = false;
            this.GamepadEnabled = false;
        }

        public string GameTitle { get; set; }


        /// <summary>
        /// Width and Height set the form's client size and are also passed to DG.Initialize.
        /// </summary>
        public ushort Width { get; set; }


        public ushort Height { get; set; }


        public bool MaximamBox { get; set; }


        public bool MinimamBox { get; set; }


        public bool CursolHide { get; set; }


        public Icon Icon { get; set; }


        /// <summary>
        /// Runs once, after initialization succeeds and before the first frame; it is skipped when
        /// EndFlag is already set.
        /// </summary>
        public Action BeginingAction
        {
            get => this._begining;
            set => this._begining = (value ?? delegate()
            {
            });
        }


        /// <summary>
        /// Runs after the loop ends, before Core.Terminate.
        /// </summary>
        public Action FinishingAction
        {
            get => this._finishing;
            set => this._finishing = (value ?? delegate()
            {
            });
        }


        /// <summary>
        /// Called every frame while the form is active, whereas DrawAction is called every frame
        /// regardless.
        /// </summary>
        public Action CalcAction
        {
            get => this._calc;
            set => this._calc = (value ?? delegate()
            {
            });
        }


        public Action DrawAction
        {
            get => this._draw;
            set => this._draw = (value ?? delegate()
            {
            });
        }


        public Action FormClosing
        {
            get => this._closing;
            set => this._closing = (value ?? delegate()
            {
            });
        }


        public Action FormActivate
        {
            get => this._active;
            set => this._active = (value ?? delegate()
            {
            });
        }


        public Action FormDeactivate
        {
            get => this._deactive;
            set => this._deactive = (value ?? delegate()
            {
            });
        }


        /// <summary>
        /// When true, Core does no tick-based frame pacing and renders a frame on every loop pass.
        /// </summary>
        public bool DirectXSyncro { get; set; }


        /// <summary>
        /// Core passes the inverse of this value to DG.Initialize.
        /// </summary>
        public bool Windowed { get; set; }


        public bool MouseEnabled { get; set; }


        public bool GamepadEnabled { get; set; }


        private Action _begining;

        private Action _finishing;

        private Action _closing;

        private Action _active;

        private Action _deactive;

        private Action _calc;

        private Action _draw;
    }
}
