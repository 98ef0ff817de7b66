using Newtonsoft.Json;
using System;

namespace SelreNix.Core.Client
{
    /// <summary>
    /// Mirrors GameEventArgs; Type and Data are declared in the other part.
    /// </summary>
    public partial class MacroEventArgs:EventArgs
    {
        public MacroEventArgs()
        {

        }
    }
}
