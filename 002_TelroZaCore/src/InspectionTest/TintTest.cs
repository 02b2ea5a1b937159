using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using System;
using System.Threading.Tasks;

namespace TelroZa.Core.InspectionTest
{
    /// <summary>
    /// Tint test: the AutoLight tint meter sends the opacity readings through its communication;
    /// the test reports start and cancel to the station through the base class.
    /// </summary>
    public class TintTest : TestBase
    {
        public TintTest(ICommunicationHost communicationHost, CommAutoLight communication) : base(communication, communicationHost)
        {
            TypeID = TestType.Tint;
        }

        /// <summary>
        /// The test object is kept for the whole session, so the start time the result carries is
        /// taken at each start, not when the object was made.
        /// </summary>
        public override async Task<bool> Start()
        {
            StartTime = DateTime.Now;
            return await base.Start();
        }
    }
}
