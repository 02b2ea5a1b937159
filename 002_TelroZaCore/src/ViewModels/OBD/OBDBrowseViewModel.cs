/*
 * Drives a manual OBD console: the user picks a command from the inherited list and sends it, and
 * each reply frame is shown as dash-separated hex in DataAsHex and, when InterpretData is on,
 * decoded by the base class into Responses. The hex text can be copied to and pasted from the
 * clipboard. LoadResponseCommand parses that text back to bytes and feeds it through the same
 * decoding path as a live reply, so a captured frame can be replayed without a device.
 */
using Autofac;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Communication.OBD;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using System;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.OBD
{
    public class OBDBrowseViewModel : OBDViewModel
    {
        private IClipboard clipboard;

        public ICommand ConnectCommand { get; internal set; }
        public ICommand ExecuteCommand { get; internal set; }
        public ICommand ClearCommand { get; internal set; }
        public ICommand CopyResponseCommand { get; internal set; }
        public ICommand PasteResponseCommand { get; internal set; }
        public ICommand LoadResponseCommand { get; internal set; }
        public OBDCommand SelectedCommand { get; set; }
        public bool InterpretData { get; set; } = true;
        private string dataAsHex = "";
        public string DataAsHex
        {
            get { return dataAsHex; }
            // Passing DataAsHex2 as a dependent name makes bound views refresh the normalised copy
            // whenever the raw text changes.
            set { SetProperty(ref dataAsHex, value, "DataAsHex", new[] { "DataAsHex2" }); }
        }
        public string DataAsHex2
        {
            get
            {
                // Text of three characters or fewer (at most one byte) shows nothing, and text the
                // parser rejects also gives an empty string; pasted "41-0c" comes back as "41-0C".
                if (DataAsHex.Length > 3)
                {
                    try
                    {
                        return BitConverter.ToString(StringToByteArray(DataAsHex));
                    }
                    catch { }
                }
                return "";
            }
        }

        public OBDBrowseViewModel(IClipboard clipboard, ISettingsMenuHandler settingsMenuHandler, IComponentContext componentContext):base(componentContext, settingsMenuHandler)
        {
            this.clipboard = clipboard;

            ConnectCommand = new RelayCommand(ExecuteConnectCommand);
            ExecuteCommand = new RelayCommand(ExecuteExecuteCommand);
            ClearCommand = new RelayCommand(ExecuteClearCommand);
            CopyResponseCommand = new RelayCommand(ExecuteCopyResult);
            PasteResponseCommand = new RelayCommand(ExecutePasteResult);
            LoadResponseCommand = new RelayCommand(ExecuteLoadResult);
        }

        private void ExecutePasteResult()
        {
            DataAsHex = this.clipboard.GetText();
        }
        private void ExecuteCopyResult()
        {
            this.clipboard.SetText(DataAsHex);
        }
        private void ExecuteLoadResult()
        {
            // Uses the same length guard and parser as DataAsHex2; text the parser rejects is
            // ignored and nothing is added to Responses.
            if (DataAsHex.Length > 3)
            {
                try
                {
                    byte[] mdata = StringToByteArray(DataAsHex);
                    LoadData(mdata);
                }
                catch { }
            }
        }

        private async void ExecuteConnectCommand()
        {
            this.Communication.Connect();
        }

        private async void ExecuteExecuteCommand()
        {
            if (SelectedCommand == null)
                return;
            // Frames the selected command with the base class's family Z setting and passes its
            // command code alongside; with no selection nothing is sent.
            await this.Communication.Connection.Send(SelectedCommand.Message_Package(UseFamilyZCommands), (int)SelectedCommand.CommandCode);
        }

        private async void ExecuteClearCommand()
        {
            Responses.Clear();
            DataAsHex = "";
        }

        bool IsProtocolScanCommand(OBDCommand cmd)
        {
            return cmd.FamilyCode == OBDCommandFamily.F && cmd.CommandCode == 0x48;
        }

        protected override bool ReceiveData(byte[] data)
        {
            // The hex text is updated for every frame before the InterpretData check, so the raw
            // bytes stay visible when decoding is off; returning false then reports the frame as
            // not handled.
            DataAsHex = BitConverter.ToString(data);
            if (InterpretData == true)
                return base.ReceiveData(data);
            else
                return false;
        }

    }
}
