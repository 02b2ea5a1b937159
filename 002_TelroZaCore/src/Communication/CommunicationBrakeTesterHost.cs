/*
 * Receives already-framed brake-tester messages from the host connection and dispatches them by
 * the type byte at index 1 to the inherited CommunicationBrakeTester handlers. Realtime, guide and
 * process-key messages also mark the brake tester as connected on the application's host
 * communication. An understood message that arrives while FCConnected is false raises a connected
 * status change.
 */
using System;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Settings;
using Xamarin.Forms;

namespace TelroZa.Core.Communication
{
    public class CommunicationBrakeTesterHost : CommunicationBrakeTester
    {
        public CommunicationBrakeTesterHost(BrakeSystemIdentifier brakesystem, IConnectionBase connection)
            : base(brakesystem, connection)
        {
            base.BrakeSystem = brakesystem;
            // Subscribes this handler directly. Dispose removes the subscription before calling
            // the base Dispose.
            connection.OnReceive += OnReceive;
        }

        public override void Dispose()
        {
            if (Connection != null)
                Connection.OnReceive -= OnReceive;
            base.Dispose();
        }

        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            try
            {
                bool messageUnderstood = true;
                // A message shorter than two bytes throws here. The exception is swallowed, and
                // e.MessageUnderstood is left unchanged.
                int num = data[1];
                // Type values not defined in CommReceive skip the switch and still report
                // messageUnderstood as true. Only defined types that no case handles reach the
                // default branch and set it to false.
                if (Enum.IsDefined(typeof(CommReceive), num))
                {
                    switch ((CommReceive)num)
                    {
                        case CommReceive.Ack:
                            break;
                        case CommReceive.Realtime:
                            base.DoOnRealTimeData(data);
                            CoreControl.appControl.CommHost.BrakeTestConnected = true;
                            break;
                        case CommReceive.GuideData:
                            CoreControl.appControl.CommHost.BrakeTestConnected = true;
                            base.DoOnGuideData(data);
                            break;
                        case CommReceive.KeyData:
                            base.DoOnKeyData(data, DataAccretion.Ignore);
                            break;
                        // For X010 brake systems, process-key messages are handled as key data.
                        // All other systems treat them as guide text.
                        case CommReceive.Process_KeyData:
                            CoreControl.appControl.CommHost.BrakeTestConnected = true;
                            if (BrakeSystem == BrakeSystemIdentifier.X010)
                            {
                                base.DoOnKeyData(data, DataAccretion.Ignore);
                            }
                            else
                            {
                                base.DoOnGuideTextData(data);
                            }
                            break;
                        case CommReceive.BT_Config:
                            base.DoOnConfigData(data);
                            break;
                        default:
                            messageUnderstood = false;
                            break;
                    }
                }
                e.MessageUnderstood = messageUnderstood;
                // The first understood message after a disconnect calls ConnectionStatusChanged,
                // which also stops the reconnect timer for non-Host protocols.
                if (!base.FCConnected && messageUnderstood)
                {
                    base.ConnectionStatusChanged(connected: true);
                }
            }
            catch
            {
            }
        }
    }
}
