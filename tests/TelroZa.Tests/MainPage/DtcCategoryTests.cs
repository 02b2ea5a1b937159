using TelroZa.Core.Communication.OBD;
using TelroZa.Core.ViewModels.OBD;
using Xunit;

namespace TelroZa.Tests.MainPage
{
    /// <summary>
    /// The one copy of the DTC enums: the letter from the two top bits of a code's first byte,
    /// and the category name DTCValue gives for it.
    /// </summary>
    public class DtcCategoryTests
    {
        [Theory]
        [InlineData(0x01, "P")]
        [InlineData(0x41, "C")]
        [InlineData(0x81, "B")]
        [InlineData(0xC1, "U")]
        public void TheTwoTopBitsSelectTheLetter(int firstByte, string letter)
        {
            Assert.Equal(letter, ((DTCCategoryCode)((firstByte & 0xC0) >> 6)).ToString());
        }

        [Theory]
        [InlineData("P0133", "Powertrain")]
        [InlineData("C0035", "Chassis")]
        [InlineData("B0013", "Body")]
        [InlineData("U0159", "Network")]
        [InlineData("X0001", "?")]
        [InlineData("", "?")]
        public void CategoryNameFollowsTheFirstLetter(string code, string category)
        {
            Assert.Equal(category, new DTCValue { Value = code }.CategoryName);
        }
    }
}
