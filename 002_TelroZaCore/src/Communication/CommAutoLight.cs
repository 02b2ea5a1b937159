/*
 * Connects the AutoLight meter's opacity measurements to the shared Bluetooth communication logic.
 * Data arrives either as a connection event or through a direct callback, and both routes mark the
 * meter connected and pass the list to DoOnDataList.
 */
using System.Collections.Generic;

using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels;



namespace TelroZa.Core.Communication

{
    /// <summary>

    /// Connected Komm

    /// </summary>

    public class CommAutoLight : CommunicationBluetooth

    {
        IAutoLight autoLightService;

        /// <summary>
        /// The base is built with nulls, and the real connection is attached afterwards through
        /// SetNewConnection.
        /// </summary>
        public CommAutoLight(ConnAutoLight connection, IAutoLight autoLightService) : base(null, null)

        {
            this.autoLightService = autoLightService;
            SetNewConnection(connection);
        }



        #region Interface IConnectionEvent implement
        protected override void OnReceiveList(object sender, CommEventArg e, IList<int> data)
        {
            FCConnected = true;
            DoOnDataList(data);
            // Flags the message as handled for whoever raised the event.
            e.MessageUnderstood = true;
        }
        #endregion

        private void DoOnTintOpacityData()
        {

        }

        /// <summary>
        /// Same path as OnReceiveList, but with no event argument to flag.
        /// </summary>
        public void OnDataCallback(IList<int> opacityMeasurements)
        {
            FCConnected = true;
            DoOnDataList(opacityMeasurements); // 리스트 데이터 처리
        }
    }
}
