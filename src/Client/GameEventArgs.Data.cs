using Newtonsoft.Json;
using System;

namespace SelreNix.Core.Client
{
    /// <summary>
    /// Data is a plain string, so the handler interprets it.
    /// </summary>
    public partial class GameEventArgs:EventArgs
    {
        public string Data { get; set; }
        public GameEventArgs()
        {

        }
    }
}
