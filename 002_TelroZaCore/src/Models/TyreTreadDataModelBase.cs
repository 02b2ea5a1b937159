using TelroZa.Core.ViewModels;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// One axle row of a tyre page. The manual entry pages use it as it is; the scanner pages use
    /// the handheld and in-ground rows built on it.
    /// </summary>
    public class TyreTreadDataModelBase : NotifyPropertyBaseClass
    {
        private int axleNumber;

        /// <summary>
        /// Axles are numbered from 1.
        /// </summary>
        public int AxleNumber
        {
            get => axleNumber;
            set => SetProperty(ref axleNumber, value);
        }
    }
}
