namespace TelroZa.Core.Communication
{
    /// <summary>
    /// A fault photo sent to the lane PC over TCP, with the test and fault it belongs to.
    /// </summary>
    public class ImageData
    {
        public string TestGuid { get; }

        public string FaultGuid { get; }

        public byte[] Image { get; }

        public ImageData(string testGuid, string faultGuid, byte[] image)
        {
            TestGuid = testGuid;
            FaultGuid = faultGuid;
            Image = image;
        }
    }
}
