/*
 * Builds a CoreControl with in-memory settings that hold one wear class, and a queue object that
 * names the vehicle class. It then feeds a two-groove scan to TyreHandheldScanViewModel and reads
 * the colour it gives the shallowest selected groove.
 */
using System;
using System.Collections.Generic;
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Enums;
using TelroZa.Core.Models;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.TyreTest;
using Xunit;

namespace TelroZa.Tests.InspectionTests
{
    /// <summary>
    /// The handheld scan page judges the shallowest selected groove against the tread limits of
    /// the vehicle's class, which the station sent with the tyre settings.
    /// </summary>
    public class TyreTreadLimitTests : IDisposable
    {
        private readonly AppEventsRestored events = new AppEventsRestored();

        public void Dispose()
        {
            // SelectedTyreType is reset on a fresh TyreTreadBase before the restored events are
            // disposed.
            new TyreTreadBase(null, null).SelectedTyreType = null;
            events.Dispose();
        }

        /// <summary>
        /// Class 30 summer: 3.1 is above the 3.0 warning limit and is green, 3.0 itself is yellow,
        /// 1.7 above the 1.6 legal limit is yellow, and 1.6 is red. Winter 3.1 sits below 4.0 and
        /// is yellow. 0.0 counts as no reading. Class 40 has no limits.
        /// </summary>
        [Theory]
        [InlineData(30, "_Summer", 3.1, ColorId.Green)]
        [InlineData(30, "_Summer", 3.0, ColorId.Yellow)]
        [InlineData(30, "_Summer", 1.7, ColorId.Yellow)]
        [InlineData(30, "_Summer", 1.6, ColorId.Red)]
        [InlineData(30, "_Winter", 3.1, ColorId.Yellow)]
        [InlineData(30, "_Summer", 0.0, ColorId.Neutral)]
        [InlineData(40, "_Summer", 3.1, ColorId.Neutral)]
        public void AGrooveIsGoodAboveTheWarningLimit_AWarningAboveTheLegalLimit_ElseAFail_WithWinterLimitsForWinterTyres(
            int vehicleClass, string tyreType, double depth, ColorId expected)
        {
            TestLocator.Set();
            var appControl = new CoreControl();
            var settings = new TSettings(new MemorySettings());
            settings.TyreTreadWearClasses = new Dictionary<int, TyreTreadWearClass>
            {
                [30] = new TyreTreadWearClass
                {
                    WinterTirePossible = true, SummerLegalLimit = 1.6, SummerWarningLimit = 3.0, WinterLegalLimit = 3.0, WinterWarningLimit = 4.0
                }
            };
            appControl.Settings = settings;
            appControl.Queue = new TQueue(ForwardingFake<ITAppControl>.For(appControl));
            appControl.Queue.CurrentQueueObject = new QueueObject();
            // The class is read as text from the queue object's predefined values.
            appControl.Queue.CurrentQueueObject.Predefined[(int)PreID.VehicleClass] = vehicleClass.ToString();

            var scan = new TyreHandheldScanViewModel(null, settings, null);
            scan.SelectedTyreType = ViewModelBase.Translate(tyreType);
            // A scan of two grooves; the deeper one is deselected, as the user does with a misread.
            scan.scanResult.Load(new ScanResultList { new ScanValue(depth), new ScanValue(9.9) });
            // The command parameter counts from one, so "2" toggles the 9.9 groove off, while the
            // ScanResult indexer counts from zero.
            scan.SelectCommand.Execute("2");

            Assert.Equal(expected, scan.TreadValueColorId);
        }
    }
}
