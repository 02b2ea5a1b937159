using System.Linq;
using TelroZa.Core.AppControl;
using TelroZa.Core.ViewModels;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A sub-product of the current test as the station reports it, with the operator's choice:
    /// selected or not, and the lane it is to be done on.
    /// </summary>
    public class SubProductItem : NotifyPropertyBaseClass
    {
        /// <summary>
        /// The lane given to a selected sub-product that has none.
        /// </summary>
        public const int DefaultLaneIndex = 0;

        private bool selected;
        private int laneIndex = -1;

        public string SubProductGuid { get; set; }

        public string Name { get; set; }

        public SubProductStatus Status { get; set; }

        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        /// <summary>
        /// Position in the station's lane list (the order the data service gives); -1 means no
        /// lane chosen yet.
        /// </summary>
        public int LaneIndex
        {
            get => laneIndex;
            set
            {
                laneIndex = value;
                OnPropertyChanged(nameof(LaneIndex), nameof(LaneItem));
            }
        }

        /// <summary>
        /// The lane at LaneIndex, or null when none is chosen.
        /// </summary>
        public Lane LaneItem => laneIndex < 0 ? null : CoreControl.appControl?.LaneList?.ElementAtOrDefault(laneIndex);
    }
}
