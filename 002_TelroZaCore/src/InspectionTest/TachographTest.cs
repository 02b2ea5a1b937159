/*
 * Tachograph test that passes no communication to TestBase. Start first runs Stop, which reports
 * Canceled, then reports Started to the host and returns false unless Communication is assigned
 * elsewhere.
 */
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using System;
using System.Threading.Tasks;

namespace TelroZa.Core.InspectionTest
{
    public class TachographTest : TestBase
    {
        public TachographTest(ICommunicationHost communicationHost) : base (null, communicationHost)
        {
            TypeID = TestType.Tacho;
        }

        public override async Task<bool> Start()
        {
            bool result = false;
            // The async lambda is awaited to completion before result is returned.
            await Task.Factory.StartNew(async () =>
            {
                await Stop();
                result = await base.Start();
            }).Unwrap();
            return result;
        }



    }
}
