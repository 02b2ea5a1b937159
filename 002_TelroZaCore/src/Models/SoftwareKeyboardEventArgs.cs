using System;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// Arguments of the data service's SoftwareKeyboardEventHandler; it carries nothing beyond the
    /// event itself.
    /// </summary>
    public class SoftwareKeyboardEventArgs : EventArgs
    {
    }
}
