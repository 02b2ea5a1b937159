/*
 * Asks a host over UDP for the headlight tester and reads the host's replies. Start sends a
 * request that carries the headlight test and the current test's REGNO, using the option as the
 * tester command. Stop sends a remove-from-queue request before the base shutdown. For replies,
 * only the message type byte is inspected.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Communication service that requests the headlight tester from the host
    /// </summary>
    public class CommHeadlightHost : CommHeadlight
    {
        #region Instance variables
        IConnectionUDP connectionUDP;
        IHeadlightViewModel modelHeadlight;
        #endregion

        #region Constructor
        /// <summary>
        /// Create new headlight host service
        /// </summary>
        /// <param name="connection">Communication connection to client</param>
        /// <param name="model">Headlight view model</param>
        public CommHeadlightHost(IConnectionUDP connection, IHeadlightViewModel model) : base(connection, model) {
            connectionUDP = connection;
            modelHeadlight = model;
        }
        #endregion

        #region Communication functions

        /// <summary>
        /// The option is cast straight to HeadlightTesterCommand, so callers pass the command's
        /// numeric value. The result only says whether the connection is up, not whether the host
        /// accepted the request.
        /// </summary>
        public override async Task<bool> Start(int option = 0)
        {
            RequestTester((HeadlightTesterCommand)option);  
            return Connection.Connected;
        }

        public override async Task Stop()
        {
            RequestTester(HeadlightTesterCommand.removeFromQueue);
            await base.Stop();
        }

        private void RequestTester(HeadlightTesterCommand cmd)
        {
            byte[] cmdData = { 0x01 };

            // Payload layout: one 0x01 byte, then the test GUID as bytes, then the command as a
            // four-byte Int32 in BitConverter's platform byte order, then REGNO left-justified to
            // 20 characters.
            byte[] data = cmdData
                    .Concat(StringLib.StringToByteArray(modelHeadlight.Test.GUID))
                    .Concat(BitConverter.GetBytes((Int32)cmd))
                    .Concat(StringLib.StringToByteArrayLeftJustify(CoreControl.appControl.CurrentTest.REGNO, 20))
                    .ToArray();
            // The final flag is true only for addToQueue. Every other command, including
            // removeFromQueue from Stop, is sent with it false.
            connectionUDP.SendRequest(200, CommRequest.Request_HeadlightTester, data, cmd==HeadlightTesterCommand.addToQueue);
        }

        #endregion

        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            try
            {
                bool understood = true;
                // A message that gets past the data[1] read is marked understood, because every
                // case of the switch just breaks. If data has fewer than two bytes, the read
                // throws, the empty catch swallows the exception and MessageUnderstood is left
                // unset.
                int messageType = data[1];
                if (Enum.IsDefined(typeof(CommReceive), messageType))
                {
                    CommReceive ctrl = (CommReceive)messageType;
                    switch (ctrl)
                    {
                        case CommReceive.Ack:
                            break;
                        case CommReceive.Req_GlobalComparisonPersonally:
                        case CommReceive.HeadlightTester_Request:
                        default:
                            break;
                    }
                }
                e.MessageUnderstood = understood;
            }
            catch
            {

            }
        }
    }

}
