/*
 * Edits the configuration values of an X010 tester by hardware address. It keeps 193 entries,
 * addresses 0 to 192, copied from the tester's config bytes into AddressList. An address is picked
 * by a high digit and a low digit, with AddresIndex = high × 10 + low. Value and ErrorMessage show
 * the selected entry as text and check it against the limits for its address range. AcceptCommand
 * sends one address/value pair, UploadConfigCommand reloads the config and resends every entry,
 * and SaveConfigCommand saves the loaded config.
 */
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.AppControl;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.InspectionTest.Braketest;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.Concurrent;

namespace TelroZa.Core.ViewModels
{
    public class X010AddressViewModel : ViewModelBase, IX010AddressViewModel
    {
        public ObservableCollection<int> AddressesHigh { get { return _AddressesHigh; } }

        public int HardwareAddressHigh
        {
            get { return _HardwareAddressHigh; }
            set
            {
                _HardwareAddressHigh = value;
                OnPropertyChanged(nameof(HardwareAddressHigh));
                // A high digit below 19 offers low digits 0 to 9, and 19 offers only 0 to 2, which
                // keeps the highest index at 192.
                AddressesLow = HardwareAddressHigh < 19 ? _AddressesLowA : _AddressesLowB;
                var index = _HardwareAddressLow;
                OnPropertyChanged(nameof(AddressesLow));
                // The low digit is clamped to the new list. For example, moving from high 5, low 7
                // to high 19 changes low to 2, and the index to 192.
                _HardwareAddressLow = index < AddressesLow.Count? index : AddressesLow.Count - 1;
                OnPropertyChanged(nameof(HardwareAddressLow));
                AddresIndex = value * 10 + _HardwareAddressLow;
            }
        }

        public ObservableCollection<int> AddressesLow { get; set; }

        public int HardwareAddressLow
        {
            get { return _HardwareAddressLow; }
            set
            {
                _HardwareAddressLow = value;
                OnPropertyChanged(nameof(HardwareAddressLow));
                AddresIndex = _HardwareAddressHigh * 10 + value;
            }
        }

        private ObservableCollection<int> _AddressesHigh = new ObservableCollection<int>(Enumerable.Range(0, 20));
        private ObservableCollection<int> _AddressesLowA = new ObservableCollection<int>(Enumerable.Range(0, 10));
        private ObservableCollection<int> _AddressesLowB = new ObservableCollection<int>(Enumerable.Range(0, 3));
        private string _Value = "0";
        private string errorMessage = "";
        /// <summary>
        /// Index into addressList. CurrentAddress treats a negative value as 0.
        /// </summary>
        private int addresIndex;
        private ObservableCollection<X010AddressModel> addressList;
        private int _HardwareAddressHigh;
        private int _HardwareAddressLow;
        private X010BraketestBase tester;
        private IStorageService storageService;

        public X010AddressViewModel()              
        {
            addressList = new ObservableCollection<X010AddressModel>();
            // Entries 0 to 192 are created with value 0 and are filled from the tester config by
            // ParseConfigData.
            foreach (var address in Enumerable.Range(0, 193))
            {
                addressList.Add(new X010AddressModel() { Address = address, Value =0 });
            }
            AcceptCommand = new RelayCommand(() =>
            {
                byte newValue;
                // When Value does not parse as a byte, the entry keeps its earlier value, and that
                // value is still sent.
                if (byte.TryParse(Value, out newValue))
                    CurrentAddress.Value = newValue;

                tester.Communication.SetHWAdress((byte)CurrentAddress.Address, (byte)CurrentAddress.Value);
            });

             

            // The tester is taken and, if it is offline, connected before ParseConfigData reads
            // its config.
            tester = CoreControl.appControl.X010;
            if (!tester.Communication.Connection.Connected)
            {
                tester.Communication.StayOffLine = false;
                tester.Communication.Connect();
            }
            ParseConfigData();

            // Assigns AddressesLow, which is null until then. AddresIndex is already 0, so its
            // setter returns early, and ParseConfigData has already loaded _Value for address 0.
            HardwareAddressHigh = 0;

            UploadConfigCommand = new RelayCommand(ExecuteUploadConfigCommand, CanExecuteUploadConfigCommand);
            SaveConfigCommand = new RelayCommand(ExecuteSaveConfigCommand, CanExecuteSaveConfigCommand);
        }

        /// <summary>
        /// Copies the config bytes into the address list by position. The config holds two
        /// trailing bytes past the 193 addresses, which are not addresses and are left out.
        /// </summary>
        private void ParseConfigData()
        {
            var data = ((TX010Config)tester.TesterConfig).aConfig;
            for (var i = 0; i < addressList.Count; i++)
            {
                addressList[i].Value = data[i];
            }
            _Value = CurrentAddress.Value.ToString();
            OnPropertyChanged(nameof(Value));
        }

        public ObservableCollection<X010AddressModel> AddressList { get { return addressList; } }

        public X010AddressModel CurrentAddress
        {
            get { return addressList[addresIndex < 0 ? 0 : addresIndex];}
        }

        public string HardwareAddressText
        {
            get { return string.Format("Hardware Address {0}", AddresIndex); }
        }

        public int AddresIndex
        {
            get { return addresIndex; }
            set
            {
                // Setting the same index raises no notifications and does not reload the text.
                if (value == addresIndex)
                    return;
                
                addresIndex = value;
                _Value = CurrentAddress.Value.ToString();
                OnPropertyChanged(nameof(AddresIndex));
               OnPropertyChanged(nameof(CurrentAddress));
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(HardwareAddressText));
            }
        }

        public string Value
        {
            get
            {
                return _Value;
            }
            // The text is always kept. The entry is written only when the text parses as a byte
            // from 0 to 255. ErrorMessage is raised either way so the view checks it again.
            set
            {
                _Value = value;
                byte val;
                if (byte.TryParse(value, out val))
                {
                    CurrentAddress.Value = val;
                    OnPropertyChanged(nameof(Value));
                }
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Reading this property also writes the parsed number into the current entry and records
        /// the message that Valid uses. The allowed maximum depends on the index. Below 64 it is 1,
        /// below 96 it is 3, below 128 it is 15, below 168 it is 255, and below 192 it is 65535.
        /// Index 192 has no limit. For example, value 5 at index 70 gives the 0-to-3 message.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                errorMessage = string.Empty;
                int val;
                if (!int.TryParse(_Value, out val))
                {
                    errorMessage =  "Value can not be blank";
                }
                else
                {
                    CurrentAddress.Value = val;

                    const string errorstring = "Value must be between {0} and {1}";
                    if (AddresIndex < 64)
                    {
                        if (val < 2)
                            return null;

                        errorMessage =  string.Format(errorstring, 0, 1);
                    }
                    else if (AddresIndex < 96)
                    {
                        if (val < 4)
                            return null;

                        errorMessage =  string.Format(errorstring, 0, 3);
                    }
                    else if (AddresIndex < 128)
                    {
                        if (val < 16)
                            return null;

                        errorMessage =  string.Format(errorstring, 0, 15);
                    }
                    else if (AddresIndex < 168)
                    {
                        if (val < 256)
                            return null;

                        errorMessage =  string.Format(errorstring, 0, 255);
                    }
                    else if (AddresIndex < 192)
                    {
                        if (val < 65536)
                            return null;

                        errorMessage =  string.Format(errorstring, 0, 65535);
                    }
                }
                return errorMessage;
            }
        }

        /// <summary>
        /// Reflects the message stored by the last read of ErrorMessage, not the current text.
        /// </summary>
        public bool Valid { get
            {
                return string.IsNullOrEmpty(errorMessage);
            } }

        public ICommand AcceptCommand { get; }

        public ICommand SaveConfigCommand { get; }
        public ICommand UploadConfigCommand { get; }

        private bool CanExecuteSaveConfigCommand()
        {
            return tester != null && tester.TesterConfig.Loaded;
        }

        private void ExecuteSaveConfigCommand()
        {
            tester.TesterConfig.Save();
        }


        private bool CanExecuteUploadConfigCommand()
        {
            return tester != null;
        }

        private async void ExecuteUploadConfigCommand()
        {
            await UploadConfig();
        }

        /// <summary>
        /// Only when the reload succeeds are the bytes copied back and all 193 entries resent in
        /// order. The 150 ms pause after each send makes a full upload take at least about 29
        /// seconds.
        /// </summary>
        public async Task UploadConfig()
        {
            await tester.TesterConfig.Load();

            if (tester.TesterConfig.Loaded)
            {
                ParseConfigData();
                foreach (var address in addressList)
                {
                    await tester.Communication.SetHWAdress((byte)address.Address, (byte)address.Value);
                    await Task.Delay(150);
                }
            }
        }
    }
}
