/*
 * Delegate types that communication classes raise events with, carrying raw byte frames, int
 * lists, connection status and results. Most return void, but OnConfigEventHandler builds a
 * BraketestConfig from bytes, OnDataEventHandler returns a bool, and OnSignalEventHandler returns
 * a Task so an async handler can be awaited, with OnSignalEventHandlerNonAsync as its void form.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;

namespace TelroZa.Core.Communication
{
    public delegate void OnBluetoothDataReceivedEventHandler(byte[] data);
    /// <summary>
    /// connected is a nullable bool, so null can be passed besides true and false.
    /// </summary>
    public delegate void OnCommunicationStatusChangedEventHandler(CommunicationBase sender, bool? connected);
    public delegate void OnCommunicationStatusLevelChangedEventHandler(CommunicationBase sender, ConnectionStatusLevel connectionstatus);
    public delegate BraketestConfig OnConfigEventHandler(byte[] data);
    public delegate void OnConnectionLostEventHandler(bool NetworkExist);
    public delegate void OnConnectionStatusChangedEventHandler(bool connected);
    public delegate void OnCreateNewVehicleStatusReceivedEventHandler(CreateNewVehicleStatus status);
    /// <summary>
    /// With several handlers attached, invoking the delegate returns only the last handler's bool;
    /// the same holds for OnConfigEventHandler's result.
    /// </summary>
    public delegate bool OnDataEventHandler(byte[] data);
    public delegate void OnDataListEventHandler(IList<int> data);
    public delegate void OnDataPauseEventHandler(bool paused);
    public delegate void OnDataReceivedEventHandler(byte[] data);
    public delegate void OnFaultPhotoReceivedEventHandler(string testGuid, string faultGuid, byte[] data);
    public delegate void OnGuideDataEventHandler(byte[] data);
    public delegate void OnGuideTextDataEventHandler(byte[] data);
    public delegate void OnHeadlightDataSavedEventHandler(string GUID);
    public delegate void OnKeyDataEventHandler(byte[] data, int startindex, DataAccretion status);
    public delegate void OnOnlineStatusChangedEvent(PairedDeviceInfo sender);
    public delegate void OnPrintEventHandler(byte[] data, int startindex, int lengthindex);
    /// <summary>
    /// The flag lets one handler decode either byte order; per ConnectionProtocol, Tango and UDP
    /// frames are little-endian.
    /// </summary>
    public delegate void OnRealTimeDataEventHandler(byte[] data, bool IsLittleEndian);
    public delegate void OnReceiveEventHandler(object sender, CommEventArg e, byte[] data);
    public delegate void OnReceiveListEventHandler(object sender, CommEventArg e, IList<int> data);
    public delegate Task OnSignalEventHandler();
    public delegate void OnSignalEventHandlerNonAsync();
}
