/*
 * Declares the delegate types for brake-test notifications: resets, key data, realtime data,
 * config, units, uploads, button presses and value changes.
 */
using System;
using Xamarin.Forms;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public delegate void OnBraketestResetEvent();
    public delegate void OnKeydataReceivedForNewTestEventHandler();
    public delegate void OnAxleResetEvent(int axle);
    public delegate void OnBrakeTestDataEvent(BraketestRealtime realtimeClone);
    public delegate void OnBrakeForceChangeEvent();
    /// <summary>
    /// Sideslip is a signed short, so it can be negative. Suspension is a UInt16, 0 to 65535.
    /// </summary>
    public delegate void OnSideslipChangedEvent(short value);
    public delegate void OnSuspensionChangedEvent(UInt16 value);
    public delegate void OnActiveChangeEvent(bool active);
    public delegate void OnConfigDataReceivedEventHandler(BraketestConfig config);
    public delegate void OnUnitsUpdatedEvent();
    public delegate void OnUploadDataEventHandler(BrakeSystemIdentifier brakeSystem, Byte[] data);
    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
}
