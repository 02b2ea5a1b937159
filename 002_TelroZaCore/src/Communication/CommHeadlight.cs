/*
 * Base for headlight-tester connections. It links each light-type byte from 0x01 to 0x08 to the
 * matching LightRecord of the view model. When stopping, it halts the connection's data-request
 * timer before the base shutdown.
 */
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.Interfaces;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using TelroZa.Core.Helpers;
using TelroZa.Core.Communication.Interfaces;
using System;

namespace TelroZa.Core.Communication
{
    public abstract class CommHeadlight : CommunicationBase
    {
        protected const int NaN = -8000;


        protected IHeadlightViewModel HeadlightViewModel { get; private set; }
        protected Dictionary<byte, LightRecord> LightTypeDict { get; private set; }

        public CommHeadlight(IConnectionBase connection, IHeadlightViewModel model)
            : base(connection, model)
        {
            this.HeadlightViewModel = model;
            // The values are the view model's own LightRecord objects, and each record gets its
            // key written back as TypeOfLight.
            LightTypeDict = new Dictionary<byte, LightRecord>()
			{
				{ 0x01, HeadlightViewModel.HighBeamLeft },{ 0x02, HeadlightViewModel.HighBeamRight },
				{ 0x03, HeadlightViewModel.LowBeamLeft },{ 0x04, HeadlightViewModel.LowBeamRight },
				{ 0x05, HeadlightViewModel.FogLeft },{ 0x06, HeadlightViewModel.FogRight },
                { 0x07, HeadlightViewModel.SecondHighLeft },{ 0x08, HeadlightViewModel.SecondHighRight }
			};
            foreach (var lt in LightTypeDict)
            {
                lt.Value.TypeOfLight = lt.Key;
            }
        }

        public async override Task Stop()
        {
            // The timer may be null, hence the null-conditional; it is stopped before base.Stop
            // runs.
            Connection.DataRequestTimer?.Stop();
            await base.Stop();
        }

    }
}
