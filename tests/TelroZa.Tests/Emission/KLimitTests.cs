using System;
using System.Collections.Generic;
using System.Globalization;
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.Settings;
using Xunit;

namespace TelroZa.Tests.Emission
{
    /// <summary>
    /// The smoke limit k the emission query sets before the smoke test (CoreControl.SetKLimit),
    /// which the smoke page sends to the meter and the station.
    /// </summary>
    public class KLimitTests : IDisposable
    {
        private const string Vehicle = "{5F0C3A64-1B7D-4E55-9A20-3C8B7E21D0A1}";
        private readonly CoreControl savedAppControl = CoreControl.appControl;

        public void Dispose()
        {
            typeof(CoreControl).GetProperty(nameof(CoreControl.appControl)).SetValue(null, savedAppControl);
        }

        /// <summary>
        /// Denmark: first registered before 1 July 2003, 3 with a turbo and 2.5 without; later the
        /// vehicle's own threshold, 0 when it has none. Lithuania: the same before 1 July 2008,
        /// later the threshold or 1.5. Elsewhere the threshold or 1.5, but Ghana falls back on the
        /// turbo rule, and the Gulf customers always apply it.
        /// </summary>
        [Theory]
        [InlineData(Customers.DK, "2001-05-01", true, "1.8", 3.0)]
        [InlineData(Customers.DK, "2001-05-01", false, "1.8", 2.5)]
        [InlineData(Customers.DK, "2004-02-01", true, "1.8", 1.8)]
        [InlineData(Customers.DK, "2004-02-01", false, "", 0.0)]
        [InlineData(Customers.LITHUANIA, "2006-01-01", false, "1.8", 2.5)]
        [InlineData(Customers.LITHUANIA, "2009-01-01", true, "", 1.5)]
        [InlineData(Customers.EUInspection, "2001-05-01", true, "2.2", 2.2)]
        [InlineData(Customers.GhanaInspection, "2009-01-01", true, "", 3.0)]
        [InlineData(Customers.QatarInspection, "2009-01-01", false, "1.8", 2.5)]
        public void SmokeLimitFollowsTheCountryTheFirstRegistrationAndTheTurbo(Customers customer, string firstRegistration, bool turbo, string threshold, double k)
        {
            var appControl = new CoreControl
            {
                Settings = new TSettings(new MemorySettings()),
                QueueArray = new Dictionary<string, QueueObject>(),
                CurrentTest = new TCurrentTest { GUID = Vehicle, HASTURBO = turbo ? "1" : "2" }
            };
            appControl.Settings.Customer = (int)customer;
            var vehicle = new QueueObject();
            vehicle.Predefined[(int)PreID.Reg1Date] = DateTime.Parse(firstRegistration, CultureInfo.InvariantCulture).Ticks.ToString();
            if (threshold.Length > 0)
            {
                vehicle.Predefined[(int)PreID.AbsorptionCoefficientThreshold] = threshold;
            }
            appControl.QueueArray[Vehicle] = vehicle;

            Assert.Equal(k, appControl.SetKLimit().K_Limit);
        }
    }
}
