using Newtonsoft.Json;
using System;

namespace SelreNix.Core.Client
{
    /// <summary>
    /// Mirrors GameEventArgs; Type and Data are plain strings left to the handler.
    /// </summary>
    public class MacroEventArgs:EventArgs
    {
        public string Type { get; set; }
        public string Data { get; set; }
        public MacroEventArgs()
        {

        }
    }
}
