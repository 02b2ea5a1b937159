/*
 * Defines the byte codes for X010 and X200 packets, X200 sends and requests, the smoke-test
 * progress states, the callback delegates for timer ticks, success signals, tester identification,
 * uploaded data lists and subproducts, and an online status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading.Tasks;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.Communication
{
    public enum X010_Packet
    {
        Ack = 0x05,
        Nack = 0x06,
        Request = 0x07,
        Stop = 0x08,
        Axle_key_data = 0x14,
        Axle_pressure_graphic = 0x15,
        Axle_time_graphic = 0x16,
        Speed_key_data = 0x17,
        Total_key_data = 0x1E,
        Get_Vehicle_ID = 0x27,
        Real_Time_data = 0x28,
        Config = 0x32,
        Print = 0x46,
        Debug = 0x47,
        Easy = 0x50,
        Identification = 0x6E
    }

    public enum X200_Send
    {
        /// <summary>
        /// Config is 0x5a here, while X200_Request.Config is 0x5c, so the enum must match the
        /// direction of the message.
        /// </summary>
        Config = 0x5a,
        DateTime = 0x5e,
    }

    public enum X200_Packet
    {
        /// <summary>
        /// -1 lies outside 0 to 255, so casting a received byte to X200_Packet never yields NA.
        /// </summary>
        NA = -1, // Not Available
        Request_More_Data = 0x01,
        Request_Cmd = 0x02,
        /// <summary>
        /// Ack and Nack use the same values, 0x05 and 0x06, as in X010_Packet.
        /// </summary>
        Ack = 0x05,
        Nack = 0x06,
        Config = 0x0a,
        Pc_Reset_tlg = 0x0e,
        Key_data = 0x14,
        Pressure_graphic = 0x15,
        Time_graphic = 0x16,
        Ex_Key_data = 0x1e,
        Ex_Pressure_graphic = 0x1f,
        Ex_Time_graphic = 0x20,
        Realtime_data = 0x28,
        Print = 0x46
    }

    public enum X200_Request
    {
        MachineStatus = 0x5b,
        Config = 0x5c
    }

    /// <summary>
    /// inactive is the first member, value 0, so a default SmoketestState is inactive.
    /// </summary>
    internal enum SmoketestState
    {
        inactive,
        rpm,
        zero,
        sensorWait,
        temperatureWait,
        regulation,
        acceleration,
        idle,
        completed
    }

    /// <summary>
    /// The timer-tick and signal handlers return Task, so callers can await them.
    /// </summary>
    public delegate Task OnTimerTickEventHandler();
    public delegate Task OnSignalSuccessEventHandler(bool success);
    public delegate void OnTesterIdentificationEventHandler(TesterIdentification testerIdentification);
    public delegate void OnUploadDataListEventHandler(TelroZa.Core.InspectionTest.Braketest.BrakeSystemIdentifier brakeSystem, List<string> data);
    public delegate void OnSubProductsReceivedEventHandler(IList<Models.SubProductItem> list);
    public delegate void OnSubProductsAcceptedEventHandler(bool accepted);

    public enum OnlineStatus
    {
        /// <summary>
        /// Unknown is zero, the default value.
        /// </summary>
        Unknown,
        Online,
        Offline
    }
}
