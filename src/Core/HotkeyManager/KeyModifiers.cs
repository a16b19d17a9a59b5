using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using wisper.Utils.Logger;
using wisper.Core.ConfigManager;

namespace wisper.Core.HotkeyManager
{
    [Flags]
    public enum KeyModifiers
    {
        /// <summary>
        /// Each flag is a single bit, so they combine with |, e.g. Control | Shift = 0x0006.
        /// </summary>
        None = 0,
        Alt = 0x0001,
        Control = 0x0002,
        Shift = 0x0004,
        Windows = 0x0008
    }
}
