namespace TelroZa.Core.Models
{
    public enum ShareFileType
    {
        /// <summary>
        /// First member, so it is the default value of an unset ShareFileType.
        /// </summary>
        Any,

        /// <summary>
        /// Telroza log file type.
        /// </summary>
        Log,

        /// <summary>
        /// pdf file type.
        /// </summary>
        Pdf,

        /// <summary>
        /// Json file type, resulting from an OBD scan.
        /// </summary>
        Json
    }
}
