using SQLite;
using TelroZa.Core.ViewModels;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The result of one light in the headlight test, filled by the headlight testers and by the
    /// station's headlight data. One row per test GUID and light, so saving again replaces it.
    /// </summary>
    public class LightRecord : NotifyPropertyBaseClass, ITransferable
    {
        private int typeOfLight;
        private byte bulbType;
        private byte heightGroup;
        private int evaluation;
        private double intensity;
        private double intensityHot;
        private double glare;
        private double height;
        private double pitchAngle;
        private double rollAngle;
        private double yawAngle;
        private double preAimX;
        private double preAimY;
        private double afterAimX;
        private double afterAimY;
        private double breakPointX;
        private double breakPointY;
        private double shadowZoneIntensity;

        [Indexed(Name = "LightOfTest", Order = 1, Unique = true)]
        public string TestGUID { get; set; }

        /// <summary>
        /// The light: 1/2 high beam left/right, 3/4 low beam, 5/6 fog, 7/8 second high beam.
        /// </summary>
        [Indexed(Name = "LightOfTest", Order = 2, Unique = true)]
        public int TypeOfLight { get => typeOfLight; set => SetProperty(ref typeOfLight, value); }

        public byte BulbType { get => bulbType; set => SetProperty(ref bulbType, value); }

        public byte HeightGroup { get => heightGroup; set => SetProperty(ref heightGroup, value); }

        public int Evaluation { get => evaluation; set => SetProperty(ref evaluation, value); }

        public double Intensity { get => intensity; set => SetProperty(ref intensity, value); }

        public double IntensityHot { get => intensityHot; set => SetProperty(ref intensityHot, value); }

        public double Glare { get => glare; set => SetProperty(ref glare, value); }

        public double Height { get => height; set => SetProperty(ref height, value); }

        public double PitchAngle { get => pitchAngle; set => SetProperty(ref pitchAngle, value); }

        public double RollAngle { get => rollAngle; set => SetProperty(ref rollAngle, value); }

        public double YawAngle { get => yawAngle; set => SetProperty(ref yawAngle, value); }

        public double PreAimX { get => preAimX; set => SetProperty(ref preAimX, value); }

        public double PreAimY { get => preAimY; set => SetProperty(ref preAimY, value); }

        public double AfterAimX { get => afterAimX; set => SetProperty(ref afterAimX, value); }

        public double AfterAimY { get => afterAimY; set => SetProperty(ref afterAimY, value); }

        public double BreakPointX { get => breakPointX; set => SetProperty(ref breakPointX, value); }

        public double BreakPointY { get => breakPointY; set => SetProperty(ref breakPointY, value); }

        public double ShadowZoneIntensity { get => shadowZoneIntensity; set => SetProperty(ref shadowZoneIntensity, value); }

        public void Load(FieldValueExtractor oExtractor)
        {
            // The test GUID comes once before the records. Record layout, in stream order: type of
            // light, bulb type and height group as one byte each, evaluation as a two-byte
            // integer, then the measured values as 8-byte doubles.
            TestGUID = (string)oExtractor.GetGlobalValue(FieldValueExtractor.TESTGUID_PROPERTY);
            TypeOfLight = oExtractor.ExtractByte();
            BulbType = oExtractor.ExtractByte();
            HeightGroup = oExtractor.ExtractByte();
            Evaluation = oExtractor.ExtractInt(2);
            Intensity = oExtractor.ExtractFloat();
            IntensityHot = oExtractor.ExtractFloat();
            Glare = oExtractor.ExtractFloat();
            Height = oExtractor.ExtractFloat();
            PitchAngle = oExtractor.ExtractFloat();
            RollAngle = oExtractor.ExtractFloat();
            YawAngle = oExtractor.ExtractFloat();
            PreAimX = oExtractor.ExtractFloat();
            PreAimY = oExtractor.ExtractFloat();
            AfterAimX = oExtractor.ExtractFloat();
            AfterAimY = oExtractor.ExtractFloat();
            BreakPointX = oExtractor.ExtractFloat();
            BreakPointY = oExtractor.ExtractFloat();
            ShadowZoneIntensity = oExtractor.ExtractFloat();
        }
    }
}
