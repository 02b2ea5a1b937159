/*
 * Lets the operator choose sub-products of the current test and assign each one a lane.
 * Construction starts a background load of the lane list and requests the sub-products from the
 * communication host. The reply fills SubProductList on the core dispatcher, and empty replies
 * trigger a few spaced re-requests. Saving sends the list back to the host and closes the page
 * after a short pause; the OK button stays disabled while any selected item lacks a lane.
 */
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public class SubProductViewModel : ViewModelBase
    {
        private IDataService dataService;
        private ICommunicationHost communicationHost;
        private ITAppControl appControl;

        public SubProductItem CurrentSubProduct;

        public IList<string> Lanes { get; private set; } = new List<string>();

        public IList<Lane> LaneList { get; private set; } = new List<Lane>();

        public ObservableCollection<SubProductItem> SubProductList { get; private set; } = new ObservableCollection<SubProductItem>();

        public SubProductViewModel(IDataService dataService, ITAppControl appControl, ICommunicationHost communicationHost)
        {
            this.communicationHost = communicationHost;
            this.dataService = dataService;
            this.appControl = appControl;
            SaveAndExitCommand = new RelayCommand(ExecuteSaveAndExitCommand, CanExecuteSaveAndExitCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);
            // Runs on the thread pool and is not awaited, so the constructor returns before the
            // lanes are loaded and the request is sent.
            Task.Run(async () =>
            {
                await Initialize();
            });
        }

        private async Task Initialize()
        {
            LaneList.Clear();
            IEnumerable<Lane> lanes = await dataService.GetLaneListAsync();
            foreach (Lane l in lanes)
            {
                LaneList.Add(l);
            }

            // Removing the handler before adding it keeps a single subscription even if
            // OnAppearing has already attached it.
            communicationHost.OnSubProductsReceivedEvent -= SubProductsReceived;
            communicationHost.OnSubProductsReceivedEvent += SubProductsReceived;
            communicationHost.RequestSubProductStatus(appControl.CurrentTest.GUID, appControl.CurrentOperator.Guid);
        }

        /// <summary>
        /// Retry counter for empty replies. It starts at 1, so the first series allows two
        /// re-requests (1 and 2 pass the &lt; 3 check, 3 fails). After a non-empty reply resets it
        /// to 0, a later empty series allows three.
        /// </summary>
        private int requestCount = 1;

        public void SubProductsReceived(IList<SubProductItem> list)
        {
            if (list.Count > 0)
            {
                // The list updates run on the core dispatcher rather than the calling thread, and
                // OKButtonEnabled is announced again after they finish.
                this.AppControl.CoreDispatcher.BeginInvoke(new Action(() =>
                {
                    SubProductList.Clear();
                    foreach (SubProductItem item in list)
                    {
                        SubProductList.Add(item);
                    }

                    OnPropertyChanged("OKButtonEnabled");
                }));

                requestCount = 0;
            }
            else
            {
                if (requestCount++ < 3)
                {
                    // Each re-request is sent 250 ms later through the dispatcher, for the same
                    // test and operator.
                    Task.Delay(250).ContinueWith(res =>
                    {
                        appControl.CoreDispatcher.BeginInvoke(new Action(async () =>
                        {
                            communicationHost.RequestSubProductStatus(appControl.CurrentTest.GUID, appControl.CurrentOperator.Guid);
                        }));
                    });
                }
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            communicationHost.OnSubProductsReceivedEvent -= SubProductsReceived;
            communicationHost.OnSubProductsReceivedEvent += SubProductsReceived;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches the handler so that replies arriving after the page closes aren't applied.
            communicationHost.OnSubProductsReceivedEvent -= SubProductsReceived;
        }

        public ICommand SaveAndExitCommand
        {
            get;
            internal set;
        }

        public ICommand CancelCommand
        {
            get;
            internal set;
        }

        /// <summary>
        /// True for an empty list; false as soon as any selected item has a negative lane index,
        /// meaning no lane.
        /// </summary>
        public bool OKButtonEnabled
        {
            get
            {
                foreach (SubProductItem i in SubProductList)
                {
                    if (i.Selected && i.LaneIndex < 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Sends the whole list, selected or not, waits 250 ms, then closes.
        /// </summary>
        private async void ExecuteSaveAndExitCommand()
        {
            communicationHost.SendSelectedSubProduct(this.AppControl.CurrentTest.GUID, this.AppControl.CurrentOperator.Guid, SubProductList);
            await Task.Delay(250);
            CloseAction.Invoke();
        }

        private bool CanExecuteSaveAndExitCommand()
        {
            return OKButtonEnabled;
        }

        public async void ExecuteCancelCommand()
        {
            CloseAction.Invoke();
        }

        /// <summary>
        /// Gives every selected item that still lacks a lane the default lane index, then announces
        /// OKButtonEnabled again.
        /// </summary>
        public void SetAllLanes()
        {
            foreach (SubProductItem i in SubProductList)
            {
                if (i.Selected && i.LaneIndex < 0)
                {
                    i.LaneIndex = SubProductItem.DefaultLaneIndex;
                }
            }

            OnPropertyChanged("OKButtonEnabled");
        }
    }
}
