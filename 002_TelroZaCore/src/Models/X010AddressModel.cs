/*
 * Checks whether a value fits the width allowed for its address band.
 */
namespace TelroZa.Core.Models
{
    public class X010AddressModel
    {
        public int Address { get; set; }

        public int Value { get; set; }

        public bool IsValid
        {
            get
            {
                // Below 64 allows up to 1, 64–95 up to 3, 96–127 up to 15, 128–167 up to 255,
                // 168–191 up to 65535, and 192 upward is never valid. Only upper bounds are
                // checked, so Address 100 passes with Value 15 and fails with 16.
                if (Address < 64)
                {
                    return Value < 2;
                }
                else if (Address < 96)
                {
                    return Value < 4;
                }
                else if (Address < 128)
                {
                    return Value < 16;
                }
                else if (Address < 168)
                {
                    return Value < 256;
                }
                else if (Address < 192)
                {
                    return Value < 65536;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
