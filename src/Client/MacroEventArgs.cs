/*
 * Event data carrying a MacroEventType, a success flag and an untyped payload.
 */
using System;

namespace SelreNix.Core.Client
{
    public partial class MacroEventArgs : EventArgs
    {
        public MacroEventType Type { get; set; }
        public bool Success { get; set; }
        public object Data { get; set; }

    }
}
