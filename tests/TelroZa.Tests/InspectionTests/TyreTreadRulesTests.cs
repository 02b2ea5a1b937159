/*
 * Checks how TyreTreadBase turns the handheld's ten raw values into groove depths. It also checks
 * how ScanResult tracks which grooves the user keeps, giving the minimum over the selected grooves
 * and the bytes sent to the station.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.TyreTest;
using Xunit;

namespace TelroZa.Tests.InspectionTests
{
    public class TyreTreadRulesTests
    {
        [Fact]
        public void AGrooveTheUserDeselects_NoLongerCountsTowardsTheMinimum_AndIsSentAsUnused()
        {
            TestLocator.Set();
            var tyre = new TyreTreadBase(null, null);

            // The handheld's ten values: eight groove fields (one holds no groove), the mean depth
            // and the side slip.
            var grooves = tyre.ManageScanDepthEx2(new List<double> { 6.1, 5.2, 777.7, 4.8, 7.0, 6.5, 3.9, 5.5, 5.8, 2.0 });
            // 777.7 marks a field without a groove and is dropped; the mean and the side slip are
            // not grooves.
            Assert.Equal(new[] { 6.1, 5.2, 4.8, 7.0, 6.5, 3.9, 5.5 }, grooves.Select(g => g.Depth));
            Assert.True(grooves.AllValuesAreValid());
            Assert.Equal(3.9, grooves.Min().Depth);

            var shown = new ScanResult();
            var changes = 0;
            shown.ItemPropertyChanged += (sender, e) => changes++;
            shown.Load(grooves);
            Assert.False(shown.IsAGroveUnselected());

            shown[5].ToggleSelection();

            // Toggling one groove raises ItemPropertyChanged exactly once.
            Assert.Equal(1, changes);
            Assert.Equal(4.8, shown.MinSelectedDepth());
            Assert.True(shown.IsAGroveUnselected());
            Assert.True(shown.HasMinOneSelected());
            var sent = shown.DepthsAsByteArray();
            // Every loaded groove stays in the packet as one double, whether selected or not.
            Assert.Equal(7 * 8, sent.Length);
            // A deselected groove goes out as the no-groove value 777.7 in its own slot, while the
            // others keep their depths.
            Assert.Equal(777.7, BitConverter.ToDouble(sent, 5 * 8));
            Assert.Equal(4.8, BitConverter.ToDouble(sent, 2 * 8));
        }

        [Fact]
        public void AGrooveTheScannerCouldNotMeasure_MakesTheScanInvalid()
        {
            TestLocator.Set();
            var tyre = new TyreTreadBase(null, null);

            // A 0.0 in a groove field is kept as a groove, and it alone makes the scan invalid;
            // the side slip of 0.0 is not a groove.
            var grooves = tyre.ManageScanDepthEx2(new List<double> { 6.1, 0.0, 777.7, 777.7, 777.7, 777.7, 777.7, 777.7, 3.0, 0.0 });

            Assert.Equal(2, grooves.Count);
            Assert.False(grooves.AllValuesAreValid());
        }

        [Fact]
        public void InGroundFieldsWithoutAGroove_AreDropped()
        {
            TestLocator.Set();
            var tyre = new TyreTreadBase(null, null);

            var grooves = tyre.ManageScanDepth(new List<double> { 8.2, 7.9, 777.7, 8.0, 777.7, 777.7, 777.7, 777.7, 777.7, 777.7 });

            // ManageScanDepth returns bare depths, not the groove objects that ManageScanDepthEx2
            // returns.
            Assert.Equal(new[] { 8.2, 7.9, 8.0 }, grooves);
        }

        [Fact]
        public void NoGrooveSelected_ReadsAsNoReading()
        {
            var shown = new ScanResult();
            shown.Load(new ScanResultList { new ScanValue(5.0) });

            shown[0].ToggleSelection();

            // With nothing selected, the minimum falls back to 0.0, which the limit test colours
            // neutral.
            Assert.Equal(0.0, shown.MinSelectedDepth());
            Assert.False(shown.HasMinOneSelected());
        }
    }
}
