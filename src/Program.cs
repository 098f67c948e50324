/*
 * Builds the default start-up parameters, fills in their multimedia settings, then passes them to
 * Core.Run.
 */
using System;
using Zenvatro;
using Zenvatro.Generic;

namespace TeltaTor
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            InitializeParameters param = new InitializeParameters();
            param.SetMultimediaParameter();
            Core.Run(param);
        }
    }
}
