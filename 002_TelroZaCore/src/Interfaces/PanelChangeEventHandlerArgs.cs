/*
 * Event data with a position status and left and right integer values.
 */
namespace TelroZa.Core.Interfaces
{
    using System;

    public class PanelChangeEventHandlerArgs : EventArgs
    {
        public int PositionStatus;

        public int left;

        public int right;
    }
}
