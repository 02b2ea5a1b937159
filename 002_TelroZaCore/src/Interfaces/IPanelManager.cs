using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using Xamarin.Forms;

namespace TelroZa.Core.Interfaces
{
    /// <summary>
    /// Two axes: side (left or right) and direction (up or down).
    /// </summary>
    public enum PanDirection
    {
        LeftUp,
        LeftDn,
        RightUp,
        RightDn
    }

    /// <summary>
    /// Used by tablet for registering which panel that is visible and registering accordingly.
    /// </summary>
    public struct BraketestPanelConfiguration
    {
        /// <summary>
        /// Both arrays are null in a default struct until they are assigned.
        /// </summary>
        public BraketestPanelType[] Left;
        public BraketestPanelType[] Right;
    }

    /// <summary>
    /// Tracks which brake test panels are visible and moves between them.
    /// </summary>
    public interface IPanelManager
    {
        /// <summary>
        /// A true .NET event, so subscribers add up rather than replace each other.
        /// </summary>
        event EventHandler<PanelChangeEventHandlerArgs> PanelChangeEventHandler;

        BraketestPanelConfiguration PanelConfiguration { get; }

        BraketestPanelType CurrentLeftPanelType { get; }

        BraketestPanelType CurrentRightPanelType { get; }

        /// <summary>
        /// When a new subview is displayed, register with PanelManager which BraketestPanelType the view is of
        /// </summary>
        /// <param name="panelConfiguration"></param>
        void RegisterPanelConfiguration(ref BraketestPanelConfiguration panelConfiguration);

        void MovePanel(PanDirection direction);

        /// <summary>
        /// Tells whether a panel of the given type is shown right now.
        /// </summary>
        bool IsPanelActive(BraketestPanelType panelType);

        /// <summary>
        /// Flash a view if it's not in view
        /// </summary>
        /// <param name="panel"></param>
        void FlipToDisplayPage(View panel);
    }
}
