/*
 * Keeps an observable list of paired Bluetooth device names. The list is rebuilt on demand from
 * the IBluetooth service, which is resolved through the service locator, and an optional callback
 * runs after each rebuild.
 */
using TelroZa.Core.Communication.Interfaces;


using CommonServiceLocator;

using System;


using System.Collections.ObjectModel;



using System.Threading.Tasks;



namespace TelroZa.Core.Communication

{
    public class BluetoothDeviceList : ObservableCollection<PairedDeviceInfo>

    {

        Action RefreshOnCompletedCallback; // call function after RefreshPairedDeviceList



        public BluetoothDeviceList(Action callback = null)

        {

            RefreshOnCompletedCallback = callback;

        }





        /// <summary>

        /// Get paired device list

        /// </summary>

        public async Task RefreshPairedDevicesList()

        {

            // Resolves the service on every refresh. The list is cleared only after the await
            // returns, so the old entries stay visible until the new names arrive.
            var PairedDevices = await ServiceLocator.Current.GetInstance<IBluetooth>().RetrieveAvailableDeviceNames(true);



            this.Clear();



            // A null result leaves the list empty rather than throwing.
            if(PairedDevices != null)

            {

                foreach (string device in PairedDevices)

                {

                    this.Add(new PairedDeviceInfo(device));

                }

            }


            // The callback runs even when no devices were found.
            RefreshOnCompletedCallback?.Invoke();

        }

    }

}
