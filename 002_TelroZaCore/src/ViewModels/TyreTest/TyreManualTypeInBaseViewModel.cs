using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using System.Windows.Input;
using System.Collections.Generic;
using TelroZa.Core.AppControl;

namespace TelroZa.Core.ViewModels.TyreTest
{
    /// <summary>
    /// Base class for handling Typeload and tyrepressures.
    /// </summary>
    public class TyreManualTypeInBaseViewModel : ViewModelBase
    {
        private List<TyreTreadDataModelBase> tireTreadModels;
        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public List<TyreTreadDataModelBase> TireTreadModels
        {
            get => tireTreadModels;
            set
            {
                if (value != tireTreadModels)
                {
                    tireTreadModels = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Fixed values exposed for the view; they never change.
        /// </summary>
        public int SideNumberTelroZa
        {
            get => 1;
        }

        public int OuterNumberTelroZa
        {
            get => 2;
        }
        int vehicleclass;
        /// <summary>
        /// Read live from the current queue object each time; the vehicleclass field is not used by
        /// it.
        /// </summary>
        public int Vehicleclass { get => CoreControl.appControl.Queue.CurrentQueueObject.ClassGroupID;}
        public TyreManualTypeInBaseViewModel()
        {
            OkCommand = new RelayCommand(OkPressed);
            CancelCommand = new RelayCommand(CancelPressed);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            ShowCorrectNumberOfAxels();
        }

        protected virtual void CancelPressed()
        {
            LocatorService.Navigation.GoBack();
        }

        /// <summary>
        /// Nothing is saved here. The entries live only in TireTreadModels.
        /// </summary>
        protected virtual void OkPressed()
        {
            // Go Back in stack
            LocatorService.Navigation.GoBack();
        }

        /// <summary>
        /// Appciation handles tyre input in manigfold ways. Here manual type in is set up. Number off axels depends on class.
        /// </summary>
        private void ShowCorrectNumberOfAxels()
        {
            ///This is only set up first.
            if (TireTreadModels == null || TireTreadModels.Count == 0)
            {
                ///Gets number of axles or query object.
                var numberOfAxels = CoreControl.appControl.Queue.CurrentQueueObject.NumberOfAxles;

                /// Makes viewcomponents for each axle
                var models = new List<TyreTreadDataModelBase>();
                // Axles are numbered from 1. An axle count of zero or less produces an empty list,
                // and the list is built again on the next appearance.
                for (int i = 0; i < numberOfAxels; i++)
                {
                    /// Model does not make different for pressure and typeload. They use same!
                    var model = new TyreTreadDataModelBase { AxleNumber = i + 1 };
                    models.Add(model);
                }

                /// This updates viewcomponent.
                TireTreadModels = models;
            }
        }
    }
}
