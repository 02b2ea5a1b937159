/*
 * Plain telegram header fields and one guide button entry, each with a Clear that resets numbers
 * to zero and text to empty; TGuideDataObject owns one header and five buttons.
 */
namespace TelroZa.Core.Braketest
{
    public class TPdaHeader
    {
        public byte System;
        public byte PdaTlgType;
        public ushort ProgressNumber;
        public ushort PdaDataLength;

        public void Clear()
        {
            System = 0;
            PdaTlgType = 0;
            ProgressNumber = 0;
            PdaDataLength = 0;
        }
    }

    public class TGuideButton
    {
        public byte Id;
        public string Description;

        public void Clear()
        {
            Id = 0;
            Description = "";
        }
    }
}
