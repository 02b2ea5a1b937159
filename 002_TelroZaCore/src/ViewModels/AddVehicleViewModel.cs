/*
 * Drives the add-vehicle page: it gathers registration, VIN, make, model, product, vehicle class
 * and test types, and sends them to the communication host as a create-vehicle request. Replies
 * arrive through CreateNewVehicleStatusReceived, which updates the status text, the DTP suggestion
 * list, the vehicle image and up to three option buttons. ExecuteOptionCommand turns the user's
 * button choice into a follow-up request. Typing in DTPNo, or focusing it, sends an inquiry
 * request with option 0. UseProtocol148 picks the request form: the DTP form keeps the page open
 * to wait for replies, while the older form sends once and closes the page.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public class AddVehicleViewModel : ViewModelBase, Interfaces.IAddVehicleViewModel
    {
        private IDataService dataService;

        /// <summary>
        /// Backing indexes for the picker bindings; the setters of the matching properties also
        /// refresh the cached selected objects.
        /// </summary>
        private int vehicleClassIndex;
        private int fieldIndex;
        private int productIndex;
        private int selectedFieldIndex;


        string _regNo = "";
        string _vinNo = "";
        string _vehicleTypeName = "";
        string _vehicleMake = "";
        string _vehicleModel = "";
        string _DTPNo = "";
        /// <summary>
        /// Gate checked by MakeInquiry; nothing in this class changes it.
        /// </summary>
        bool InquiryAllowed = true;

        private ObservableCollection<string> _possibleDTPNumbers = new ObservableCollection<string>();

        /// <summary>
        /// Shared by the reply handler and the option handler; keepMessage, when set, stops both
        /// from overwriting or clearing this text.
        /// </summary>
        string statusMessageOnCreate = "";
        TSettings settings;
        private bool _DTPNoFocused;
        bool keepMessage = false;

        /// <summary>
        /// '\0' marks "no DTP option pending"; DTPOptionResult holds the letter chosen through an
        /// option button until it is appended to DTPNo.
        /// </summary>
        const char noChoice = '\0';
        char DTPOptionResult = noChoice;
        int optionChoice;

        public ICommand CancelCommand { get; internal set; }
        public ICommand OptionCommand { get; internal set; }

        public int FieldIndex { get => fieldIndex; set => fieldIndex = value; }
        public string IdentifierCode { get; set; }
        public List<PredefinedVehicleFields> PredefinedVehicle6569
        {
            get => CoreControl.appControl.PredefinedVehicle6569;
        }
        public int TestTypeIndex { get; set; }

        public ObservableCollection<FieldTypeItems> TestTypes { get; private set; } = new ObservableCollection<FieldTypeItems>();
    
        byte SelectedTestTypeID
        {
            get
            {
                // An index outside TestTypes, such as -1 before anything is picked, gives 0, and
                // that 0 is sent as the test type.
                if (TestTypeIndex >= 0 && TestTypeIndex < TestTypes.Count)
                    return Convert.ToByte(TestTypes[TestTypeIndex].FAULTITEMID);
                return 0;
            }
        }
        public int TestSubTypeIndex { get; set; }

        public ObservableCollection<FieldTypeItems> TestSubTypes { get; private set; } = new ObservableCollection<FieldTypeItems>();


        byte SelectedTestSubTypeID
        {
            get
            {
                // Same rule as SelectedTestTypeID: an out-of-range index sends 0.
                if (TestSubTypeIndex >= 0 && TestSubTypeIndex < TestSubTypes.Count)
                    return Convert.ToByte(TestSubTypes[TestSubTypeIndex].FAULTITEMID);
                return 0;
            }
        }

        private ProductsDef SelectedProduct { get; set; }

        public int ProductIndex
        {
            get => productIndex;

            set
            {

                // ElementAt throws when value is outside ProductList, so the index must be valid
                // before it is set; SelectedProduct is what the create requests send.
                SelectedProduct = this.ProductList.ElementAt(value);
                SetProperty(ref productIndex, value);
            }
        }

        public IEnumerable<ProductsDef> ProductList
        {
            get => CoreControl.appControl.ProductList;
        }

        public ICommand SaveAndExitCommand { get;  internal set; }


        private PredefinedVehicleFields SelectedField { get; set; }

        public int SelectedFieldIndex
        {
            get => selectedFieldIndex;

            set
            {
                selectedFieldIndex = value;
                // SendCreateVehicleRequest reads SelectedField, so this index must be set before
                // the older request form is used.
                SelectedField = PredefinedVehicle6569.ElementAt(value);
            }
        }
        private VehicleClass SelectedVehicleClass { get; set; }
        private int SelectedVehicleClassID
        {
            get
            {
                // With no class chosen, the request carries class 0.
                if (SelectedVehicleClass == null)
                {
                    return 0;
                }
                return SelectedVehicleClass.ID;
            }
        }
        public int VehicleClassIndex
        {
            get => vehicleClassIndex;
            set
            {
                vehicleClassIndex = value;
                // A negative index (no selection) keeps the previous SelectedVehicleClass rather
                // than clearing it.
                if (value >= 0)
                    SelectedVehicleClass = VehicleClassList.ElementAt(value);
            }
        }


        public IEnumerable<VehicleClass> VehicleClassList
        {
            get => CoreControl.appControl.VehicleClassList;
        }

        public bool UseProtocol148 {
            // True when the reported FCVersion is at or above this fixed threshold; it chooses the
            // DTP request form in ExecuteSaveAndExitCommand and skips the unsaved-changes prompt
            // in ExitWithWarning.
            get => CoreControl.appControl.Settings.FCVersion >= 67109639u;
        }

        public bool TestAsVosa
        {
            get => CoreControl.appControl.Settings.TestAsVosa();
        }

        public string RegNo
        {
            get { return _regNo; }
            set { SetProperty(ref _regNo, value); }
        }

        public string VinNo
        {
            get { return _vinNo; }
            set { SetProperty(ref _vinNo, value); }
        }

        public string VehicleTypeName
        {
            get { return _vehicleTypeName; }
            set { SetProperty(ref _vehicleTypeName, value); }
        }

        public string VehicleMake
        {
            get { return _vehicleMake; }
            set { SetProperty(ref _vehicleMake, value); }
        }

        public string VehicleModel
        {
            get { return _vehicleModel; }
            set { SetProperty(ref _vehicleModel, value); }
        }

        public string DTPNo
        {
            get { return _DTPNo; }
            set {

                // The extra names let bindings on SelectedDTPNo refresh as well. An inquiry is
                // sent only when SetProperty reports a real change, so assigning the same text
                // again sends nothing.
                if (SetProperty(ref _DTPNo, value, "SelectedDTPNo", "DTPNo"))
                {
                    MakeInquiry();
                }
             }
        }


        private void MakeInquiry()
        {
            // An inquiry needs at least two characters and no pending option letter.
            // ExecuteOptionCommand relies on the letter check: it appends the letter while
            // DTPOptionResult is still set, which blocks this inquiry, and then sends its own
            // request with option 1.
            if (InquiryAllowed && DTPNo.Length >= 2 && DTPOptionResult == noChoice )
                SendCreateDTPVehicleRequest(0);

        }

        public string SelectedDTPNo
        {
            // Alias of DTPNo for the suggestion list's selected item, so picking a suggestion goes
            // through the DTPNo setter and its inquiry.
            get { return DTPNo; }
            set { DTPNo = value; }
        }

        public ObservableCollection<string> PossibleDTPNumbers
        {
            get { return _possibleDTPNumbers; }
            // Replacing the list also refreshes DTPNoListViewVisible, which depends on the list's
            // count.
            set { SetProperty(ref _possibleDTPNumbers, value, "PossibleDTPNumbers", "DTPNoListViewVisible"); }
        }

        public bool DTPNoFocused
        {
            get { return _DTPNoFocused; }
            set
            { 
                if ( SetProperty(ref _DTPNoFocused, value, "DTPNoListViewVisible") )
                {
                    // Focusing the empty field asks for suggestions only while no list is shown
                    // and no vehicle image is held; ImageSource is null after Initialize.
                    if ( DTPNoFocused && PossibleDTPNumbers.Count == 0 && ImageSource == null)
                    {
                        MakeInquiry();
                    }
                }
            }
        }

        public bool DTPNoListViewVisible
        {
            // The suggestion list shows only while the field has focus and holds at least one
            // entry.
            get { return DTPNoFocused && PossibleDTPNumbers.Count > 0; }
        }

        public string StatusMessageOnCreate
        {
            get { return statusMessageOnCreate; }
            set { SetProperty(ref statusMessageOnCreate, value); }

        }

        private byte[] _ImageSource = new byte[0];

        public byte[] ImageSource
        {
            get { return _ImageSource; }
            set { SetProperty(ref _ImageSource, value); }
        }

        public event OnSignalEventHandler OnDTPNoVehicleCreated;

        public AddVehicleViewModel(IDataService dataService, ICommunicationHost commHost, TSettings settings)
        {

            this.dataService = dataService;
            this.settings = settings;
            this.SaveAndExitCommand = new RelayCommand(ExecuteSaveAndExitCommand);
            this.CancelCommand = new RelayCommand(ExecuteCancelCommand);
            this.OptionCommand = new RelayCommand<string>(ExecuteOptionCommand);
            this.SetPageCaption("_AddVehicle");

            // The reply handler is subscribed on this commHost, while the requests go through
            // CoreControl.appControl.CommHost.
            commHost.OnCreateNewVehicleStatusReceivedEvent += new OnCreateNewVehicleStatusReceivedEventHandler(CreateNewVehicleStatusReceived);
            this.CloseAction = async () => LocatorService.Navigation.GoBack();
        }

        public override void OnAppearing()
        {
            Initialize();
        }

        CreateNewVehicleStatus createStatus;

        /// <summary>
        /// Handles every reply to a create request. Code 50 carries DTP suggestions, codes 1–9, 51,
        /// 53 and 54 fill the option buttons, and codes of 100 or more count as success. The last
        /// reply is kept in createStatus so ExecuteOptionCommand knows which question the buttons
        /// answer.
        /// </summary>
        public async void CreateNewVehicleStatusReceived(CreateNewVehicleStatus status) 
        {
            createStatus = status;
            if (!keepMessage)
            {
                StatusMessageOnCreate = status.message;

                // Only a non-empty message on a success code gets the translated success prefix,
                // e.g. code 100 with "Saved" shows "<_Success>: Saved".
                if (StatusMessageOnCreate != "" && status.code >= 100)
                    StatusMessageOnCreate = Translate("_Success") + ": " + StatusMessageOnCreate;
            }

            if (status.code == 50)
            {
                PossibleDTPNumbers = status.PossibleDTPNumbers;
                StatusMessageOnCreate = "";
                // Setting PossibleDTPNumbers already raises this notification; the extra call only
                // happens when there is more than one suggestion.
                if (PossibleDTPNumbers.Count > 1)
                    OnPropertyChanged("DTPNoListViewVisible");
            }
            else
            {
                // On any other reply the suggestion list is kept only if the current DTPNo is one
                // of its entries.
                if (!PossibleDTPNumbers.Contains(DTPNo))
                {
                    PossibleDTPNumbers.Clear();
                    OnPropertyChanged("DTPNoListViewVisible");
                }
            }


            // ImageSource is tested before it is overwritten on the next line, so the created
            // event depends on the image of the previous reply, not this one.
            if (status.code >= 100 && ImageSource != null)
                OnDTPNoVehicleCreated?.Invoke();

            ImageSource = status.imageData;

            if (status.imageData != null)
                VehicleTypeName = status.VehicleTypeName;
            else
                VehicleTypeName = "";

            // statusMessageProcessingIsActive is set and cleared within this block, so the option
            // texts are filled once for each reply.
            if (!statusMessageProcessingIsActive)
            {
                statusMessageProcessingIsActive = true;
                if (status.code > 0 && status.code <= 9)
                {
                    // Codes 1–9 expect at least two option texts in the reply, and code 8 expects
                    // three; fewer entries make the indexing throw.
                    Option1Text = status.optionText[0];
                    Option2Text = status.optionText[1];
                    if (status.code == 8)
                        Option3Text = status.optionText[2];
                    else
                        Option3Text = "";
                }
                else if (status.code == 51)
                {
                    Option1Text = Translate("_CreateAnyway");
                }
                else if (status.code == 53)
                {
                    StatusMessageOnCreate = StatusMessageOnCreate + "\n" + Translate("_PleaseSelect" ) + ":";
                    Option1Text = RegNo;
                    // For code 53 the first button keeps the RegNo already typed and the second
                    // offers the reply's alternative; code 54 does the same for the VIN.
                    Option2Text = status.optionText[0];
                }
                else if (status.code == 54)
                {
                    StatusMessageOnCreate = StatusMessageOnCreate + "\n" + Translate("_PleaseSelect:");
                    Option1Text = VinNo;
                    Option2Text = status.optionText[0];
                }
                statusMessageProcessingIsActive = false;
            }
            // ShowDialog's setter keeps the dialog closed unless Option1Text is non-empty, so
            // replies without options open nothing.
            ShowDialog = true;
            keepMessage = false;
        }

        bool statusMessageProcessingIsActive = false;

        /// <summary>
        /// Sends RequestQueue(255, empty) to the communication host before navigating back.
        /// </summary>
        private void ClosePage()
        {
            CoreControl.appControl.CommHost.RequestQueue(255, String.Empty);
            CloseAction();
        }

        private async Task LoadTesttypes()
        {
            var allTestTypes = await dataService.GetFieldtypeItems();

            // Both lists are cleared first, so reloading on every page appearance does not
            // duplicate entries.
            TestTypes.Clear();
            TestSubTypes.Clear();

            foreach (var item in allTestTypes)
            {
                // Items of group 6 become test types and items of group 7 become sub-types; all
                // other groups are dropped.
                if (item.EXISTSINGROUP == 6)
                {
                    TestTypes.Add(item);
                }
                else
                if (item.EXISTSINGROUP == 7)
                {
                    TestSubTypes.Add(item);
                }
            }
        }

        /// <summary>
        /// Runs on every OnAppearing and resets every input, the reply state and the option buttons
        /// before loading the test types. ImageSource ends as null, not an empty array, so focusing
        /// DTPNo can send an inquiry, and the next success reply does not raise
        /// OnDTPNoVehicleCreated.
        /// </summary>
        private async void Initialize()
        {

            IdentifierCode = "";
            SetDefaultProduct();
            // Setting DTPNo to "" sends no inquiry, because MakeInquiry needs at least two
            // characters.
            DTPNo = "";
            RegNo = "";
            VinNo = "";
            VehicleMake = "";
            VehicleModel = "";
            ImageSource = null;
            VehicleTypeName = "";
            StatusMessageOnCreate = "";
            Option1Text = "";
            Option2Text = "";
            Option3Text = "";
            ShowDialog = false;
            PossibleDTPNumbers.Clear();
            await LoadTesttypes();
        }

        private void SetDefaultProduct()
        {
            // Selects the first product whose DEFAULTPRODUCT is not "F". With no such product,
            // ProductIndex and SelectedProduct keep their previous values.
            for (int i = 0; i < ProductList.Count(); i++)
                if (ProductList.ElementAt(i).DEFAULTPRODUCT != "F")
                {
                    ProductIndex = i;
                    return;
                }
        }

        private void ExecuteCancelCommand()
        {
            ExitWithWarning();
        }


        string _option1Text = "";
        string _option2Text = "";
        string _option3Text = "";

        public string Option1Text
        {
            get { return _option1Text; }
            // TrimEnd means a null value throws, and ShowDialog compares the trimmed text with "",
            // so whitespace-only text counts as empty.
            set { SetProperty(ref _option1Text, value.TrimEnd()); }
        }
        public string Option2Text
        {
            get { return _option2Text; }
            set { SetProperty(ref _option2Text, value.TrimEnd()); }
        }
        public string Option3Text
        {
            get { return _option3Text; }
            set { SetProperty(ref _option3Text, value.TrimEnd()); }
        }
        bool _showDialog;

        public bool ShowDialog
        {
            get { return _showDialog; }
            // The dialog can only open while Option1Text has content; ShowDialog is stored as
            // false otherwise.
            set { SetProperty(ref _showDialog, value && Option1Text != ""); }
        }



        /// <summary>
        /// param is the button number: "0" cancels and "1"–"3" pick an option. createStatus.code
        /// decides what a choice means. When the branch finishes, the option texts are cleared and
        /// the dialog is closed, and the status text is also cleared unless keepMessage is set.
        /// </summary>
        private void ExecuteOptionCommand(string param)
        {
            switch (createStatus.code)
            {
                case 51: // Create anyway
                    // Code 51: the first button repeats the request with option 2; any other
                    // button only closes the dialog.
                    if (param == "1")
                        SendCreateDTPVehicleRequest(2);
                    break;

                case 53: // Select RegNo
                    // Option1Text holds the RegNo already typed, so "1" keeps it and "2" takes the
                    // alternative. Both resend with option 2, while "0" sends nothing.
                    if (param == "1")
                        RegNo = Option1Text;
                    else
                    if (param == "2")
                        RegNo = Option2Text;

                    if(param != "0")
                        SendCreateDTPVehicleRequest(2);
                    break;

                case 54: // Select vin
                    if (param == "1")
                        VinNo = Option1Text;
                    else
                    if (param == "2")
                        VinNo = Option2Text;

                    if (param != "0")
                        SendCreateDTPVehicleRequest(2);
                    break;


                default:

                    // For codes 1–9 the first button appends a letter chosen from the table by the
                    // code, e.g. code 2 turns DTPNo "AB" into "ABH". "2" appends 'S' and "3"
                    // appends 'U' for any code.
                    switch (param)
                    {
                        case "0":
                            DTPOptionResult = noChoice;
                            break;

                        case "1":
                            if (createStatus.code > 0 && createStatus.code <= 9)
                            {
                                char[] o = new char[] { noChoice, 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'O', 'P' };
                                // Codes outside 1–9 leave DTPOptionResult at noChoice, so "1" then
                                // only clears the message.
                                DTPOptionResult = o[createStatus.code];
                            }

                            break;
                        case "2":
                            DTPOptionResult = 'S';
                            break;
                        case "3":
                            DTPOptionResult = 'U';
                            break;
                    }

                    if (DTPOptionResult == noChoice)
                    {
                        StatusMessageOnCreate = "";
                    }
                    else
                    {
                        // Appending while DTPOptionResult is still set blocks the setter's own
                        // inquiry. The letter is then reset and one request with option 1 is sent.
                        DTPNo = DTPNo + DTPOptionResult.ToString();
                        DTPOptionResult = noChoice;
                        SendCreateDTPVehicleRequest(1);
                    }


                    break;
            }

            if (!keepMessage)
            {
                StatusMessageOnCreate = "";
            }

            Option1Text = "";
            Option2Text = "";
            Option3Text = "";

            ShowDialog = false;
        }

        private void SendCreateDTPVehicleRequest(byte CreateOption)
        {
            // Carries every field of the form along with CreateOption: 0 from the inquiry path, 1
            // from saving or an appended letter, and 2 after confirming or picking an option.
            // SelectedProduct must be set, since its GUIDPRODUCT is read.
            CoreControl.appControl.CommHost.CreateNewVehicle(Convert.ToByte(SelectedVehicleClassID), RegNo, VinNo, VehicleMake, VehicleModel, SelectedProduct.GUIDPRODUCT, DTPNo, CreateOption, Convert.ToByte(SelectedTestTypeID), Convert.ToByte(SelectedTestSubTypeID) );
        }

        private void SendCreateVehicleRequest()
        {

            // The older request form sends only the class, the predefined field and IdentifierCode
            // with the product, using the fixed value 101 as given.
            CoreControl.appControl.CommHost.CreateNewVehicle(Convert.ToByte(SelectedVehicleClassID), 101, SelectedField.PREDEFINEDFIELDID, IdentifierCode, SelectedProduct.GUIDPRODUCT);
        }




        private void ExecuteSaveAndExitCommand()
        {
            // At least one of RegNo, VinNo or IdentifierCode must be non-empty; otherwise only a
            // translated hint is shown.
            if (RegNo != "" || VinNo != "" || IdentifierCode != "")
            {

                if (UseProtocol148)
                {
                    // In DTP mode the page stays open, and the reply handler drives the next step.
                    SendCreateDTPVehicleRequest(1);
                }
                else
                {
                    SendCreateVehicleRequest();
                    ClosePage();
                }
            }
            else
                StatusMessageOnCreate = Translate("_SpecifyRegNoOrVin");
        }

        public async override void ExitWithWarning()
        {
            // The unsaved-changes prompt appears only in the older protocol mode. "_No" does
            // nothing and leaves the page open.
            if (IsChanged && !UseProtocol148)
            {
                     await LocatorService.DialogMessage.ShowAsync( "_Exit " + this.PageTitle, "_ExitWithoutSaving", new Dictionary<string, Action> {
                            { "_Yes",
                                () => { CloseAction();
                                    }
                            },
                            { "_No",
                                () => {}
                            }
                        });
            }
            else
            {
                CloseAction();
            }
        }

        public override bool OnBackButtonPressed()
        {
            // While an option is shown, Back clears Option1Text and consumes the press instead of
            // leaving the page.
            if (this.Option1Text != "")
            {
                Option1Text = "";
                return true;
            }
            return base.OnBackButtonPressed();
        }

    }
}
