using Newtonsoft.Json;
using System;

namespace SelreNix.Core.Client
{
    /// <summary>
    /// Type and Data are plain strings, so the handler interprets them.
    /// </summary>
    public class GameEventArgs:EventArgs
    {
        public string Type { get; set; }
        public string Data { get; set; }
        public GameEventArgs()
        {

        }
    }
}
