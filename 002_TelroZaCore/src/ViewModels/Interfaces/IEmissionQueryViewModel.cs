/*
 * Holds the state of an emission pre-test query. It covers the fuel type list with its selected
 * index, the fuel type to test, and flags that decide which questions, the tester and buttons are
 * visible. Yes/no style answers are kept as list indexes with matching item strings.
 */
using TelroZa.Core.InspectionTest;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IEmissionQueryViewModel : IViewModelBase, IViewModel, INotifyPropertyChanged
    {
        public ICommand CancelCommand { get; }
        public bool CatalysatorVisible { get; }
        /// <summary>
        /// Indexes FueltypeNames, whereas FuelTypeToTestIndex indexes the separate
        /// FueltypeToTestNames list, so the two selections are independent.
        /// </summary>
        public int FuelTypeIndex { get; set; }
        public bool IsButtonPanelVisible { get; set; }
        public ObservableCollection<string> FueltypeNames { get; }
        public Fueltype FueltypeToTest { get; }
        public int FuelTypeToTestIndex { get; set; }
        public List<string> FueltypeToTestNames { get; }
        public bool IsCombiFuelType { get; }
        public bool IsDoEmissionTestEnabled { get; }
        public bool IsDoEmissionTestVisible { get; }
        public bool IsNotTestableFuelType { get; }
        public bool IsTesterVisible { get; }
        public TestSlot Slot { get; }
        public bool IsYesNoApplicable { get; }
        public ICommand SaveAndExitCommand { get; }
        /// <summary>
        /// Settable, so the view can mark the vehicle as not testable.
        /// </summary>
        public bool Testable { get; set; }

        public bool RegBefore2003Visible { get; }
        public bool ParticulateFilterVisible { get; }
        public bool TurboVisible { get; }
        /// <summary>
        /// Each settable index pairs with a read-only Item string below that gives its text.
        /// </summary>
        public int FirstReg2003Index { get; set; }
        public int ParticulateFilterIndex { get; set; }
        public int YesNoIndex { get; set; }
        public string FirstReg2003Item { get; }
        public string ParticulateFilterItem { get; }
        public string YesNoItem { get; }
        public List<string> YesNoList { get; set; }

        /// <summary>
        /// Guide and button texts are settable, so the four buttons can be relabelled as the query
        /// proceeds.
        /// </summary>
        public string GuideText { get; set; }
        public string Button1Text { get; set; }
        public string Button2Text { get; set; }
        public string Button3Text { get; set; }
        public string Button4Text { get; set; }
    }
}
