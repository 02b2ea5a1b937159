/*
 * Extends the emission view model with gas readings, mileage and year, plus the Gas record and the
 * equipment in use. It adds commands for saving and copying idle and raised readings and regex
 * strings for number entry. HasChanges and IsReadyToSave report state before SaveAndSendGasAsync.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

using TelroZa.Core.Communication;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IGasViewModel : IEmissionViewModel, IViewModelBase, IViewModel, INotifyPropertyChanged
    {
        double CO { get; set; }

        double CO2 { get; set; }

        ICommand CopyIdleValuesCommand { get; }

        ICommand CopyRaisedValuesCommand { get; }

        EquipmentType CurrentEquipment { get; set; }

        Gas Emission { get; set; }

        bool HasChanges { get; }

        /// <summary>
        /// HC, NOX and RPM are integers, while CO, CO2, O2 and lambda are doubles.
        /// </summary>
        int HC { get; set; }

        double Lambd { get; set; }

        int Mileage { get; set; }

        string NoDecimalPointRegex { get; }

        int NOX { get; set; }

        double O2 { get; set; }

        string OnlyOneDecimalPointRegex { get; }

        int RPM { get; set; }

        ICommand SaveIdleCommand { get; }

        ICommand SaveIncrCommand { get; }

        int Year { get; set; }

        Task SaveAndSendGasAsync();

        bool IsReadyToSave { get;   }
    }
}
